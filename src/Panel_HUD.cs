/*
 * Forwards the home button to an app close with the user-exit code; the test map and debug
 * handlers do nothing.
 */
using UnityEngine;
using Vectrosity;

public class Panel_HUD : MonoBehaviour
{
    //---------------------------------------------------------
    // Public Methods
    //---------------------------------------------------------
    public void OnClick_Home()
    {
        AppManager.Instance.AppClose(ErrorCode.UserExit);
    }

    public void OnClick_TestMap1()
    {
    }

    public void OnClick_TestMap2()
    {
    }

    public void OnClick_Debug()
    {
    }
}
