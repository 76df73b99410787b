/*
 * Mirrors numeric camera, flight-time, delay and bound-rolling settings from the static
 * GlobalSettings into UI input fields, and writes each field back when it is submitted. OnEnable
 * reloads the settings and fills every field. Each submit handler parses one field, assigns the
 * matching setting and saves straight away, so every submission persists the whole settings set.
 * The array index used for a field in OnEnable must match the index its handler reads, or values
 * are written to the wrong setting.
 */
using UnityEngine;

public class Panel_AdjustCameraPosition : MonoBehaviour
{
    [SerializeField]
    private GameObject _controller;
    [SerializeField]
    private UnityEngine.UI.InputField[] _input_camera_pos;
    [SerializeField]
    private UnityEngine.UI.InputField[] _input_fly_time;
    [SerializeField]
    private UnityEngine.UI.InputField[] _input_delay;
    [SerializeField]
    private UnityEngine.UI.InputField[] _input_bound;
    
    /// <summary>
    /// Unity calls Start once, after the first OnEnable. Re-enabling the panel later does not hide
    /// the controller again.
    /// </summary>
    private void Start()
    {
        _controller.SetActive(false);
    }

    /// <summary>
    /// Runs every time the panel is shown, so the fields always reflect saved values and discard
    /// text that was typed but never submitted. It loads them first, as the panel is first shown
    /// before AppManager.Init loads them.
    /// </summary>
    void OnEnable()
    {
        GlobalSettings.Load();
        // ToString here and Convert.ToSingle in the handlers both use the current culture, so a
        // value shown with a comma decimal separator parses back correctly on the same machine.
        _input_camera_pos[0].text = GlobalSettings.default_camera_localposition.x.ToString();
        _input_camera_pos[1].text = GlobalSettings.default_camera_localposition.y.ToString();
        _input_camera_pos[2].text = GlobalSettings.default_camera_localposition.z.ToString();
        
        _input_camera_pos[3].text = GlobalSettings.FollowingCamera_Smooth.x.ToString();
        _input_camera_pos[4].text = GlobalSettings.FollowingCamera_Smooth.y.ToString();
        _input_camera_pos[5].text = GlobalSettings.FollowingCamera_Smooth.z.ToString();
        _input_camera_pos[6].text = GlobalSettings.PuttingCamera_Smooth.x.ToString();
        _input_camera_pos[7].text = GlobalSettings.PuttingCamera_Smooth.y.ToString();
        _input_camera_pos[8].text = GlobalSettings.PuttingCamera_Smooth.z.ToString();

        _input_fly_time[0].text = GlobalSettings.PlayTimeOneShot.ToString();
        _input_fly_time[1].text = GlobalSettings.PlayTimeOneShot_DefaultDistance.ToString();
        _input_fly_time[2].text = GlobalSettings.PlayTimeOneShot_Min.ToString();
        _input_fly_time[3].text = GlobalSettings.PlayTimeOneShot_Max.ToString();
        _input_fly_time[4].text = GlobalSettings.PlayTime_OnGreen_OneShot.ToString();
        _input_fly_time[5].text = GlobalSettings.PlayTime_OnGreen_OneShot_DefaultDistance.ToString();
        _input_fly_time[6].text = GlobalSettings.PlayTime_OnGreen_OneShot_Min.ToString();
        _input_fly_time[7].text = GlobalSettings.PlayTime_OnGreen_OneShot_Max.ToString();

        _input_delay[0].text = GlobalSettings.FollowingCameraDelay.ToString();
        _input_delay[1].text = GlobalSettings.FollowingCameraDelay_onGreen.ToString();
        _input_delay[2].text = GlobalSettings.BatchShotDelay.ToString();
        _input_delay[3].text = GlobalSettings.BatchShotDelay_onGreen.ToString();

        // The source arrays must be at least 6, 5, 4 and 2 long respectively for these reads.
        _input_bound[0].text = GlobalSettings.BoundingRolling_Fairway_200[0].ToString();
        _input_bound[1].text = GlobalSettings.BoundingRolling_Fairway_200[1].ToString();
        _input_bound[2].text = GlobalSettings.BoundingRolling_Fairway_200[2].ToString();
        _input_bound[3].text = GlobalSettings.BoundingRolling_Fairway_200[3].ToString();
        _input_bound[4].text = GlobalSettings.BoundingRolling_Fairway_200[4].ToString();
        _input_bound[5].text = GlobalSettings.BoundingRolling_Fairway_200[5].ToString();

        _input_bound[6].text = GlobalSettings.BoundingRolling_Fairway_125[0].ToString();
        _input_bound[7].text = GlobalSettings.BoundingRolling_Fairway_125[1].ToString();
        _input_bound[8].text = GlobalSettings.BoundingRolling_Fairway_125[2].ToString();
        _input_bound[9].text = GlobalSettings.BoundingRolling_Fairway_125[3].ToString();
        _input_bound[10].text = GlobalSettings.BoundingRolling_Fairway_125[4].ToString();

        _input_bound[11].text = GlobalSettings.BoundingRolling_Fairway[0].ToString();
        _input_bound[12].text = GlobalSettings.BoundingRolling_Fairway[1].ToString();
        _input_bound[13].text = GlobalSettings.BoundingRolling_Fairway[2].ToString();
        _input_bound[14].text = GlobalSettings.BoundingRolling_Fairway[3].ToString();

        _input_bound[15].text = GlobalSettings.BoundingRolling_Rough[0].ToString();
        _input_bound[16].text = GlobalSettings.BoundingRolling_Rough[1].ToString();


    }



    public void OnClick_ShowController()
    {
        // The toggle tests activeInHierarchy, not activeSelf. If a parent is inactive,
        // activeInHierarchy is false, so a click sets the controller active even when it already
        // is active itself.
        _controller.SetActive(!_controller.activeInHierarchy);
    }

    public void OnSubmit_Input1()
    {
        // Empty or non-numeric text makes Convert.ToSingle throw FormatException before the
        // assignment, so neither the setting nor the saved data changes. Assigning .x in place
        // compiles only because default_camera_localposition is a field holding a Vector3 struct,
        // not a property.
        GlobalSettings.default_camera_localposition.x = System.Convert.ToSingle(_input_camera_pos[0].text);
        // Save runs after every single edit, so there is no separate apply step. Fields edited but
        // not submitted are lost when OnEnable repopulates them.
        GlobalSettings.Save();
    }
    public void OnSubmit_Input2()
    {
        GlobalSettings.default_camera_localposition.y = System.Convert.ToSingle(_input_camera_pos[1].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input3()
    {
        GlobalSettings.default_camera_localposition.z = System.Convert.ToSingle(_input_camera_pos[2].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input4()
    {
        // Fields 3-5 map to the following-camera smoothing vector, component by component.
        GlobalSettings.FollowingCamera_Smooth.x = System.Convert.ToSingle(_input_camera_pos[3].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input5()
    {
        GlobalSettings.FollowingCamera_Smooth.y = System.Convert.ToSingle(_input_camera_pos[4].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input6()
    {
        GlobalSettings.FollowingCamera_Smooth.z = System.Convert.ToSingle(_input_camera_pos[5].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input7()
    {
        // Fields 6-8 map to the putting-camera smoothing vector in the same x, y, z order.
        GlobalSettings.PuttingCamera_Smooth.x = System.Convert.ToSingle(_input_camera_pos[6].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input8()
    {
        GlobalSettings.PuttingCamera_Smooth.y = System.Convert.ToSingle(_input_camera_pos[7].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input9()
    {
        GlobalSettings.PuttingCamera_Smooth.z = System.Convert.ToSingle(_input_camera_pos[8].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_fly_time1()
    {
        // The fly-time handlers follow the same pattern: parse the field, overwrite one setting,
        // then save. No check enforces that min stays below max.
        GlobalSettings.PlayTimeOneShot = System.Convert.ToSingle(_input_fly_time[0].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_fly_time2()
    {
        GlobalSettings.PlayTimeOneShot_DefaultDistance = System.Convert.ToSingle(_input_fly_time[1].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_fly_time3()
    {
        GlobalSettings.PlayTimeOneShot_Min = System.Convert.ToSingle(_input_fly_time[2].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_fly_time4()
    {
        GlobalSettings.PlayTimeOneShot_Max = System.Convert.ToSingle(_input_fly_time[3].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_fly_time5()
    {
        // Field 4 starts the on-green group, so fly_time5 through fly_time8 mirror fly_time1
        // through fly_time4.
        GlobalSettings.PlayTime_OnGreen_OneShot = System.Convert.ToSingle(_input_fly_time[4].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_fly_time6()
    {
        GlobalSettings.PlayTime_OnGreen_OneShot_DefaultDistance = System.Convert.ToSingle(_input_fly_time[5].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_fly_time7()
    {
        GlobalSettings.PlayTime_OnGreen_OneShot_Min = System.Convert.ToSingle(_input_fly_time[6].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_fly_time8()
    {
        GlobalSettings.PlayTime_OnGreen_OneShot_Max = System.Convert.ToSingle(_input_fly_time[7].text);
        GlobalSettings.Save();
    }

    public void OnSubmit_Input_delay1()
    {
        // Delay fields 0 and 2 are the normal values; 1 and 3 are their on-green counterparts.
        GlobalSettings.FollowingCameraDelay = System.Convert.ToSingle(_input_delay[0].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_delay2()
    {
        GlobalSettings.FollowingCameraDelay_onGreen = System.Convert.ToSingle(_input_delay[1].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_delay3()
    {
        GlobalSettings.BatchShotDelay = System.Convert.ToSingle(_input_delay[2].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_delay4()
    {
        GlobalSettings.BatchShotDelay_onGreen = System.Convert.ToSingle(_input_delay[3].text);
        GlobalSettings.Save();
    }


    public void OnSubmit_Input_bound1()
    {
        // This writes an element of the GlobalSettings array in place. Any code holding that array
        // reference sees the new value before Save finishes.
        GlobalSettings.BoundingRolling_Fairway_200[0] = System.Convert.ToSingle(_input_bound[0].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound2()
    {
        GlobalSettings.BoundingRolling_Fairway_200[1] = System.Convert.ToSingle(_input_bound[1].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound3()
    {
        GlobalSettings.BoundingRolling_Fairway_200[2] = System.Convert.ToSingle(_input_bound[2].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound4()
    {
        GlobalSettings.BoundingRolling_Fairway_200[3] = System.Convert.ToSingle(_input_bound[3].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound5()
    {
        GlobalSettings.BoundingRolling_Fairway_200[4] = System.Convert.ToSingle(_input_bound[4].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound6()
    {
        GlobalSettings.BoundingRolling_Fairway_200[5] = System.Convert.ToSingle(_input_bound[5].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound7()
    {
        // Field index and array index differ from here on. Field 6 maps to element 0 of the 125
        // array, so handler bound7 writes [0].
        GlobalSettings.BoundingRolling_Fairway_125[0] = System.Convert.ToSingle(_input_bound[6].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound8()
    {
        GlobalSettings.BoundingRolling_Fairway_125[1] = System.Convert.ToSingle(_input_bound[7].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound9()
    {
        GlobalSettings.BoundingRolling_Fairway_125[2] = System.Convert.ToSingle(_input_bound[8].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound10()
    {
        GlobalSettings.BoundingRolling_Fairway_125[3] = System.Convert.ToSingle(_input_bound[9].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound11()
    {
        GlobalSettings.BoundingRolling_Fairway_125[4] = System.Convert.ToSingle(_input_bound[10].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound12()
    {
        // Field 11 maps to BoundingRolling_Fairway[0], an offset of 11.
        GlobalSettings.BoundingRolling_Fairway[0] = System.Convert.ToSingle(_input_bound[11].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound13()
    {
        GlobalSettings.BoundingRolling_Fairway[1] = System.Convert.ToSingle(_input_bound[12].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound14()
    {
        GlobalSettings.BoundingRolling_Fairway[2] = System.Convert.ToSingle(_input_bound[13].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound15()
    {
        GlobalSettings.BoundingRolling_Fairway[3] = System.Convert.ToSingle(_input_bound[14].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound16()
    {
        // Field 15 maps to BoundingRolling_Rough[0], an offset of 15.
        GlobalSettings.BoundingRolling_Rough[0] = System.Convert.ToSingle(_input_bound[15].text);
        GlobalSettings.Save();
    }
    public void OnSubmit_Input_bound17()
    {
        // The last field, index 16, writes Rough[1], the highest index OnEnable fills.
        GlobalSettings.BoundingRolling_Rough[1] = System.Convert.ToSingle(_input_bound[16].text);
        GlobalSettings.Save();
    }
}
