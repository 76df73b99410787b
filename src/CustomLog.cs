/*
 * Each public method writes one fixed event name to the Unity log with a "[CustomLog] " prefix
 * through Write. CustomLog_RunCount also raises a persistent counter under the PlayerPrefs key
 * "RunCount" before logging it.
 */
using UnityEngine;

/// <summary>
/// 사용 기록 로그. 실행 횟수는 PlayerPrefs에 남긴다.
/// </summary>
public static class CustomLog
{
    private static void Write(string name)
    {
        Debug.Log("[CustomLog] " + name);
    }

    public static void CustomLog_RunCount()
    {
        // A missing key reads as 0, so the first run logs "RunCount 1". Saving at once keeps the
        // new count even if the app stops before PlayerPrefs would be written on quit.
        int count = PlayerPrefs.GetInt("RunCount", 0) + 1;
        PlayerPrefs.SetInt("RunCount", count);
        PlayerPrefs.Save();
        Write("RunCount " + count);
    }

    public static void CustomLog_DownLoad_2DMap() { Write("DownLoad_2DMap"); }
    public static void CustomLog_DownLoad_3DMap() { Write("DownLoad_3DMap"); }

    public static void CustomLog_2D_1() { Write("2D_1"); }
    public static void CustomLog_2D_2() { Write("2D_2"); }
    public static void CustomLog_2D_3() { Write("2D_3"); }
    public static void CustomLog_2D_4() { Write("2D_4"); }
    public static void CustomLog_2D_5() { Write("2D_5"); }
    public static void CustomLog_2D_6() { Write("2D_6"); }
    public static void CustomLog_2D_7() { Write("2D_7"); }

    public static void CustomLog_3D_1() { Write("3D_1"); }
    public static void CustomLog_3D_2() { Write("3D_2"); }
    public static void CustomLog_3D_3() { Write("3D_3"); }
    public static void CustomLog_3D_4() { Write("3D_4"); }
    public static void CustomLog_3D_5() { Write("3D_5"); }
    public static void CustomLog_3D_6() { Write("3D_6"); }
    public static void CustomLog_3D_7() { Write("3D_7"); }
}
