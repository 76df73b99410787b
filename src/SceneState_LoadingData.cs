/*
 * Runs the data-loading step of a scene state machine. On entry it shows the loading panel and
 * starts one coroutine, COLoadDataFromWeb, which runs a fixed sequence of fetch coroutines. Each
 * fetch first checks the GlobalData singleton's cache and calls WebController only when the entry
 * is missing, then stores the results back into GlobalData for later states. Web calls report
 * through callbacks that set a local flag or bump a counter, and each coroutine waits on that
 * before the next one runs. A missing or invalid piece sends the machine to Init and closes the
 * app; otherwise it picks the current player, round, hole and shot and moves on to
 * LoadingResources or Enter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// State that is active only while data loads; it leaves through pFsm.ChangeState, to Init on
/// failure or to LoadingResources or Enter once loading ends.
/// </summary>
public class SceneState_LoadingData : FSMState<SceneState>
{
	/// <summary>
	/// Set in Enter and written to by every fetch coroutine, so Enter has to run before any of
	/// them.
	/// </summary>
	private Panel_Loading _loadingPanel;

	public SceneState_LoadingData() : base() { }

	/// <summary>
	/// Hides all UI so the loading panel is the only panel visible, then clears its text and turns
	/// its background on. The background is turned off only when graphic_type is NONE and a 3D map
	/// object exists and is active in the hierarchy, which keeps the live map visible behind the
	/// panel. The parameters are not read.
	/// </summary>
	public override void Enter(params object[] parameters)
	{
		Singleton<UIManager>.Instance.HideAll();
		_loadingPanel = Singleton<UIManager>.Instance.ShowPanel("Panel_Loading").GetComponent<Panel_Loading>();
		_loadingPanel.SetText(string.Empty);
		_loadingPanel.ShowBackground(true);

		// 배경화면 표출 여부 결정
        if (Singleton<GlobalData>.Instance._intent_data.graphic_type == GraphicType.NONE)
        {
			var map = Singleton<GlobalData>.Instance.GetCurrent3DMap();
			if (map != null && map.activeInHierarchy)
            {
				_loadingPanel.ShowBackground(false);
            }
        }

		// Enter returns at once; the load chain continues across frames inside the coroutine.
		StartCoroutine(COLoadDataFromWeb());
	}

	/// <summary>
	/// Fetches course data for the channel's game_id only when GlobalData has none cached. Both
	/// callbacks set is_done so the wait below can end, and the error callback also closes the app.
	/// After the wait, an empty stored course list is handled the same way as a failed request.
	/// </summary>
	private IEnumerator COLoadingPalmCourseData(DBCNPSChannel channel)
	{
		if(Singleton<GlobalData>.Instance.HasPalmCourseData(channel.game_id) == false)
		{
			bool is_done = false;
			
			this._loadingPanel.SetText("코스 정보 로딩중");
			Singleton<WebController>.Instance.GetPalmCourseData(channel.game_id, (courses) => {
				Singleton<GlobalData>.Instance.AddPalmCourseData(channel.game_id, courses);
				is_done = true;
			}, () => {
				is_done = true;
				pFsm.ChangeState(SceneState.Init);
				Singleton<AppManager>.Instance.AppClose(ErrorCode.PALM_NoCourseData);
			});
			// Suspends until either the success or the error callback has run.
			yield return new WaitUntil(() => is_done == true);
			is_done = false;
			if (Singleton<GlobalData>.Instance.GetPalmCourseData(channel.game_id).Count == 0)
			{
				pFsm.ChangeState(SceneState.Init);
				Singleton<AppManager>.Instance.AppClose(ErrorCode.PALM_NoCourseData);
                yield break;
            }
		}
	}

	/// <summary>
	/// Refetches the channel list unless the cached selected channel already matches the request's
	/// game_id and custom_round. With a ch_code, a single match is taken as is; with several or
	/// none, a channel matching custom_jo is preferred, then the newest by GetDateTime. When
	/// nothing matches, FirstOrDefault leaves the selection null. Without a ch_code the first
	/// returned channel is used and the current hole resets to 1. A null or empty response clears
	/// the selection, which COLoadDataFromWeb treats as CNPS_NoChannelData.
	/// </summary>
	private IEnumerator COLoadingCNPSChannel(CustomIntentData request)
	{		
		if (Singleton<GlobalData>.Instance._cnps_selected_channel == null
            || Singleton<GlobalData>.Instance._cnps_selected_channel.game_id != request.game_id
            || Singleton<GlobalData>.Instance._cnps_selected_channel.round != request.custom_round
        )
		{
			bool is_done = false;

			this._loadingPanel.SetText("채널 정보 로딩중");
			Singleton<WebController>.Instance.GetCNPSChannelData(request.game_id, request.custom_round, (ret) => {
				if (ret != null && ret.Length > 0)
				{
					Singleton<GlobalData>.Instance.AddChannels(ret);
					if (!string.IsNullOrEmpty(request.ch_code))
					{
						// The number of matches decides below whether the channel can be taken
						// directly or must be picked by jo or date.
						var arrChannels = ret.Where(x => x.ch_code == request.ch_code).ToArray();
						if (arrChannels.Length == 1)
						{
							// Identical channel
							Singleton<GlobalData>.Instance._cnps_selected_channel = arrChannels[0];
                        }
						else
						{
							if (!string.IsNullOrEmpty(Singleton<GlobalData>.Instance._intent_data.custom_jo))
							{
								// Pick channel by jo
								Singleton<GlobalData>.Instance._cnps_selected_channel = arrChannels.Where(x => x.jo == Singleton<GlobalData>.Instance._intent_data.custom_jo).FirstOrDefault();
								if (Singleton<GlobalData>.Instance._cnps_selected_channel == null)
								{
									// Pick latest channel
									Singleton<GlobalData>.Instance._cnps_selected_channel = arrChannels.OrderByDescending(x => x.GetDateTime()).FirstOrDefault();
								}
							}
							else
							{
								Singleton<GlobalData>.Instance._cnps_selected_channel = arrChannels.OrderByDescending(x => x.GetDateTime()).FirstOrDefault();
                            }
						}

						// hole/startHole 정보 누락으로 게시판에 [대회 정보 준비] 팝업 Show에 대한 처리
						if (Singleton<GlobalData>.Instance._cnps_selected_channel != null)
                        {
							// A hole or startHole at or below 0 raises _noti_round_init before
							// clamping, so the flag records the gap even after the values are made
							// valid.
							if(Singleton<GlobalData>.Instance._cnps_selected_channel.hole <= 0 || Singleton<GlobalData>.Instance._cnps_selected_channel.startHole <= 0)
                            {
								Singleton<GlobalData>.Instance._noti_round_init = true;
							}
							// Keeps both values in 1..18; for example, hole 0 becomes 1 and hole
							// 25 becomes 18.
							Singleton<GlobalData>.Instance._cnps_selected_channel.hole = Mathf.Clamp(Singleton<GlobalData>.Instance._cnps_selected_channel.hole, 1, 18);
							Singleton<GlobalData>.Instance._cnps_selected_channel.startHole = Mathf.Clamp(Singleton<GlobalData>.Instance._cnps_selected_channel.startHole, 1, 18);
						}
						
					    // 리플레이가 아닐때 호출 조건
                        if (Singleton<GlobalData>.Instance._intent_data != null && !Singleton<GlobalData>.Instance._intent_data.IsReplay() && Singleton<GlobalData>.Instance._cnps_selected_channel != null)
                        {
							// Outside replay, the current round and hole follow the selected
							// channel; in replay they are left for COLoadDataFromWeb to set later.
							Singleton<GlobalData>.Instance._current_round_no = Singleton<GlobalData>.Instance._cnps_selected_channel.round;
							Singleton<GlobalData>.Instance._current_hole_no = Singleton<GlobalData>.Instance._cnps_selected_channel.hole;
						}

						// An intent round of -1 means no round was given; it takes the channel's
						// round, and custom_round is kept equal to it.
						if (Singleton<GlobalData>.Instance._intent_data.round == -1 && Singleton<GlobalData>.Instance._cnps_selected_channel != null)
						{
							Singleton<GlobalData>.Instance._intent_data.round = Singleton<GlobalData>.Instance._cnps_selected_channel.round;
							Singleton<GlobalData>.Instance._intent_data.custom_round = Singleton<GlobalData>.Instance._intent_data.round;
						}

						is_done = true;
					}
					else
					{
						// Without a ch_code nothing is filtered, and the first channel in the
						// response becomes the selection.
						Singleton<GlobalData>.Instance._cnps_selected_channel = ret.FirstOrDefault();
						Singleton<GlobalData>.Instance._current_round_no = Singleton<GlobalData>.Instance._cnps_selected_channel.round;
						Singleton<GlobalData>.Instance._current_hole_no = 1;

						if (Singleton<GlobalData>.Instance._intent_data.round == -1)
						{
							Singleton<GlobalData>.Instance._intent_data.round = Singleton<GlobalData>.Instance._cnps_selected_channel.round;
							Singleton<GlobalData>.Instance._intent_data.custom_round = Singleton<GlobalData>.Instance._intent_data.round;
						}

						is_done = true;
					}					
				}
				else
				{
					Debug.LogError("channel_data.Length = 0");
					Singleton<GlobalData>.Instance._cnps_selected_channel = null;
					is_done = true;
				}
			}, () => {
				// The error callback also releases the wait, then sends the machine to Init and
				// closes the app.
				is_done = true;
				pFsm.ChangeState(SceneState.Init);
				Singleton<AppManager>.Instance.AppClose(ErrorCode.CNPS_NoChannelData);
			});
			yield return new WaitUntil(() => is_done == true);

			// 채널 로드
			if (Singleton<GlobalData>.Instance._cnps_selected_channel != null)
			{
				Debug.Log("cnps_selected_channel.round = " + Singleton<GlobalData>.Instance._cnps_selected_channel.round);
				Debug.Log("cnps_selected_channel.hole = " + Singleton<GlobalData>.Instance._cnps_selected_channel.hole);
            }
			else
            {
				Debug.Log("_cnps_selected_channel is null");
            }

			is_done = false;
		}
	}

	/// <summary>
	/// When nothing is cached for the game and round, requests holes 1 to 18 at once. The cache key
	/// uses the round as a string. Every callback, success or error, increments result, so the wait
	/// ends after 18 callbacks. Only responses with exactly one record are stored.
	/// </summary>
	private IEnumerator COLoadingCNPSHole(DBCNPSChannel channel)
	{
		int result = 0;

		if (Singleton<GlobalData>.Instance.HasCNPSHole(channel.game_id, channel.round.ToString()) == false)
		{
			this._loadingPanel.SetText("홀 정보 로딩중");
			for (int hole_no = 1; hole_no <= 18; hole_no++)
			{				
				Singleton<WebController>.Instance.GetCNPSHoleData(channel.game_id, channel.round, hole_no, (ret) =>
				{
					if (ret.Length == 1)
					{
						Singleton<GlobalData>.Instance.AddCNPSHole(channel.game_id, channel.round.ToString(), ret[0]);
					}
					result += 1;
				}, () => {
					result += 1;
					pFsm.ChangeState(SceneState.Init);
					Singleton<AppManager>.Instance.AppClose(ErrorCode.CNPS_NoHoleData);
				});
			}
			// Waits on the counter rather than on WebController going idle; a hole that returned
			// zero or several records still counts toward 18.
			yield return new WaitUntil(() => result == 18);
		}
	}

	/// <summary>
	/// For each course of the game, requests its holes only when none are cached. The wait polls
	/// WebController.IsAllTaskDone, so it also covers any other requests still pending.
	/// </summary>
	private IEnumerator COLoadingPalmHoleData(DBCNPSChannel channel)
	{
		int result = 0;
		// Reads the course list that COLoadingPalmCourseData stored earlier in the same sequence.
		var course_data = Singleton<GlobalData>.Instance.GetPalmCourseData(channel.game_id);
		foreach(var data in course_data)
		{
			var palm_holes = Singleton<GlobalData>.Instance.GetPalmHoleData(data.id_course_data);
			if(palm_holes.Length == 0)
			{
				this._loadingPanel.SetText("홀 정보 로딩중 2");
				Singleton<WebController>.Instance.GetPalmGolfHoleData(data.id_course_data, (holes) => {
					Singleton<GlobalData>.Instance.AddPalmHoleData(data.id_course_data, holes);
					result += 1;
				}, () => {
					result += 1;
					pFsm.ChangeState(SceneState.Init);
					Singleton<AppManager>.Instance.AppClose(ErrorCode.PALM_NoHoleData);
				});
			}
		}
		yield return new WaitUntil(() => Singleton<WebController>.Instance.IsAllTaskDone() == true);
	}

	private IEnumerator COLoadingCNPSPlayers(DBCNPSChannel channel)
	{		
		// A null or empty cached list both trigger a fetch; the returned array is wrapped in a new
		// List before it is stored.
		List<DBCNPSPlayer> players = Singleton<GlobalData>.Instance.GetCNPSPlayers(channel.game_id);
		if (players == null || players.Count == 0)
		{
			bool is_done = false;

			this._loadingPanel.SetText("플레이어 정보 로딩중");
			Singleton<WebController>.Instance.GetCNPSPlayerData(channel.game_id, (player_data) => {
				Singleton<GlobalData>.Instance.AddCNPSPlayers(channel.game_id, new List<DBCNPSPlayer>(player_data));
				is_done = true;
            }, () => {
				is_done = true;
				pFsm.ChangeState(SceneState.Init);
				Singleton<AppManager>.Instance.AppClose(ErrorCode.CNPS_NoPlayerData);
			});
			yield return new WaitUntil(() => is_done == true);
			is_done = false;
		}
	}

	/// <summary>
	/// For each hole from 1 to 18 and each of the channel's three player ids, requests shots only
	/// when none are cached for that player, game, round and hole. Responses are sorted by
	/// ascending shot_no before they are stored, and empty responses are not stored. The error
	/// callback is null, so the step ends through the IsAllTaskDone wait below.
	/// </summary>
	private IEnumerator COLoadingCNPSShots(DBCNPSChannel channel)
	{
		int hole_min = 1;
		int hole_max = 18;

		for (int i = hole_min; i <= hole_max; i++)
		{
			// A for-loop variable is shared by all lambdas, so without this copy every callback
			// would capture the final value of i instead of its own hole.
			int hole_no = i;
			var shot_player1 = Singleton<GlobalData>.Instance.GetShots(channel.player_id1, channel.game_id, channel.round, hole_no);
			if (shot_player1.Length == 0)
			{
				this._loadingPanel.SetText("샷 정보 로딩중");
				Singleton<WebController>.Instance.GetCNPSShotData(channel.game_id, channel.player_id1, channel.round, hole_no, (cnps_shots) => {
					if (cnps_shots.Length > 0)
					{
						cnps_shots = cnps_shots.OrderBy(x => x.shot_no).ToArray();
						Singleton<GlobalData>.Instance.AddShot(channel.player_id1, channel.game_id, channel.round, hole_no, cnps_shots);
					}
				}, null);
			}

			var shot_player2 = Singleton<GlobalData>.Instance.GetShots(channel.player_id2, channel.game_id, channel.round, hole_no);
			if (shot_player2.Length == 0)
			{
				this._loadingPanel.SetText("샷 정보 로딩중");
				Singleton<WebController>.Instance.GetCNPSShotData(channel.game_id, channel.player_id2, channel.round, hole_no, (cnps_shots) => {
					if (cnps_shots.Length > 0)
					{
						cnps_shots = cnps_shots.OrderBy(x => x.shot_no).ToArray();
						Singleton<GlobalData>.Instance.AddShot(channel.player_id2, channel.game_id, channel.round, hole_no, cnps_shots);
					}
				}, null);
			}

			var shot_player3 = Singleton<GlobalData>.Instance.GetShots(channel.player_id3, channel.game_id, channel.round, hole_no);
			if (shot_player3.Length == 0)
			{
				this._loadingPanel.SetText("샷 정보 로딩중");
				Singleton<WebController>.Instance.GetCNPSShotData(channel.game_id, channel.player_id3, channel.round, hole_no, (cnps_shots) => {
					if (cnps_shots.Length > 0)
					{
						cnps_shots = cnps_shots.OrderBy(x => x.shot_no).ToArray();
						Singleton<GlobalData>.Instance.AddShot(channel.player_id3, channel.game_id, channel.round, hole_no, cnps_shots);
					}
				}, null);
			}
		}
		yield return new WaitUntil(() => Singleton<WebController>.Instance.IsAllTaskDone() == true);
	}

	/// <summary>
	/// Validates the intent data, selects and checks the channel, then loads course, CNPS hole,
	/// Palm hole, player and shot data in that order. The Palm hole step reads the stored course
	/// list, and every step reads the selected channel. Afterwards it sets the current player,
	/// round, hole and shot and chooses the next state.
	/// </summary>
	IEnumerator COLoadDataFromWeb()
	{
		if (Singleton<GlobalData>.Instance._intent_data == null || !Singleton<GlobalData>.Instance._intent_data.IsValid())
		{
			pFsm.ChangeState(SceneState.Init);
			Singleton<AppManager>.Instance.AppClose(ErrorCode.Unknown);
			yield break;
		}

		var request = Singleton<GlobalData>.Instance._intent_data;
		
		// _cnps_selected_channel 채우기
		yield return COLoadingCNPSChannel(request);
		// Covers a failed or empty channel response as well as a ch_code with no matching channel.
		if (Singleton<GlobalData>.Instance._cnps_selected_channel == null)
		{
			pFsm.ChangeState(SceneState.Init);
			Singleton<AppManager>.Instance.AppClose(ErrorCode.CNPS_NoChannelData);
			yield break;
		}

		// hole/startHole 정보 누락
		if(Singleton<GlobalData>.Instance._cnps_selected_channel.hole <= 0 || Singleton<GlobalData>.Instance._cnps_selected_channel.startHole <= 0)
		{
			// Channels chosen without a ch_code are not clamped, so their hole or startHole can
			// still be 0 or below at this point.
			pFsm.ChangeState(SceneState.Init);
			Singleton<AppManager>.Instance.AppClose(ErrorCode.CNPS_InvalidChannelData);
			yield break;
		}

		// 채널 코드에 허용하지 않는 값
		if(Singleton<GlobalData>.Instance._cnps_selected_channel.ch_code != "051" &&
			Singleton<GlobalData>.Instance._cnps_selected_channel.ch_code != "052" &&
			Singleton<GlobalData>.Instance._cnps_selected_channel.ch_code != "053")
		{
			// Only the three channel codes listed above are accepted; any other code closes the
			// app as invalid channel data.
			pFsm.ChangeState(SceneState.Init);
			Singleton<AppManager>.Instance.AppClose(ErrorCode.CNPS_InvalidChannelData);
			yield break;
		}

		// 채널에 참가한 플레이어 데이터가 없음
		if (string.IsNullOrEmpty(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1) && string.IsNullOrEmpty(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id2) && string.IsNullOrEmpty(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id3))
		{
			// At least one of the three player ids has to be set; all three empty closes the app.
			pFsm.ChangeState(SceneState.Init);
			Singleton<AppManager>.Instance.AppClose(ErrorCode.CNPS_NoPlayerData);
			yield break;
		}

		// 팜골프(이미지지도) 코스 데이터 준비
		yield return COLoadingPalmCourseData(Singleton<GlobalData>.Instance._cnps_selected_channel);
		// CNPS 홀 데이터 준비
		yield return COLoadingCNPSHole(Singleton<GlobalData>.Instance._cnps_selected_channel);
		// 팜골프(이미지지도) 홀 데이터 준비
		yield return COLoadingPalmHoleData(Singleton<GlobalData>.Instance._cnps_selected_channel);
		// CNPS 플레이어 정보 준비		
		yield return COLoadingCNPSPlayers(Singleton<GlobalData>.Instance._cnps_selected_channel);

		// 리플레이일 경우 라운드넘버, 홀넘버, 샷넘버 지정
		if (Singleton<GlobalData>.Instance._intent_data.IsReplay())
		{
			// In replay, 0 means unset: the round falls back to the requested custom_round, and
			// hole and shot fall back to 1. This happens before the shot load, but the shots
			// requested do not depend on it.
			if (Singleton<GlobalData>.Instance._current_round_no == 0)
			{
				Singleton<GlobalData>.Instance._current_round_no = Singleton<GlobalData>.Instance._intent_data.custom_round;
			}
			if (Singleton<GlobalData>.Instance._current_hole_no == 0)
			{
				Singleton<GlobalData>.Instance._current_hole_no = 1;
			}
			if (Singleton<GlobalData>.Instance._current_shot_no == 0)
			{
				Singleton<GlobalData>.Instance._current_shot_no = 1;
			}
		}
		// CNPS 샷 정보 준비
		yield return COLoadingCNPSShots(Singleton<GlobalData>.Instance._cnps_selected_channel);

		// 라이브 모드
		if(!Singleton<GlobalData>.Instance._intent_data.IsReplay())
		{
			// 3명의 플레이어가 동일한 지점까지 진행하지 못했으면 기준타 그룹으로 구분한다.
			var shots1 = Singleton<GlobalData>.Instance.GetPlayerShots(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1);
			var shots2 = Singleton<GlobalData>.Instance.GetPlayerShots(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id2);
			var shots3 = Singleton<GlobalData>.Instance.GetPlayerShots(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id3);			
			// Pools all three players' shots so the latest shot across players can be found when
			// they have reached different points.
			List<DBCNPSShot> sum_shots = new List<DBCNPSShot>();
			sum_shots.AddRange(shots1);
			sum_shots.AddRange(shots2);
			sum_shots.AddRange(shots3);

			// Last shot_no per player, or 0 when that player has none; the last element of
			// GetPlayerShots is taken as the most recent shot.
			int last_shot_no_player1 = shots1.Length > 0 && shots1.Last() != null ? shots1.Last().shot_no : 0;
			int last_shot_no_player2 = shots2.Length > 0 && shots2.Last() != null ? shots2.Last().shot_no : 0;
			int last_shot_no_player3 = shots3.Length > 0 && shots3.Last() != null ? shots3.Last().shot_no : 0;

			// Equal last numbers mean the group is level. If all are 0, nobody has shot yet, so
			// the state goes straight to LoadingResources and skips every check below. Example: 4,
			// 4, 4 uses player 3's last shot; 5, 4, 4 uses the highest shot_no from the pooled
			// shots.
			if(last_shot_no_player1 == last_shot_no_player2 && last_shot_no_player2 == last_shot_no_player3)
			{
				if(last_shot_no_player1 == 0)
				{
					// 조에 배정된 플레이어들의 샷 진행이 없을 경우 gps 정보만 hole1 -> hole18순으로 요청
					pFsm.ChangeState(SceneState.LoadingResources);
					yield break;
				}
				else
				{
					// When all three are level, player 3's last shot is the reference.
					var last_shot = shots3.Last();
					if (last_shot != null)
					{
						Singleton<GlobalData>.Instance._current_player_id = last_shot.player_id;
						// Hole and shot take the shot's values only while they are still 0 or
						// below; the round is always overwritten.
						if (Singleton<GlobalData>.Instance._current_hole_no <= 0)
						{
							Singleton<GlobalData>.Instance._current_hole_no = last_shot.hole_cur;
						}
						if (Singleton<GlobalData>.Instance._current_shot_no <= 0)
						{
							Singleton<GlobalData>.Instance._current_shot_no = last_shot.shot_no;
						}
						Singleton<GlobalData>.Instance._current_round_no = last_shot.round;
						if (Singleton<GlobalData>.Instance._cnps_selected_channel.hole == Singleton<GlobalData>.Instance._current_hole_no && Singleton<GlobalData>.Instance._cnps_selected_channel.round == Singleton<GlobalData>.Instance._current_round_no)
						{
							// _last_shot is recorded only when that shot lies on the channel's own
							// hole and round.
							Singleton<GlobalData>.Instance._last_shot = last_shot;
						}
					}
				}
			}
			else
			{
				// Sorting is stable, so on a shot_no tie the earlier entry in sum_shots wins:
				// player 1 before player 2 before player 3.
				var last_dbshot = sum_shots.OrderByDescending(x => x.shot_no);
				if (last_dbshot != null && last_dbshot.Count() > 0)
				{
					var last_shot = last_dbshot.First();
					if (last_shot != null)
					{
						Singleton<GlobalData>.Instance._current_player_id = last_shot.player_id;
						if (Singleton<GlobalData>.Instance._current_hole_no <= 0)
						{
							Singleton<GlobalData>.Instance._current_hole_no = last_shot.hole_cur;
						}
						if (Singleton<GlobalData>.Instance._current_shot_no <= 0)
						{
							Singleton<GlobalData>.Instance._current_shot_no = last_shot.shot_no;
						}
						Singleton<GlobalData>.Instance._current_round_no = last_shot.round;
						if (Singleton<GlobalData>.Instance._cnps_selected_channel.hole == Singleton<GlobalData>.Instance._current_hole_no && Singleton<GlobalData>.Instance._cnps_selected_channel.round == Singleton<GlobalData>.Instance._current_round_no)
						{
							Singleton<GlobalData>.Instance._last_shot = last_shot;
						}
					}
				}
				else
				{
					pFsm.ChangeState(SceneState.Init);
					Singleton<AppManager>.Instance.AppClose(ErrorCode.CNPS_NoShotData);
					yield break;
				}
			}

			// If no shot named a player, the first non-empty id among player_id1, player_id2 and
			// player_id3 becomes the current player.
			if (Singleton<GlobalData>.Instance._current_player_id == null)
			{
				// [최초 진행할 때 샷에 대한 정보가 없을 경우] shot_player_id는 없고 12번 값들은 내려옴
				if(!string.IsNullOrEmpty(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1))
				{
					Singleton<GlobalData>.Instance._current_player_id = Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1;
				}
				else if(!string.IsNullOrEmpty(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id2))
				{
					Singleton<GlobalData>.Instance._current_player_id = Singleton<GlobalData>.Instance._cnps_selected_channel.player_id2;
				}
				else if(!string.IsNullOrEmpty(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id3))
				{
					Singleton<GlobalData>.Instance._current_player_id = Singleton<GlobalData>.Instance._cnps_selected_channel.player_id3;
				}
			}
			// Values still 0 fall back to custom_round, then to the channel's hole, then to shot
			// 1.
			if (Singleton<GlobalData>.Instance._current_round_no == 0)
			{
				Singleton<GlobalData>.Instance._current_round_no = Singleton<GlobalData>.Instance._intent_data.custom_round;
			}
			if (Singleton<GlobalData>.Instance._current_hole_no == 0)
			{
				Singleton<GlobalData>.Instance._current_hole_no = Singleton<GlobalData>.Instance._cnps_selected_channel.hole;
			}
			if (Singleton<GlobalData>.Instance._current_shot_no == 0)
			{
				Singleton<GlobalData>.Instance._current_shot_no = 1;
			}
		}
		else // 리플레이
		{
			// Replay defaults are player 1 and, for any round, hole or shot at or below 0, the
			// value 1. A replay with no shot-playing players closes the app with CNPS_NoShotData.
			if (string.IsNullOrEmpty(Singleton<GlobalData>.Instance._current_player_id))
            {			
				Singleton<GlobalData>.Instance._current_player_id = Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1;
			}
			
			// 기본값 셋팅
			if(Singleton<GlobalData>.Instance._current_round_no <= 0)
            {
				Singleton<GlobalData>.Instance._current_round_no = 1;
			}
			if(Singleton<GlobalData>.Instance._current_hole_no <= 0)
            {
				Singleton<GlobalData>.Instance._current_hole_no = 1;
			}
			if(Singleton<GlobalData>.Instance._current_shot_no <= 0)
            {
				Singleton<GlobalData>.Instance._current_shot_no = 1;
			}

			if(Singleton<GlobalData>.Instance.GetShotPlayerCount() == 0)
            {
				pFsm.ChangeState(SceneState.Init);
				Singleton<AppManager>.Instance.AppClose(ErrorCode.CNPS_NoShotData);
				yield break;
			}
		}

		// If any assigned player's texture is not loaded yet, the state moves to LoadingResources.
		// The player records are read straight from GlobalData, which relies on the player list
		// loaded earlier in this sequence.
		if ((
			string.IsNullOrEmpty(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1) == false &&
			Singleton<GlobalData>.Instance.GetCNPSPlayerData(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1).texture == null
		) || (
			string.IsNullOrEmpty(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id2) == false &&
			Singleton<GlobalData>.Instance.GetCNPSPlayerData(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id2).texture == null
		) || (
			string.IsNullOrEmpty(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id3) == false &&
			Singleton<GlobalData>.Instance.GetCNPSPlayerData(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id3).texture == null
		))
		{
			pFsm.ChangeState(SceneState.LoadingResources);
			yield break;
		}

		// Enter is chosen only when the map for the graphic type already exists: a 3D map for
		// NONE, otherwise a 2D map texture. Any other case falls through to LoadingResources.
		if(Singleton<GlobalData>.Instance._intent_data.custom_graphic_type == GraphicType.NONE)
		{
			if (Singleton<GlobalData>.Instance.GetCurrent3DMap() != null)
			{
				pFsm.ChangeState(SceneState.Enter);
				yield break;
			}
		}
		else
		{
			if (Singleton<GlobalData>.Instance.GetCurrent2DMapTexture() != null)
			{
				pFsm.ChangeState(SceneState.Enter);
				yield break;
			}
		}

		pFsm.ChangeState(SceneState.LoadingResources);
	}
}
