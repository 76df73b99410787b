using UnityEngine;
using Vectrosity;

/// <summary>
/// Heads-up buttons; only Home has an effect.
/// </summary>
public class Panel_HUD : MonoBehaviour
{
    //---------------------------------------------------------
    // Public Methods
    //---------------------------------------------------------
    public void OnClick_Home()
    {
        // Closes the app with code 1.
        AppManager.Instance.AppClose(1);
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
