/*
 * Base state for the 3D hole views. Enter shows the current hole's map and skybox, keeps the
 * hole's reference TM point plus its tee and flag, and places the target controller and cup. Shot
 * records become world-space flight paths, a carry arc followed by bounce-and-roll hops at
 * configured fractions. A coroutine replays these on a ball object per player while driving the
 * camera pivot, broadcasting the ball setup and calling virtual hooks that derived views fill in.
 * Every world position comes from TM through _saved_tm_std and _terrain_size, so the conversions
 * are valid only after Enter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 3D 홀 화면의 공통 부분: 현재 홀의 지형과 스카이박스를 보이고, 기준 TM 값을 저장하며, 선수의 샷을
/// 공의 비행으로 재생한다(카메라 추적, 이름표, 거리, 착지 상태).
/// </summary>
public class SceneState_3DBase : FSMState<SceneState>
{
    [Tooltip("Ignore fingers with IsOverGui?")]
    public bool IgnoreIsOverGui;

    [Tooltip("Ignore fingers if the finger count doesn't match? (0 = any)")]
    public int RequiredFingerCount;

    /// <summary>
    /// Tee and flag TM values of the current hole, set in Enter. _saved_tm_std is passed with the
    /// terrain size to PalmGolfMath.TmToPosition3 for every TM-to-world conversion.
    /// </summary>
    protected Vector2 _saved_position_tee;
    protected Vector2 _saved_position_flag;
    protected Vector2 _saved_tm_std;
    protected Vector2 _saved_tm_flag;

    /// <summary>
    /// Read from the current map's Terrain in Enter. Only x and z are used.
    /// </summary>
    private Vector3 _terrain_size;
    private CupAndFlag _cup_and_flag;
    /// <summary>
    /// One ball object per player id. These objects are kept across replays and holes and are only
    /// hidden here, never destroyed.
    /// </summary>
    private Dictionary<string, GameObject> _balls = new Dictionary<string, GameObject>();

    public override void Enter(params object[] parameters)
    {
        base.Enter(parameters);

        var course = Singleton<GlobalData>.Instance.GetCurrentPalmCourseData();
        var map = Singleton<GlobalData>.Instance.GetCurrent3DMap();
        // Hiding every map first leaves only the current hole's map active. The map must have a
        // Terrain below it for the size lookup.
        Singleton<GlobalData>.Instance.HideAllMap();
        map.SetActive(true);
        _terrain_size = map.GetComponentInChildren<Terrain>().terrainData.size;

        var skybox = Camera.main.GetComponent<Skybox>();
        skybox.material = Singleton<GlobalData>.Instance.GetSkybox(course.id_course_data);
        skybox.enabled = true;

        var hole = Singleton<GlobalData>.Instance.GetCurrentCNPSHoles();
        var palm_hole = Singleton<GlobalData>.Instance.GetCurrentPalmHoleData();
        // The reference point comes from the palm hole's 3D latitude/longitude, while tee and flag
        // come from the CNPS hole.
        var std = Utils.LatLngToTM(palm_hole.std_3d_lat, palm_hole.std_3d_lng);
        _saved_tm_std = new Vector2(std[0], std[1]);
        _saved_position_tee = hole.GetTeeTM();
        _saved_position_flag = hole.GetFlagTM();
        _saved_tm_flag = _saved_position_flag;

        // 타겟 컨트롤러: 티에서 핀 방향
        var target = Singleton<GlobalData>.Instance._target_controller;
        // from/to start at tee and flag, and COPlayShot later moves them to each segment's ends.
        // tee and hole keep the hole's layout for COPointOverview.
        target.tee.position = target.from.position = ToPosition3(_saved_position_tee);
        target.hole.position = target.to.position = ToPosition3(_saved_position_flag);
        target.ball = null;

        // The true argument also finds a CupAndFlag on an inactive object.
        _cup_and_flag = map.GetComponentInChildren<CupAndFlag>(true);
        if (_cup_and_flag)
        {
            _cup_and_flag.transform.position = target.hole.position;
        }

        // Hides balls left over from a previous hole or replay.
        HideBalls();
    }

    public override void Exit()
    {
        base.Exit();
        HideBalls();
        SetActiveLines(false);
        // Returns the camera pivot to its plain state so the next state starts without a follow
        // target.
        Singleton<CameraPivot>.Instance.ResetAll();
    }

    private Vector3 ToPosition3(Vector2 tm)
    {
        // Converts any TM point to world space for the current hole. Its results are meaningful
        // only after Enter has set the reference point and terrain size.
        return PalmGolfMath.TmToPosition3(tm.x, tm.y, _saved_tm_std.x, _saved_tm_std.y, _terrain_size.x, _terrain_size.z);
    }

    private Vector3 ToPosition3(DBCNPSShot shot)
    {
        // Uses the shot's landing latitude/longitude, so a shot record stands for where the ball
        // came to rest.
        var tm = Utils.LatLngToTM(shot.shot_lat_end, shot.shot_lan_end);
        return ToPosition3(new Vector2(tm[0], tm[1]));
    }

    /// <summary>선수의 현재 홀 구간 수 (샷 기록 수 - 1)</summary>
    protected int GetShotMax(string player_id)
    {
        // Counts segments, one fewer than records: 5 records give 4, and 0 or 1 record gives 0.
        return Mathf.Max(0, Singleton<GlobalData>.Instance.GetPlayerShots(player_id).Length - 1);
    }

    /// <summary>구간마다 비행 경로: 캐리 후 BoundingRolling 비율만큼 튀며 굴러 착지점에 선다.</summary>
    private List<ShotLines3> GetShotLines(string player_id)
    {
        var shots = Singleton<GlobalData>.Instance.GetPlayerShots(player_id);
        var lines = new List<ShotLines3>();
        // Segment i runs from record i-1's landing point to record i's, so the first record only
        // supplies the start of segment 1.
        for (int i = 1; i < shots.Length; i++)
        {
            var tm0 = Utils.LatLngToTM(shots[i - 1].shot_lat_end, shots[i - 1].shot_lan_end);
            var tm1 = Utils.LatLngToTM(shots[i].shot_lat_end, shots[i].shot_lan_end);
            var line = new ShotLines3(null, shots[i - 1], shots[i], new Vector2(tm0[0], tm0[1]), new Vector2(tm1[0], tm1[1]));
            line.pos = MakeFlightPath(line);
            lines.Add(line);
        }
        return lines;
    }

    private Vector3[] MakeFlightPath(ShotLines3 line)
    {
        Vector3 start = ToPosition3(line.raw0);
        Vector3 end = ToPosition3(line.raw1);
        // Straight TM distance between the segment ends. It picks the roll table, scales the arc
        // heights and sets the play time.
        float distance = Vector2.Distance(line.tm0, line.tm1);

        var stops = new List<float>();
        var end_state = line.raw1.GetShotState();
        // Hops are added only when the shot does not start on the green, is not a penalty shot,
        // and does not end in bunker, hazard or OB. Otherwise stops is just {1}, a single arc.
        if (line.raw0.GetShotState() != DBCNPSShot.ShotState.Green && !line.IsPaneltyShot()
            && end_state != DBCNPSShot.ShotState.Bunker && end_state != DBCNPSShot.ShotState.Hazard && end_state != DBCNPSShot.ShotState.OB)
        {
            // A rough landing takes the rough table. Otherwise the distance picks the table: 150
            // falls in the 125 band and 90 in the plain fairway table.
            float[] rolling = end_state == DBCNPSShot.ShotState.Rough ? GlobalSettings.BoundingRolling_Rough
                : distance >= 200 ? GlobalSettings.BoundingRolling_Fairway_200
                : distance >= 125 ? GlobalSettings.BoundingRolling_Fairway_125
                : GlobalSettings.BoundingRolling_Fairway;
            foreach (var f in rolling)
            {
                // Each entry is the fraction of the straight line at which a hop ends. Reading
                // stops at the first non-positive entry, so zeros can pad a table.
                if (f <= 0) break;
                stops.Add(f);
            }
        }
        // The final 1 makes the last hop always end at the landing point.
        stops.Add(1f);

        // 그린 위에서는 띄우지 않고 굴린다.
        bool putting = line.raw0.GetShotState() == DBCNPSShot.ShotState.Green;
        var points = new List<Vector3>();
        float from = 0f;
        for (int s = 0; s < stops.Count; s++)
        {
            float to = stops[s];
            // Peak height is 0.2 × hop fraction × distance. With distance 200 and stops {0.8,
            // 0.95, 1}, the peaks are 32, 6 and 2.
            float height = putting ? 0f : (to - from) * distance * 0.2f;
            // The first hop uses SamplingCount samples and later hops scale with their length,
            // with at least 4. With SamplingCount 20, a 0.15 hop gets 15 and a 0.05 hop gets 5.
            int count = s == 0 ? (int)GlobalSettings.SamplingCount : Mathf.Max(4, (int)(GlobalSettings.SamplingCount * (to - from) * 5));
            // Later hops start at i = 1, so the point shared with the previous hop is not added
            // twice.
            for (int i = (s == 0 ? 0 : 1); i <= count; i++)
            {
                float t = (float)i / count;
                var p = Vector3.Lerp(start, end, Mathf.Lerp(from, to, t));
                PalmGolfMath.GetPositionOnTerrain(ref p);
                // Each sample is put on the terrain, then lifted by 4t(1−t), which is 0 at both
                // ends and 1 at t = 0.5. Every hop therefore touches the ground at its ends and
                // peaks at height.
                p.y += height * 4f * t * (1f - t);
                points.Add(p);
            }
            from = to;
        }
        // The last sample is replaced by end exactly as ToPosition3 gives it, without the terrain
        // adjustment the other samples get.
        points[points.Count - 1] = end;
        return points.ToArray();
    }

    private GameObject GetBall(string player_id)
    {
        GameObject ball;
        // The ball is rebuilt when none exists or the stored one was destroyed, and is parented
        // under this state's object.
        if (!_balls.TryGetValue(player_id, out ball) || ball == null)
        {
            ball = new GameObject("ball_" + player_id);
            ball.transform.SetParent(transform, false);
            _balls[player_id] = ball;
        }
        // Reactivated on every call, because HideBalls may have turned it off.
        ball.SetActive(true);
        return ball;
    }

    private void HideBalls()
    {
        foreach (var ball in _balls.Values)
        {
            if (ball)
            {
                ball.SetActive(false);
            }
        }
    }

    private void BroadcastBallSetup(string player_id, Transform ball, Vector3 first_pos)
    {
        var player = Singleton<GlobalData>.Instance.GetCNPSPlayerData(player_id);
        // Sends an empty name when no player data exists, along with the reference TM and the
        // terrain's x/z size.
        ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnBallSetup(player_id, player != null ? player.player_name : string.Empty,
            ball, first_pos, _saved_tm_std, new Vector2(_terrain_size.x, _terrain_size.z)));
    }

    /// <summary>shot_no가 -1이면 모든 구간을 BatchShotDelay 간격으로, n이면 n번째 구간만 재생한다.</summary>
    protected void PlayAnimaiton_ShotLines(string player_id, int shot_no, Action onFinish)
    {
        // Stops any running replay or overview on this component first, so at most one replay
        // drives the ball and camera.
        StopAllCoroutines();
        StartCoroutine(COPlayShotLines(player_id, shot_no, onFinish));
    }

    private IEnumerator COPlayShotLines(string player_id, int shot_no, Action onFinish)
    {
        var lines = GetShotLines(player_id);
        HideBalls();
        SetActiveLines(false);

        // Range of segments, numbered from 1. With 4 segments, -1 plays 1..4, 2 plays only 2 and 9
        // plays only 4. A shot_no of 0, or no segments at all, runs no segment, yet onFinish is
        // still called.
        int last = shot_no == -1 ? lines.Count : Mathf.Min(shot_no, lines.Count);
        int first = shot_no == -1 ? 1 : Mathf.Max(1, last);
        for (int n = first; n <= last; n++)
        {
            var line = lines[n - 1];
            bool on_green = line.raw0.GetShotState() == DBCNPSShot.ShotState.Green;
            // The pause before every segment after the first applies only in batch mode. A segment
            // starting on the green uses its own delay.
            if (n > first)
            {
                yield return new WaitForSeconds(on_green ? GlobalSettings.BatchShotDelay_onGreen : GlobalSettings.BatchShotDelay);
            }
            if (shot_no == -1)
            {
                // The shot counter is updated only in batch mode.
                UpdateShotText(n, lines.Count);
            }
            // Yielding the nested coroutine lets Unity finish the whole segment before this loop
            // continues.
            yield return COPlayShot(player_id, line, on_green);
            if (n < last)
            {
                // Landing states of earlier segments show right after each one. The last one is
                // shown below.
                ShowEndState(line.raw1.GetShotState());
            }
        }

        if (onFinish != null)
        {
            onFinish();
        }
        // 마지막 착지 상태는 onFinish가 패널을 되돌린 뒤에 보인다.
        if (first <= last)
        {
            ShowEndState(lines[last - 1].raw1.GetShotState());
        }
    }

    private IEnumerator COPlayShot(string player_id, ShotLines3 line, bool on_green)
    {
        var ball = GetBall(player_id).transform;
        Vector3 first_pos = line.pos[0];
        ball.position = first_pos;

        var target = Singleton<GlobalData>.Instance._target_controller;
        // Aims the target controller along this segment and gives it the ball, which the camera
        // then follows.
        target.from.position = first_pos;
        target.to.position = line.pos[line.pos.Length - 1];
        target.ball = ball;
        Singleton<CameraPivot>.Instance.ResetAll();
        // ResetAll의 Destroy는 프레임 끝에 적용되므로 한 프레임 뒤에 따라가기를 붙인다.
        yield return null;
        // A putt gets its own follow delay, and on_green is passed to the pivot.
        Singleton<CameraPivot>.Instance.FollowTarget(target, on_green ? GlobalSettings.FollowingCameraDelay_onGreen : GlobalSettings.FollowingCameraDelay, on_green);
        BroadcastBallSetup(player_id, ball, first_pos);
        // The flag is hidden while a putt plays and shown again once the ball reaches the end.
        if (on_green && _cup_and_flag)
        {
            _cup_and_flag.SetActiveFlag(false);
        }

        // 거리에 비례한 재생 시간 (최소, 최대 사이)
        float distance = Vector2.Distance(line.tm0, line.tm1);
        // Play time scales with distance and is then clamped. With a base of 3 s for a default
        // distance of 200, a 100 shot gets 1.5 s before clamping to [Min, Max].
        float play_time = on_green
            ? Mathf.Clamp(GlobalSettings.PlayTime_OnGreen_OneShot * distance / GlobalSettings.PlayTime_OnGreen_OneShot_DefaultDistance, GlobalSettings.PlayTime_OnGreen_OneShot_Min, GlobalSettings.PlayTime_OnGreen_OneShot_Max)
            : Mathf.Clamp(GlobalSettings.PlayTimeOneShot * distance / GlobalSettings.PlayTimeOneShot_DefaultDistance, GlobalSettings.PlayTimeOneShot_Min, GlobalSettings.PlayTimeOneShot_Max);

        for (float time = 0f; time < play_time; time += Time.deltaTime)
        {
            // Maps elapsed time to a fractional sample index: halfway through a 41-point path
            // gives index 20.
            float index = time / play_time * (line.pos.Length - 1);
            int i = (int)index;
            // Min keeps the next index inside the array for the last sample.
            ball.position = Vector3.Lerp(line.pos[i], line.pos[Mathf.Min(i + 1, line.pos.Length - 1)], index - i);
            UpdateDistanceText(ball.position, first_pos);
            yield return null;
        }

        // The loop stops before play_time, so the ball is snapped to the landing point and
        // broadcast once more from there.
        ball.position = line.pos[line.pos.Length - 1];
        UpdateDistanceText(ball.position, first_pos);
        BroadcastBallSetup(player_id, ball, first_pos);
        if (on_green && _cup_and_flag)
        {
            _cup_and_flag.SetActiveFlag(true);
        }
    }

    /// <summary>티 뒤 위에서 핀 쪽을 내려다보는 전경</summary>
    protected IEnumerator COPointOverview(float delay)
    {
        yield return new WaitForSeconds(delay);

        var target = Singleton<GlobalData>.Instance._target_controller;
        Vector3 tee = target.tee.position;
        Vector3 flag = target.hole.position;
        // The direction is flattened, so the view follows the tee-to-flag bearing and ignores the
        // height difference.
        Vector3 dir = flag - tee;
        dir.y = 0;
        float length = dir.magnitude;
        dir.Normalize();

        var pivot = Singleton<CameraPivot>.Instance;
        pivot.ResetAll();
        // Resetting the camera's local pose lets the pivot alone set the view.
        pivot.transfrom_camera.localPosition = Vector3.zero;
        pivot.transfrom_camera.localRotation = Quaternion.identity;
        // Places the pivot 0.3 of the tee-flag length behind the tee and 0.4 above it, looking at
        // 0.6 of the way to the flag. With 400 between them, that is 120 back and 160 up, aimed at
        // a point 240 along.
        pivot.transform_pivot.position = tee - dir * length * 0.3f + Vector3.up * length * 0.4f;
        pivot.transform_pivot.LookAt(Vector3.Lerp(tee, flag, 0.6f));
    }

    /// <summary>현재 선수의 공을 마지막 착지점에 보인다.</summary>
    protected void ShowCurrentPlayerShotLine(bool show)
    {
        // Balls are hidden first, so a call with show false just hides them.
        HideBalls();
        var player_id = Singleton<GlobalData>.Instance._current_player_id;
        if (!show || string.IsNullOrEmpty(player_id))
        {
            return;
        }

        var lines = GetShotLines(player_id);
        if (lines.Count == 0)
        {
            return;
        }

        // Only the last segment is used: the ball sits at its landing point, and distance is
        // measured from that segment's start.
        var last = lines[lines.Count - 1];
        var ball = GetBall(player_id).transform;
        ball.position = last.pos[last.pos.Length - 1];
        BroadcastBallSetup(player_id, ball, last.pos[0]);
        UpdateDistanceText(ball.position, last.pos[0]);
    }

    /// <summary>재생을 멈추고 전경으로 돌아간다.</summary>
    protected void Reset()
    {
        // Also stops any replay, so a coroutine halted here never reaches its onFinish or final
        // landing state.
        StopAllCoroutines();
        HideBalls();
        StartCoroutine(COPointOverview(0f));
    }

    /// <summary>
    /// Hook for derived views; the base does nothing. It receives the ball's position and the
    /// segment start.
    /// </summary>
    protected virtual void UpdateDistanceText(Vector3 ball, Vector3 shot_pos)
    {
    }

    protected virtual void UpdateShotText(int cur, int max)
    {
    }

    protected virtual void SetActiveLines(bool active)
    {
    }

    /// <summary>
    /// Hook called for each landing state, empty in this base.
    /// </summary>
    protected virtual void ShowEndState(DBCNPSShot.ShotState end_state)
    {
    }
}
