/*
 * Root behaviour of the scene. It subscribes to intent, command and hole-load events and builds a
 * state machine of scene states. It then runs a per-frame loop that closes the app after a
 * continuous network outage. Intent events choose between a full data reload and re-entering the
 * current view, and command events switch between the 2D and 3D views or resource loading.
 * Realtime intents start a polling coroutine that pulls new shots and, after a minute without
 * taps, fresh channel data, then moves the state machine to match. Shared state lives in the
 * GlobalData singleton, including the last-tap time that gates that polling.
 */
using System.Collections;
using System.Linq;
using Lean.Touch;
using UnityEngine;

public class SceneMain : MonoBehaviour, ObserverSystem.Listener
{
    /// <summary>
    /// Set only after Start has registered the states and initialized AppManager;
    /// OnApplicationPause checks it before doing anything.
    /// </summary>
    private bool _inited = false;
    /// <summary>
    /// Holds one state per SceneState id. InitStates fills it, and OnEvent and COCheckLastShot
    /// drive every transition after that.
    /// </summary>
    private FSMSystem<SceneState> _fsm = new FSMSystem<SceneState>();
    
    // Use this for initialization
    void Awake()
    {
        // OnEvent receives only these three event types; OnDestroy removes all of them in one
        // call.
        ObserverSystem.Handler.RegListner(this, ObserverSystem.EType.OnReceivedIntentData);
        ObserverSystem.Handler.RegListner(this, ObserverSystem.EType.OnCommandMessage);
        ObserverSystem.Handler.RegListner(this, ObserverSystem.EType.OnLoadHole);
        CustomLog.CustomLog_RunCount();
        
        // Every tap refreshes the interaction time that COCheckLastShot compares against 60
        // seconds.
        LeanTouch.OnFingerTap += OnFingerTap;
    }

    private void OnFingerTap(LeanFinger obj)
    {
        // Real time is used so the value lines up with Time.realtimeSinceStartup in
        // COCheckLastShot. For example, a tap at 100 s and a check at 150 s give an idle time of
        // 50 s, so no channel poll happens.
        Singleton<GlobalData>.Instance._last_interaction = Time.realtimeSinceStartup;
    }

    // Use this for destroying
    void OnDestroy()
    {
        // Removes this listener from every event type registered in Awake, and the tap handler, so
        // neither holds a reference to a destroyed scene.
        ObserverSystem.Handler.RemoveListner(this);
        LeanTouch.OnFingerTap -= OnFingerTap;
    }

    // Use this for waiting state
    IEnumerator Start()
    {
        // States are registered and Init is entered before AppManager.Init runs.
        InitStates();

        Singleton<AppManager>.Instance.Init();

        _inited = true;

        // Frame time accumulates only while the network is unreachable, and any reachable frame
        // resets it, so only an unbroken outage counts. For example, 10.1 s offline triggers
        // AppClose, and the counter restarts from 0, so a further 10 s offline would trigger it
        // again.
        float disconnect_time = 0f;
        while (true)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                disconnect_time += Time.deltaTime;
            }
            else
            {
                disconnect_time = 0f;
            }

            if (disconnect_time > 10f)
            {
                Singleton<AppManager>.Instance.AppClose(ErrorCode.NotReachable);
                disconnect_time = 0f;
            }
            
            // The loop never exits, so this check runs once per frame for the whole life of the
            // behaviour.
            yield return new WaitForEndOfFrame();
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (_inited)
        {
            if (pause == false)
            {
            }
        }
    }

    /// <summary>
    /// All states are cleared first so a repeated call does not register duplicates. Each state
    /// type is then added against this gameObject under its SceneState id, and the machine starts
    /// in Init.
    /// </summary>
    private void InitStates()
    {
        _fsm.RemoveAllState();

        _fsm.AddState<SceneState_Init>(gameObject, SceneState.Init);
        _fsm.AddState<SceneState_Enter>(gameObject, SceneState.Enter);
        _fsm.AddState<SceneState_LoadingData>(gameObject, SceneState.LoadingData);
        _fsm.AddState<SceneState_LoadingResources>(gameObject, SceneState.LoadingResources);
        // The 2D view state class is registered under the _2D_CourseView id, which is the id that
        // commands and polling switch to.
        _fsm.AddState<SceneState_2D_View>(gameObject, SceneState._2D_CourseView);
        _fsm.AddState<SceneState_3D_CourseView>(gameObject, SceneState._3D_CourseView);
        _fsm.AddState<SceneState_3D_SelectPlayerView>(gameObject, SceneState._3D_SelectPlayerView);

        _fsm.ChangeState(SceneState.Init, true);
    }

    /// <summary>
    /// Three independent type checks dispatch the message; a message matches at most one of them.
    /// </summary>
    public void OnEvent(ObserverSystem.Msg.Base obj)
    {
        // When offline, the app closes and the machine resets to Init. A valid intent is stored
        // and routed to LoadingData or Enter. A realtime intent also restarts polling.
        if (obj._type == ObserverSystem.EType.OnReceivedIntentData)
        {
            // 인터넷 연결
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Singleton<AppManager>.Instance.AppClose(ErrorCode.NotReachable);
                _fsm.ChangeState(SceneState.Init, true);
                return;
            }

            var msg = obj as ObserverSystem.Msg.OnReceivedIntentData;
            // 인텐트 값 체크
            if (msg._data.IsValid())
            {
                Singleton<GlobalData>.Instance._intent_data = msg._data;

                // Stays true, forcing a full reload, unless several conditions all hold. The same
                // game must already be selected, and the course, holes, players, hole data and
                // every shot of the current hole must be cached. The asset for the requested view
                // must also be present.
                bool change_state = true;
                if (Singleton<GlobalData>.Instance._cnps_selected_channel != null)
                {
                    // For example, if the selected channel and the new intent share a game_id, the
                    // cached data may be reused instead of reloaded.
                    if (Singleton<GlobalData>.Instance._cnps_selected_channel.game_id ==
                        Singleton<GlobalData>.Instance._intent_data.game_id)
                    {
                        var palm_course_data = Singleton<GlobalData>.Instance.GetCurrentPalmCourseData();
                        
                        if (palm_course_data != null)
                        {
                            if (Singleton<GlobalData>.Instance.GetCurrentCNPSHoles() != null &&
                                Singleton<GlobalData>.Instance.GetCurrentCNPSPlayers() != null &&
                                Singleton<GlobalData>.Instance.GetCurrentPalmHoleData() != null &&
                                Singleton<GlobalData>.Instance.HasCurrentHoleAllShotData())
                            {
                                // The requested view also sets custom_graphic_type: 1 for 2D and 0
                                // for 3D. This happens even when the map asset is missing and a
                                // reload follows. Any other requested state leaves change_state
                                // true.
                                if (msg._scene_state == SceneState._2D_CourseView)
                                {
                                    Singleton<GlobalData>.Instance._intent_data.custom_graphic_type = 1;
                                    if (Singleton<GlobalData>.Instance.GetCurrent2DMapTexture() != null)
                                    {
                                        change_state = false;
                                    }
                                }
                                else if (msg._scene_state == SceneState._3D_CourseView)
                                {
                                    Singleton<GlobalData>.Instance._intent_data.custom_graphic_type = 0;
                                    if (Singleton<GlobalData>.Instance.GetCurrent3DMap() != null)
                                    {
                                        change_state = false;
                                    }
                                }
                            }
                        }
                    }
                }

                if (change_state)
                {
                    _fsm.ChangeState(SceneState.LoadingData, true);
                }
                else
                {
                    _fsm.ChangeState(SceneState.Enter, true);
                }
                
                if (Singleton<GlobalData>.Instance._intent_data.IsRealtime())
                {
                    // Stopping by name before starting keeps a single polling loop alive when
                    // several realtime intents arrive.
                    StopCoroutine("COCheckLastShot");
                    StartCoroutine("COCheckLastShot");
                }
            }
            else
            {
                // An intent that fails IsValid closes the app with the Unknown code.
                Singleton<AppManager>.Instance.AppClose(ErrorCode.Unknown);
            }
        }
        
        if (obj._type == ObserverSystem.EType.OnLoadHole)
        {
        }

        if (obj._type == ObserverSystem.EType.OnCommandMessage)
        {
            // Unrecognised command strings fall through the switch with no effect.
            ObserverSystem.Msg.OnCommandMessage msg = obj as ObserverSystem.Msg.OnCommandMessage;
            switch (msg._command)
            {
                // Only shows the panel; the state machine is not touched.
                case "view_2d":
                    Singleton<UIManager>.Instance.ShowPanel("Panel_Map2D");
                    break;
                case "3D_CourseView":
                    // The graphic type is set first, so it is already in place whichever state is
                    // entered next.
                    Singleton<GlobalData>.Instance._intent_data.custom_graphic_type = 0;
                    
                    if (Singleton<GlobalData>.Instance.GetCurrent3DMap() == null)
                    {
                        _fsm.ChangeState(SceneState.LoadingResources, false);
                    }
                    else
                    {
                        _fsm.ChangeState(SceneState._3D_CourseView, false);
                    }

                    break;
                case "3D_SelectPlayerView":
                    // 3D 맵이 없으면 3D_CourseView와 같이 먼저 불러온다.
                    if (Singleton<GlobalData>.Instance.GetCurrent3DMap() == null)
                    {
                        // This jumps to the 3D_CourseView case, which sets type 0 and enters
                        // LoadingResources. The request therefore ends in resource loading rather
                        // than the select-player view.
                        goto case "3D_CourseView";
                    }
                    _fsm.ChangeState(SceneState._3D_SelectPlayerView, false);
                    break;
                case "2D_CourseView":
                    // Mirrors the 3D case, with type 1 and a check for the 2D texture.
                    Singleton<GlobalData>.Instance._intent_data.custom_graphic_type = 1;
                    
                    if (Singleton<GlobalData>.Instance.GetCurrent2DMapTexture() == null)
                    {
                        _fsm.ChangeState(SceneState.LoadingResources, false);
                    }
                    else
                    {
                        _fsm.ChangeState(SceneState._2D_CourseView, false);
                    }

                    break;
                case "ChangeChannel":
                    // Switching channel clears all cached data, then reloads everything for the new
                    // channel code and the group the panel chose.
                    Singleton<AppManager>.Instance.SendChCode(Singleton<GlobalData>.Instance._intent_data.ch_code);
                    Singleton<GlobalData>.Instance.ResetAll();
                    _fsm.ChangeState(SceneState.LoadingData, true);
                    break;
            }
        }
    }

    /// <summary>
    /// Polls every CheckDelay seconds until the intent is gone or becomes a replay, and idles while
    /// a loading state is active. Each cycle requests new shots for three players on all holes, and
    /// may refresh channel data. It waits for every web task to finish, then picks one transition.
    /// A jo or round change wins over a hole change, which wins over a new shot.
    /// </summary>
    IEnumerator COCheckLastShot()
    {
        // The condition is re-read every cycle, so clearing the intent or switching to a replay
        // ends the loop.
        while (Singleton<GlobalData>.Instance._intent_data != null && !Singleton<GlobalData>.Instance._intent_data.IsReplay())
        {
            // Real-time wait, so the polling interval does not depend on the time scale.
            yield return new WaitForSecondsRealtime(GlobalSettings.CheckDelay);

            // Polling is skipped until one of the three view states is active, so cached data is
            // not refreshed in the middle of a load.
            if (_fsm.GetCurrentStateID() != SceneState._2D_CourseView &&
                _fsm.GetCurrentStateID() != SceneState._3D_CourseView &&
                _fsm.GetCurrentStateID() != SceneState._3D_SelectPlayerView)
            {
                continue;
            }

            // A snapshot of the intent for this cycle; the channel callback filters on its
            // ch_code.
            var request_intent = Singleton<GlobalData>.Instance._intent_data;
            // The callbacks write these captured locals. When several shot responses are accepted,
            // the values come from whichever callback ran last.
            bool exist_last_shot = false;
            string last_shot_player_id = string.Empty;
            int last_shot_hole_cur = 0, last_shot_shot_no = 0;
            // Captured once per cycle. Its fields serve as the previous values even if the
            // callback later replaces the selected channel.
            var channel = Singleton<GlobalData>.Instance._cnps_selected_channel;

            // Holes 1 to 18 for three players gives at most 54 shot requests per cycle.
            for (int h = 1; h <= 18; h++)
            {
                var hole_no = h;
                {
                    var shots = Singleton<GlobalData>.Instance.GetShots(channel.player_id1, channel.game_id, channel.round, hole_no);
                    // The count is taken before the request, and a response is only accepted if it
                    // holds more shots than the cache. For example, with 3 cached, a reply of 3 is
                    // ignored, while a reply of 4 is sorted and stored.
                    var old_shot_count = shots.Length;
                    // A hole whose last stored shot is HoleIn is not requested again; a
                    // hole with no shots is always requested.
                    if (shots.Length == 0 || shots.Length > 0 && shots.Last().GetShotState() != DBCNPSShot.ShotState.HoleIn)
                    {
                        Singleton<WebController>.Instance.GetCNPSShotData(
                            channel.game_id, channel.player_id1, channel.round, hole_no, delegate(DBCNPSShot[] ret)
                            {
                                if (ret.Length != 0 && ret.Length > old_shot_count)
                                {
                                    // 정렬
                                    ret = ret.OrderBy(x => x.shot_no).ToArray();

                                    var target = ret.Last();
                                    // A response whose highest shot_no is 0 is not stored and is
                                    // not treated as a new shot.
                                    if (target.shot_no != 0)
                                    {
                                        Singleton<GlobalData>.Instance.AddShot(channel.player_id1, channel.game_id, channel.round, hole_no, ret);

                                        last_shot_player_id = target.player_id;
                                        last_shot_hole_cur = target.hole_cur;
                                        last_shot_shot_no = target.shot_no;
                                        
                                        // Later checked against the channel's hole to decide
                                        // whether to jump the view to this shot.
                                        Singleton<GlobalData>.Instance._last_shot = target;
                                        exist_last_shot = true;
                                    }
                                }
                            }, null
                        );
                    }
                }
                {
                    // Same request and acceptance rules as above, for the second player id.
                    var shots = Singleton<GlobalData>.Instance.GetShots(channel.player_id2, channel.game_id, channel.round, hole_no);
                    var old_shot_count = shots.Length;
                    if (shots.Length == 0 || shots.Length > 0 && shots.Last().GetShotState() != DBCNPSShot.ShotState.HoleIn)
                    {
                        Singleton<WebController>.Instance.GetCNPSShotData(
                            channel.game_id, channel.player_id2, channel.round, hole_no, delegate(DBCNPSShot[] ret)
                            {
                                if (ret.Length != 0 && ret.Length > old_shot_count)
                                {
                                    // 정렬
                                    ret = ret.OrderBy(x => x.shot_no).ToArray();

                                    var target = ret.Last();
                                    if (target.shot_no != 0)
                                    {
                                        Singleton<GlobalData>.Instance.AddShot(channel.player_id2, channel.game_id, channel.round, hole_no, ret);

                                        last_shot_player_id = target.player_id;
                                        last_shot_hole_cur = target.hole_cur;
                                        last_shot_shot_no = target.shot_no;
                                        
                                        Singleton<GlobalData>.Instance._last_shot = target;
                                        exist_last_shot = true;
                                    }
                                }
                            }, null
                        );
                    }
                }
            
                {
                    // Same request and acceptance rules again, for the third player id.
                    var shots = Singleton<GlobalData>.Instance.GetShots(channel.player_id3, channel.game_id, channel.round, hole_no);
                    var old_shot_count = shots.Length;
                    if (shots.Length == 0 || shots.Length > 0 && shots.Last().GetShotState() != DBCNPSShot.ShotState.HoleIn)
                    {
                        Singleton<WebController>.Instance.GetCNPSShotData(
                            channel.game_id, channel.player_id3, channel.round, hole_no, delegate(DBCNPSShot[] ret)
                            {
                                if (ret.Length != 0 && ret.Length > old_shot_count)
                                {
                                    // 정렬
                                    ret = ret.OrderBy(x => x.shot_no).ToArray();

                                    var target = ret.Last();
                                    if (target.shot_no != 0)
                                    {
                                        Singleton<GlobalData>.Instance.AddShot(channel.player_id3, channel.game_id, channel.round, hole_no, ret);

                                        last_shot_player_id = target.player_id;
                                        last_shot_hole_cur = target.hole_cur;
                                        last_shot_shot_no = target.shot_no;
                                        
                                        Singleton<GlobalData>.Instance._last_shot = target;
                                        exist_last_shot = true;
                                    }
                                }
                            }, null
                        );
                    }
                }
            }
            
            // CNPSChannel 데이터 받기
            bool channel_update = false;
            // These flags are set only inside the channel callback; all three stay false when no
            // poll happens.
            bool changed_jo = false, changed_hole = false, changed_round = false;

            // Measured once per cycle and reused after the wait to gate the jump to a new shot.
            float idle_time = Time.realtimeSinceStartup - Singleton<GlobalData>.Instance._last_interaction;
            // Channel data is fetched only after more than 60 s without a tap; otherwise the flag
            // is set at once. For example, a tap 30 s earlier skips the fetch.
            if (idle_time > 60f) // interaction 1분 주기
            {
                // The second delegate also sets channel_update, so a failed request still lets the
                // WaitUntil below finish.
                Singleton<WebController>.Instance.GetCNPSChannelData(
                    channel.game_id, channel.round, delegate(DBCNPSChannel[] ret)
                    {
                        if (ret != null && ret.Length > 0)
                        {
                            // The previous jo, hole and round come from the channel captured at
                            // the start of the cycle.
                            var prev_jo = channel.jo;
                            var prev_hole_no = channel.hole;
                            var prev_round = channel.round;
                        
                            // Without a ch_code in the intent, no channel is chosen and every
                            // change flag stays false.
                            if (!string.IsNullOrEmpty(request_intent.ch_code))
                            {
                                // All returned channels are cached, but selection considers only
                                // those matching the requested ch_code.
                                var channels = ret.Where(x => x.ch_code == request_intent.ch_code).ToArray();
                                Singleton<GlobalData>.Instance.AddChannels(ret);
                            
                                // Selection order: an exact single match first. Otherwise the
                                // channel with the intent's custom_jo, falling back to the newest
                                // by date. With no custom_jo, the newest by date.
                                if (channels.Length == 1)
                                {
                                    Singleton<GlobalData>.Instance._cnps_selected_channel = channels[0];
                                }
                                else if (!string.IsNullOrEmpty(Singleton<GlobalData>.Instance._intent_data.custom_jo))
                                {
                                    // 선택한 조가 없으면 LoadingData와 같이 최근 채널을 고른다.
                                    Singleton<GlobalData>.Instance._cnps_selected_channel =
                                        channels.Where(x => x.jo == Singleton<GlobalData>.Instance._intent_data.custom_jo).FirstOrDefault()
                                        ?? channels.OrderByDescending(x => x.GetDateTime()).FirstOrDefault();
                                }
                                else
                                {
                                    // 날짜 내림차순
                                    Singleton<GlobalData>.Instance._cnps_selected_channel =
                                        channels.OrderByDescending(x => x.GetDateTime()).FirstOrDefault();
                                }

                                if (Singleton<GlobalData>.Instance._cnps_selected_channel != null)
                                {
                                    // A hole or start hole of zero or less marks the round as not
                                    // started; the 2D view later shows a one-time popup for this.
                                    if (Singleton<GlobalData>.Instance._cnps_selected_channel.hole <= 0 || Singleton<GlobalData>.Instance._cnps_selected_channel.startHole <= 0)
                                    {
                                        Singleton<GlobalData>.Instance._noti_round_init = true;
                                    }
                                
                                    // Clamps both values to 1..18, so 0 becomes 1 and 19 becomes
                                    // 18. The comparison below therefore sees the clamped hole.
                                    Singleton<GlobalData>.Instance._cnps_selected_channel.hole = Mathf.Clamp(Singleton<GlobalData>.Instance._cnps_selected_channel.hole, 1, 18);
                                    Singleton<GlobalData>.Instance._cnps_selected_channel.startHole = Mathf.Clamp(Singleton<GlobalData>.Instance._cnps_selected_channel.startHole, 1, 18);
                                }
                                
                                if (prev_hole_no != Singleton<GlobalData>.Instance._cnps_selected_channel.hole)
                                {
                                    changed_hole = true;
                                }
                            
                                // The round is always copied to the current round, while the
                                // current hole changes only when the channel's hole moved.
                                if (Singleton<GlobalData>.Instance._intent_data != null &&
                                    !Singleton<GlobalData>.Instance._intent_data.IsReplay() &&
                                    Singleton<GlobalData>.Instance._cnps_selected_channel != null)
                                {
                                    Singleton<GlobalData>.Instance._current_round_no =
                                        Singleton<GlobalData>.Instance._cnps_selected_channel.round;
                                    // 이게 없으면 19번홀 되버림~
                                    if (changed_hole)
                                    {
                                        Singleton<GlobalData>.Instance._current_hole_no =
                                            Singleton<GlobalData>.Instance._cnps_selected_channel.hole;
                                    }
                                }

                                if (prev_jo != Singleton<GlobalData>.Instance._cnps_selected_channel.jo)
                                {
                                    changed_jo = true;
                                }

                                if (prev_round != Singleton<GlobalData>.Instance._cnps_selected_channel.round)
                                {
                                    changed_round = true;
                                }
                            }

                            channel_update = true;
                        }
                    }, delegate() { channel_update = true; });
            }
            else
            {
                channel_update = true;
            }

            // Resumes only when every pending web request, shots included, is done and the channel
            // step has reported.
            yield return new WaitUntil(() => Singleton<WebController>.Instance.IsAllTaskDone() && channel_update);
        
            // 코스 변경
            if (changed_jo || changed_round)
            {
                // A different jo or round means a different course context, so all cached data is
                // dropped and reloaded.
                Singleton<GlobalData>.Instance.ResetAll();
                _fsm.ChangeState(SceneState.LoadingData, true);
            }
            else if (changed_hole)
            {
                // On a hole change, 3D intents go to the select-player view and all others to the
                // 2D course view.
                if (Singleton<GlobalData>.Instance._intent_data.Is3D())
                {
                    _fsm.ChangeState(SceneState._3D_SelectPlayerView, true);
                }
                else
                {
                    _fsm.ChangeState(SceneState._2D_CourseView, true);
                }
            }
            // 샷이 온 경우
            else if (exist_last_shot)
            {
                exist_last_shot = false;
                
                // Tells listeners that new shots arrived. SceneMain's own switch has no case for
                // this command.
                ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("update_buttons"));
                
                // 현재 홀과 마지막 샷의 홀이 같고 마지막 Interaction이 1분 이상일 때
                if (Singleton<GlobalData>.Instance._last_shot.hole_cur == channel.hole && idle_time > 60f)
                {
                    // Reached only when the latest shot is on the channel's current hole and more
                    // than 60 s passed without a tap. For example, with the shot and channel both
                    // on hole 5 and 75 s idle, the view jumps to that shot.
                    Singleton<GlobalData>.Instance._current_player_id = last_shot_player_id;
                    Singleton<GlobalData>.Instance._current_hole_no = last_shot_hole_cur;
                    Singleton<GlobalData>.Instance._current_shot_no = last_shot_shot_no;
            
                    if (Singleton<GlobalData>.Instance._intent_data.Is3D())
                    {
                        _fsm.ChangeState(SceneState._3D_SelectPlayerView, true);
                    }
                    else
                    {
                        _fsm.ChangeState(SceneState._2D_CourseView, true);
                    }
                }
            }
        }
    }
}
