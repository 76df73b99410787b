/*
 * Converts hex colour strings to Unity colours. Also holds the shared palette as static fields,
 * which are built from those strings when the class initialises.
 */
using System.Globalization;
using UnityEngine;

public class GlobalColors
{
    public static Color HexToColor(string hex)
    {
        hex = hex.Replace("0x", string.Empty);
        hex = hex.Replace("#", string.Empty);

        byte alpha = 255;
        // Needs at least six hex digits after stripping "0x" and "#". Shorter input makes
        // Substring throw, and a lone seventh digit is ignored.
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

        //for alpha value
        if (hex.Length == 8)
            alpha = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);

        // Color32 channels are bytes, converted to Color's 0-to-1 range on return. For example,
        // "#93AA32" gives 147, 170, 50, which is about 0.58, 0.67, 0.20.
        return new Color32(r, g, b, alpha);
    }

    public static readonly Color LINE_SHADOW = new Color(0f, 0f, 0f, 0.25f);
    public static readonly Color LINE_WRONGSHOT = HexToColor("#990000");

    public static readonly Color PLAYER_DEFAULT = HexToColor("#999999");
    public static readonly Color PLAYER_1 = HexToColor("#FFFFFF");
    public static readonly Color PLAYER_2 = HexToColor("#FFF000");
    public static readonly Color PLAYER_3 = HexToColor("#FF00D1");

    public static readonly Color TEXT_SELECTED = HexToColor("#93AA32");
    public static readonly Color TEXT_NORMAL = Color.white;

    public static readonly Color BTN_NORMAL = new Color(0f, 0f, 0f, 0.25f);
    public static readonly Color BTN_SELECTED = HexToColor("#93AA32");

    public static readonly Color BTN_VALID_HOLE = HexToColor("#10AB02");
    public static readonly Color BTN_INVALID_HOLE = HexToColor("#C00000");
    public static readonly Color BTN_ROUND = Color.clear;

    /// <summary>
    /// Eight digits carry alpha, here 0x60 = 96, which is about 0.38 opacity on black.
    /// </summary>
    public static readonly Color BTN_HOLE = HexToColor("#00000060");
    public static readonly Color BTN_HOLE_TEXT = Color.white;

    public static readonly Color BTN_HOLE_TEXT_INVALID = HexToColor("#FFFFFF60");
}
