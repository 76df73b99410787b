/*
 * Test panel that collects course, hole, round, player and shot numbers and broadcasts them as a
 * hole load request; other buttons broadcast fixed view command strings. Awake sets every field to
 * 1 and hides the controller. Start then replaces those values with the current GlobalData state
 * when intent data exists. Opening and closing switch between the controller and its open button,
 * so only one of the two is visible.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Panel_TestController : MonoBehaviour
{
    //---------------------------------------------------------
    // Fields
    //---------------------------------------------------------
    [SerializeField] GameObject _controller;
    [SerializeField] GameObject _btn_open_controller;

    //---------------------------------------------------------
    // Fields
    //---------------------------------------------------------
    [SerializeField] InputField _inputfield_course;
    [SerializeField] InputField _inputfield_hole;
    [SerializeField] InputField _inputfield_round;
    [SerializeField] InputField _inputfield_player;
    [SerializeField] InputField _inputfield_shot;

    //---------------------------------------------------------
    // Unity Methods
    //---------------------------------------------------------
    void Awake()
    {
        _inputfield_course.text = "1";
        _inputfield_hole.text = "1";
        _inputfield_round.text = "1";
        _inputfield_player.text = "1";
        _inputfield_shot.text = "1";

        _controller.SetActive(false);
    }


    void Start()
    {
        // Without intent data the Awake defaults of 1 stay; with it, the course field gets game_id
        // and the player field gets the current player id string.
        if (GlobalData.Instance._intent_data != null)
        {
            _inputfield_course.text = GlobalData.Instance._intent_data.game_id;
            _inputfield_hole.text = GlobalData.Instance._current_hole_no.ToString();
            _inputfield_round.text = GlobalData.Instance._current_round_no.ToString();
            _inputfield_player.text = GlobalData.Instance._current_player_id;
            _inputfield_shot.text = GlobalData.Instance._current_shot_no.ToString();
        }
    }

    //---------------------------------------------------------
    // Public Methods
    //---------------------------------------------------------
    public void OnSubmit()
    {
        // VALIDATE
        var course_no = Convert.ToInt32(_inputfield_course.text);
        var hole_no = Convert.ToInt32(_inputfield_hole.text);
        var round_no = Convert.ToInt32(_inputfield_round.text);
        var player_id = Convert.ToInt32(_inputfield_player.text);
        var shot_No = Convert.ToInt32(_inputfield_shot.text);

        // Writing the parsed values back normalises the text, e.g. " 007" becomes "7"; empty or
        // non-numeric text throws from Convert.ToInt32 before any field changes, and so does a
        // value outside the int range.
        _inputfield_course.text = course_no.ToString();
        _inputfield_hole.text = hole_no.ToString();
        _inputfield_round.text = round_no.ToString();
        _inputfield_player.text = player_id.ToString();
        _inputfield_shot.text = shot_No.ToString();
    }

    public void OnClick_Button1()
    {
        // The controller closes before parsing, so a field that fails to parse leaves it closed
        // and nothing is broadcast.
        _controller.SetActive(false);
        _btn_open_controller.SetActive(true);
        // VALIDATE
        var course_no = Convert.ToInt32(_inputfield_course.text);
        var hole_no = Convert.ToInt32(_inputfield_hole.text);
        var round_no = Convert.ToInt32(_inputfield_round.text);
        // The player id is parsed as an int, so the player field must hold an integer even though
        // Start copies it from a string.
        var player_id = Convert.ToInt32(_inputfield_player.text);
        var shot_No = Convert.ToInt32(_inputfield_shot.text);

        // Sent only after all five fields have parsed.
        ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnLoadHole(course_no, hole_no, round_no, player_id, shot_No));
    }

    public void OnClick_View2D()
    {
        // Each view button broadcasts a fixed command string; whichever receivers match that
        // string decide what changes.
        ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("view_2d"));
    }

    public void OnClick_CourseView3D_1()
    {
        ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("3D_CourseView"));
    }

    public void OnClick_CourseView3D_2()
    {
        ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("3D_SelectPlayerView"));
    }

    public void OnClick_OpenContoller()
    {
        _controller.SetActive(true);
        _btn_open_controller.SetActive(false);
    }

    public void OnClick_CloseContoller()
    {
        _controller.SetActive(false);
        _btn_open_controller.SetActive(true);
    }
}
