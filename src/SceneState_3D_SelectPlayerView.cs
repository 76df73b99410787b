/*
 * Drives the 3D course screen for replaying a chosen player's shots. Enter hides the other UI,
 * opens the course-view panel, fills its distance and shot texts, and binds the panel's buttons to
 * this class's handlers. It then either replays the single shot or draws the current player's shot
 * lines. Single and batch replays put the panel in step 1 and hand it a stop handler, and the
 * replay callback returns it to step 2. Each LateUpdate, a horizontal finger drag orbits the
 * camera pivot around the terrain point it faces.
 */
using UnityEngine;
using Lean.Touch;


using DG.Tweening;

public class SceneState_3D_SelectPlayerView : SceneState_3DBase
{
    private Panel_CourseView3D_2 _uiPanel = null;

    /// <summary>
    /// Declared with new, so these hide base members of the same name, and LateUpdate reads these
    /// copies.
    /// </summary>
    [Tooltip("Ignore fingers with IsOverGui?")]
    public new bool IgnoreIsOverGui;

    [Tooltip("Ignore fingers if the finger count doesn't match? (0 = any)")]
    public new int RequiredFingerCount;

    [Tooltip("Ignore fingers with StartedOverGui?")]
    public bool IgnoreStartedOverGui = true;

    [Tooltip("The sensitivity of the movement, use -1 to invert")]
    public float Sensitivity = 5.0f;

    /// <summary>
    /// Enter switches this to DepthIntercept before any drag is converted.
    /// </summary>
    public LeanScreenDepth ScreenDepth = new LeanScreenDepth();

    public override void Enter(params object[] parameters)
    {
        // Called before base.Enter so coroutines from an earlier visit stop before the overview
        // coroutine below starts.
        base.StopAllCoroutines();

        base.Enter(parameters);

        Singleton<UIManager>.Instance.HideAll();
        _uiPanel = Singleton<UIManager>.Instance.ShowPanel("Panel_CourseView3D_2").GetComponent<Panel_CourseView3D_2>();

        // Passing the tee as both ends gives a zero fly distance until a shot moves the ball.
        _uiPanel.UpdateFlyDistanceText(_saved_position_tee, _saved_position_tee);
        _uiPanel.UpdateRemainDistanceText(_saved_position_tee, _saved_position_flag);

        if (Singleton<GlobalData>.Instance._current_shot_no == 0)
        {
            // Min(1, max) sets the shot number to 1, or to 0 when the player has no shots.
            Singleton<GlobalData>.Instance._current_shot_no = Mathf.Min(1, GetShotMax(Singleton<GlobalData>.Instance._current_player_id));
        }

        _uiPanel.UpdateShotText(Singleton<GlobalData>.Instance._current_shot_no, GetShotMax(Singleton<GlobalData>.Instance._current_player_id));
        SetStep2(true);

        ScreenDepth.Conversion = LeanScreenDepth.ConversionType.DepthIntercept;

        if (Singleton<GlobalData>.Instance.GetLastShot() != null)
        {
            Singleton<GlobalData>.Instance.ClearLastShot();
            OnClick_SingleShot();
        }
        else
        {
            StartCoroutine(COPointOverview(0f));
           
            int player_no = Singleton<GlobalData>.Instance.GetCurrentPlayerNo();
            // Player numbers 0, 1 and 2 map to handler arguments 1, 2 and 3; any other number
            // selects nothing.
            if (player_no == 0)
            {
                OnClick_Player(1);
            }
            if (player_no == 1)
            {
                OnClick_Player(2);
            }
            if (player_no == 2)
            {
                OnClick_Player(3);
            }
        }

        if (Singleton<GlobalData>.Instance._noti_round_init == true)
        {
            Singleton<GlobalData>.Instance._noti_round_init = false;
            Singleton<UIManager>.Instance.PopupMessage("라운드 시작 전입니다.", EMessageBoxType.OK, null, string.Empty, string.Empty, TextAnchor.LowerRight, 3f);
        }
    }

    /// <summary>
    /// Rebinds every panel callback on each call, so the handlers hold even after the panel
    /// switches to step 1 and back.
    /// </summary>
    private void SetStep2(bool hide_distance)
    {
        _uiPanel.SetStep2(hide_distance);

        _uiPanel._eventSingleShot = OnClick_SingleShot;
        _uiPanel._eventBatchShot = OnClick_BatchShot;
        _uiPanel._eventRoundClicked = OnClick_Round;
        _uiPanel._eventHoleClicked = OnClick_Hole;
        _uiPanel._eventPlayerClicked = OnClick_Player;
    }

    private void OnClick_Stop()
    {
        SetStep2(true);
        Reset();
    }

    private void OnClick_Round(int v)
    {
    }

    private void OnClick_Player(int v)
    {
        _uiPanel.UpdateShotText(Singleton<GlobalData>.Instance._current_shot_no, GetShotMax(Singleton<GlobalData>.Instance._current_player_id));
        ShowCurrentPlayerShotLine(true);
    }

    private void OnClick_Hole(int v)
    {
    }

    private void OnClick_BatchShot()
    {
        _uiPanel.SetStep1();
        _uiPanel._eventStop = OnClick_Stop;

        if (string.IsNullOrEmpty(Singleton<GlobalData>.Instance._current_player_id))
        {
            Singleton<UIManager>.Instance.PopupMessage("선수를 선택해 주세요.", EMessageBoxType.OK, null, string.Empty, string.Empty, TextAnchor.MiddleCenter, 0f);
            return;
        }

        // Passes -1 as the shot number, where the single-shot path passes the current shot; the
        // callback returns the panel to step 2 with distances shown.
        PlayAnimaiton_ShotLines(Singleton<GlobalData>.Instance._current_player_id, -1, ()=> { SetStep2(false); });
    }

    private void OnClick_SingleShot()
    {
        // Does nothing unless the current shot list has more than one entry.
        if (Singleton<GlobalData>.Instance.GetCurrentShots().Length > 1)
        {
            _uiPanel.ShowShotState(DBCNPSShot.ShotState.None, 3f);
            Singleton<CameraPivot>.Instance.ResetAll();
            Singleton<CameraPivot>.Instance.transform.ResetTransform();
            Singleton<CameraPivot>.Instance.transform_pivot.ResetTransform();
            Singleton<CameraPivot>.Instance.transfrom_camera.ResetTransform();

            _uiPanel.SetStep1();
            _uiPanel._eventStop = OnClick_Stop;
            // Replays the shot number from before the increment below.
            PlayAnimaiton_ShotLines(Singleton<GlobalData>.Instance._current_player_id, Singleton<GlobalData>.Instance._current_shot_no, () => { SetStep2(false); });

            int max = GetShotMax(Singleton<GlobalData>.Instance._current_player_id);
            Singleton<GlobalData>.Instance._current_shot_no++;
            // Wraps back after the last shot: with max 4 and shot 4, the number becomes 5, and
            // since 4 < 5 it is reset to 1.
            if (max < Singleton<GlobalData>.Instance._current_shot_no)
            {
                Singleton<GlobalData>.Instance._current_shot_no = Mathf.Min(1, max);
            }
            _uiPanel.UpdateShotText(Singleton<GlobalData>.Instance._current_shot_no, max);
        }
    }

    protected override void UpdateDistanceText(Vector3 ball, Vector3 shot_pos)
    {
        // Converts the ball and shot positions to Tm coordinates from the saved reference point
        // and the active terrain's size, so fly distance runs from shot to ball and remaining
        // distance from ball to flag.
        Vector2 tm = PalmGolfMath.Position3ToTm(ball.x, ball.z, _saved_tm_std.x, _saved_tm_std.y, Terrain.activeTerrain.terrainData.size.x, Terrain.activeTerrain.terrainData.size.z);
        Vector2 tm2 = PalmGolfMath.Position3ToTm(shot_pos.x, shot_pos.z, _saved_tm_std.x, _saved_tm_std.y, Terrain.activeTerrain.terrainData.size.x, Terrain.activeTerrain.terrainData.size.z);

        // The panel is only set in Enter, so updates that arrive before it are dropped.
        if (_uiPanel != null)
        {
            _uiPanel.UpdateFlyDistanceText(tm2, tm);
            _uiPanel.UpdateRemainDistanceText(tm, _saved_tm_flag);
        }
    }

    protected override void UpdateShotText(int cur, int max)
    {
        if (_uiPanel != null)
        {
            _uiPanel.UpdateShotText(cur, max);
        }
    }

    protected override void SetActiveLines(bool active)
    {
        if (_uiPanel)
        {
            _uiPanel.SetActiveLines(false);
        }
    }

    protected virtual void LateUpdate()
    {
        // Get the fingers we want to use
        var fingers = LeanTouch.GetFingers(IgnoreStartedOverGui, IgnoreIsOverGui, RequiredFingerCount);

        // Calculate the movement delta based on the fingers
        var lastScreenPoint = LeanGesture.GetLastScreenCenter(fingers);
        var screenPoint = LeanGesture.GetScreenCenter(fingers);
        // A world-space change between the fingers' last and current screen centres; only its x
        // part is used.
        var worldDelta = ScreenDepth.ConvertDelta(lastScreenPoint, screenPoint, gameObject);

        if (worldDelta.x != 0.0f)
        {
            // Finds where the pivot's forward ray meets the Terrain layer within 1000 units; with
            // no hit the drag is ignored.
            var has_hit = Physics.Raycast(Singleton<CameraPivot>.Instance.transform_pivot.position, Singleton<CameraPivot>.Instance.transform_pivot.forward, out RaycastHit hit, 1000f, LayerMaskExtensions.Create(new string[] { "Terrain" }));
            
            if (has_hit)
            {
                var pos = Singleton<CameraPivot>.Instance.transform_pivot.position;
                var focusPoint = hit.point;
                Vector3 pivotToFocus = (focusPoint - pos);

                // Degrees this frame: with Sensitivity 5, a delta of 0.2 and a 0.02 s frame, the
                // angle is 0.02, and the clamp keeps it within ±5.
                float angle = Mathf.Clamp(worldDelta.x * Sensitivity * Time.deltaTime, -5.0f, 5.0f);
                if (angle != 0)
                {
                    Singleton<CameraPivot>.Instance.ResetAll();

                    Quaternion rot = Quaternion.AngleAxis(angle, Vector3.up);
                    Vector3 direction = rot * pivotToFocus.normalized;
                    // Rotates the pivot-to-focus direction about world up and puts the pivot back
                    // at the same distance from the hit point, so the camera orbits it.
                    Singleton<CameraPivot>.Instance.transform_pivot.position = hit.point - direction * pivotToFocus.magnitude;
                    Singleton<CameraPivot>.Instance.transform_pivot.LookAt(hit.point);
                }
            }
        }
    }

    protected override void ShowEndState(DBCNPSShot.ShotState end_state)
    {
        _uiPanel.ShowShotState(end_state, 3f);
    }
}
