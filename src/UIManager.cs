/*
 * Manages UI panels under this canvas. Panel prefabs are loaded by name from Resources/UIPrefabs
 * on first request, parented to this transform and cached by name, so later calls reuse the same
 * instance. Showing a panel activates it and moves it to the end of the sibling list, which draws
 * it above the other panels. Popups go through one Panel_MessageBox created on first use, which
 * receives each message through PushMessage. Awake stores the canvas scaler's reference resolution
 * in the static Width and Height fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : Singleton<UIManager>
{
    void Awake()
    {
        // Needs a CanvasScaler on the same object; Width and Height hold its reference resolution,
        // not screen pixels.
        RectTransform = GetComponent<RectTransform>();

        var scaler = GetComponent<CanvasScaler>();
        var referenceResolution = scaler.referenceResolution;
        Width = referenceResolution.x;
        Height = referenceResolution.y;
    }
    Dictionary<string, GameObject> _panels = new Dictionary<string, GameObject>();
    UIMessageBox _messageBox;

    [SerializeField]
    public RectTransform HUDRectTransform;
    [HideInInspector]
    public RectTransform RectTransform;

    public static float Width;
    public static float Height;

    public GameObject GetPanel(string panel_name)
    {
        GameObject panel = null;
        _panels.TryGetValue(panel_name, out panel);

        // Destroyed panels compare equal to null in Unity, so they are loaded again; an unknown
        // name makes Resources.Load return null, and Instantiate then throws.
        if (panel == null)
        {
            panel = Instantiate(Resources.Load("UIPrefabs/" + panel_name), transform) as GameObject;
            panel.name = panel_name;
        }
        else
        {
            return panel;
        }


        _panels[panel_name] = panel;
        return panel;
    }

    public GameObject ShowPanel(string panel_name)
    {
        var panel = GetPanel(panel_name);
        panel.SetActive(true);
        panel.transform.SetAsLastSibling();
        return panel;
    }

    public void HidePanel(string panel_name)
    {
        // A panel never loaded before is created here just to be hidden.
        var panel = GetPanel(panel_name);
        if (panel != null)
        {
            panel.SetActive(false);
        }
    }

    public void HideAll()
    {
        // Deactivates every direct child, including ones not made by GetPanel, and keeps the
        // cache.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    public int PopupMessage(string msg, EMessageBoxType type = EMessageBoxType.OK, Action<bool> resultAction = null, string ok_message = "", string cancel_message = "", TextAnchor textAnchor = TextAnchor.MiddleCenter, float auto_hide_delay = 0f)
    {
        if (_messageBox == null)
        {
            _messageBox = GetPanel("Panel_MessageBox").GetComponent<UIMessageBox>();
            // Starts inactive right after creation; it is activated below before the message is
            // pushed.
            _messageBox.gameObject.SetActive(false);
        }

        // Empty or whitespace-only labels fall back to the fixed default button texts.
        if (ok_message.Trim().Length == 0)
        {
            ok_message = "확인";
        }
        if (cancel_message.Trim().Length == 0)
        {
            cancel_message = "취소";
        }

        _messageBox.gameObject.SetActive(true);
        _messageBox.transform.SetAsLastSibling();
        // Returns whatever PushMessage returns; the box is activated and brought to the top on
        // every call.
        return _messageBox.PushMessage(type, msg, resultAction, ok_message, cancel_message, textAnchor, auto_hide_delay);
    }

    internal void DestroyAllPanel()
    {
        foreach (Transform child in transform)
        {
            // Destroy takes effect at the end of the frame; _messageBox is not reset, but once
            // destroyed it compares equal to null, so PopupMessage creates it again.
            Destroy(child.gameObject);
        }

        _panels.Clear();
    }

    public void InsertDebugMessage(string text)
    {
    }
}
