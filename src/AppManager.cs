/*
 * Starts the app once and links it to the Android activity that hosts it. Init caps the frame rate
 * at 30, keeps the screen awake, adds a GeoTrans component, reads the launch intent and then loads
 * global settings. The intent is read again each time the app resumes. Its extras are parsed into
 * a CustomIntentData, which is either broadcast through ObserverSystem or turned into an app close
 * with an error code. Close requests and channel-code changes go back to the current activity on
 * its UI thread, and a close also passes the package name read from the intent.
 */
using System;
using UnityEngine;

public class AppManager : Singleton<AppManager>
{
    /// <summary>
    /// Set on the first Init call, so any later call returns at once.
    /// </summary>
    bool _init;
    /// <summary>
    /// Package name taken from the intent's KEY_PACKAGENAME extra; AppClose sends it back to the
    /// activity, so it stays unset until UpdateIntentData has run.
    /// </summary>
    string _KEY_PACKAGENAME;

    public void Init()
    {
        if (_init)
        {
            return;
        }

        _init = true;

        Application.targetFrameRate = 30;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        gameObject.AddComponent<GeoTrans>();

        // Intent data is parsed and broadcast before GlobalSettings.Load runs, and an invalid
        // intent already calls AppClose during this step.
        UpdateIntentData();
        GlobalSettings.Load();
    }

    void UpdateIntentData()
    {
        Singleton<UIManager>.Instance.InsertDebugMessage("collecting extra data...");
        // Reaches the Unity player's static currentActivity and asks it for its Intent with
        // getIntent; each extra below is read as a string.
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject intent = currentActivity.Call<AndroidJavaObject>("getIntent");
        _KEY_PACKAGENAME = intent.Call<string>("getStringExtra", "KEY_PACKAGENAME");

        CustomIntentData data = new CustomIntentData();
        data.ch_code = intent.Call<string>("getStringExtra", "CH_CODE");
        data.game_id = intent.Call<string>("getStringExtra", "GAME_ID");
        // Numeric extras are parsed only when present and non-empty, otherwise the
        // CustomIntentData defaults stay; a non-numeric value makes Convert.ToInt32 throw.
        if (!string.IsNullOrEmpty(intent.Call<string>("getStringExtra", "GRAPHIC_TYPE")))
        {
            data.graphic_type = Convert.ToInt32(intent.Call<string>("getStringExtra", "GRAPHIC_TYPE"));
            // The custom graphic type starts out equal to the one given by the intent.
            data.custom_graphic_type = data.graphic_type;
        }
        if (!string.IsNullOrEmpty(intent.Call<string>("getStringExtra", "REPLAY_TYPE")))
        {
            data.replay_type = Convert.ToInt32(intent.Call<string>("getStringExtra", "REPLAY_TYPE"));
        }
        string p_round = intent.Call<string>("getStringExtra", "ROUND");
        if (!string.IsNullOrEmpty(p_round))
        {
            // A ROUND of "f" in any case is stored as -1, so "F" gives -1 and "3" gives 3;
            // GetCNPSChannelData in WebController turns -1 back into "f".
            if(p_round.ToLower() == "f")
            {
                data.round = -1;
            }
            else
            {
                data.round = Convert.ToInt32(p_round);
            }
        }

        // Copied even when ROUND was absent, so custom_round always starts equal to round.
        data.custom_round = data.round;

        Singleton<UIManager>.Instance.InsertDebugMessage("got data from parent.");

        if (data.IsValid())
        {
            ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnReceivedIntentData(data, SceneState.None));
        }
        else
        {
            Singleton<UIManager>.Instance.InsertDebugMessage("Intent Data is not valid.");
            Debug.LogError("Intent Data is not valid.");

            // The first failing check picks the error code, so an intent missing both channel and
            // game id closes with IntentError_NoChannel; ParentDataIsInvalid covers the case where
            // IsValid fails while every single check passes.
            if (!data.IsValid_ChannelID())
            {
                AppClose(ErrorCode.IntentError_NoChannel);
            }
            else if (!data.IsValid_GameID())
            {
                AppClose(ErrorCode.IntentError_NoGameID);
            }
            else if (!data.IsValid_GraphicType())
            {
                AppClose(ErrorCode.IntentError_NoGraphicsType);
            }
            else if (!data.IsValid_ReplayType())
            {
                AppClose(ErrorCode.IntentError_NoReplayID);
            }
            else if (!data.IsValid_Round())
            {
                AppClose(ErrorCode.IntentError_NoRoundID);
            }
            else
            {
                AppClose(ErrorCode.ParentDataIsInvalid);
            }
        }
        Singleton<UIManager>.Instance.InsertDebugMessage("collecting finished.");
    }

    void OnApplicationPause(bool pause)
    {
        // Only resuming (pause false) triggers a re-read; going into pause does nothing.
        if (pause == false)
        {
            UpdateIntentData();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // 메시지 박스가 떠 있으면 뒤로 가기는 맨 위 박스를 닫는다.
            var message_box = FindObjectOfType<UIMessageBox>();
            // The app closes with UserExit only when no message box exists or HideByBackButton
            // reports that it did not handle the key.
            if (message_box == null || !message_box.HideByBackButton())
            {
                Singleton<AppManager>.Instance.AppClose(ErrorCode.UserExit);
            }
        }
    }

    /// <summary>
    /// Does not stop Unity itself; it asks the activity, on the Android UI thread, to call
    /// setFinishCode with the code and the stored package name.
    /// </summary>
    public void AppClose(int code = 0)
    {
        // The cast makes the log show the enum name, or the bare number when the code is not a
        // defined ErrorCode.
        Debug.Log("AppClose Code = " + (ErrorCode)code);

        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            activity.Call("setFinishCode", code, _KEY_PACKAGENAME);
        }));
    }

    internal void AppClose(ErrorCode code)
    {
        AppClose((int)code);
    }

    /// <summary>
    /// Sends a new channel code to the activity's onChangedChCode, also on the Android UI thread.
    /// </summary>
    internal void SendChCode(string ch_code)
    {
        Debug.Log("SendChCode ch_code = " + ch_code);

        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            activity.Call("onChangedChCode", ch_code);
        }));
    }
}
