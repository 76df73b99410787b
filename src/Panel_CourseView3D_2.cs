/*
 * Drives a 3D golf course-view panel by mirroring shared GlobalData state (selected channel, its
 * up to three players, round, hole, shot) into hole, round, player, channel and shot buttons, and
 * by writing user picks back into that state. A click updates GlobalData, refreshes every button
 * through UpdateButtonImageColor, may broadcast an ObserverSystem message, and then calls
 * whichever callback the owner assigned to the _event fields. SetStep1 and SetStep2 clear those
 * callbacks, so the owner has to assign them after calling either step. Incoming OnBallSetup
 * messages pin one of three floating name labels to a ball, and an "update_buttons" command
 * triggers a full refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using DG.Tweening;

public class Panel_CourseView3D_2 : MonoBehaviour, ObserverSystem.Listener
{
    [SerializeField] private Text _text_title;	
	[SerializeField] private Text _text_shot_state;
    [SerializeField] protected GameObject _step1_wrapper;
    [SerializeField] protected GameObject _step2_wrapper;
    [SerializeField] private GameObject _shot_wrapper;
    [SerializeField] private GameObject _distance_wrapper;
    [SerializeField] protected Text _distance_fly;
	[SerializeField] protected Text _distance_remain;
	[SerializeField] protected Text _textLastShot;
	[SerializeField] protected Text _textMaxShot;
	[SerializeField] private GameObject[] _objHoleNo;
    [SerializeField] private GameObject[] _objPlayers;
    [SerializeField] private GameObject[] _objRound;
	[SerializeField] private GameObject[] _shot_items;
	[SerializeField] private UILineRenderer[] _player_lines;
    [SerializeField] private GameObject _btn_channel_1;
    [SerializeField] private GameObject _btn_change_jo_1;
    [SerializeField] private GameObject _btn_channel_2;
    [SerializeField] private GameObject _btn_change_jo_2;
    [SerializeField] private GameObject _btn_channel_3;
    [SerializeField] private GameObject _btn_change_jo_3;
    [SerializeField] private Text _text_player_names;
    [SerializeField] private GameObject _btn_batch_shot;

    /// <summary>
    /// Callbacks the owning screen assigns after SetStep1 or SetStep2; each is invoked only if
    /// non-null, after this panel has already updated GlobalData. The int is the 1-based number of
    /// the clicked hole, round or player slot.
    /// </summary>
    internal Action<int> _eventHoleClicked;
    internal Action<int> _eventRoundClicked;
    internal Action<int> _eventPlayerClicked;
    internal Action _eventStop;
	internal Action _eventSingleShot;
	internal Action _eventBatchShot;

    /// <summary>
    /// Three floating name labels created in Start, where slot 0, 1 and 2 correspond to player_id1,
    /// player_id2 and player_id3 of the selected channel.
    /// </summary>
    GameObject[] _ui_players_name = new GameObject[3];
    List<GameObject> _list_shot_select_item = new List<GameObject>();

    public void Start()
	{
		// Distance, shot-state and shot-button areas start hidden; later calls such as
		// UpdateFlyDistanceText, ShowShotState and UpdatePlayerShotButtons reveal them.
		this._distance_wrapper.SetActive(false);
		this._text_shot_state.enabled = false;
		this._shot_wrapper.SetActive(false);

		// Hole buttons are labelled 1..N in array order, so _objHoleNo[0] must be hole 1;
		// UpdateButtonImageColor relies on that when it indexes by hole_no - 1.
		for (int i = 0; i < this._objHoleNo.Length; i++)
		{
			this._objHoleNo[i].GetComponentInChildren<Text>().text = (i + 1).ToString();
		}
		for (int i = 0; i < this._objHoleNo.Length; i++)
		{
			// The 1-based number is copied into a fresh local per iteration so each lambda
			// captures its own value; capturing the shared loop variable i would make every button
			// report the value i had after the loop ended.
			var index = i + 1;
			this._objHoleNo[i].GetComponent<Button>().onClick.AddListener(() =>
			{
				this.OnClick_Hole(index);
			});
		}
		for (int i = 0; i < this._objPlayers.Length; i++)
		{
			var index = i + 1;
            this._objPlayers[i].GetComponent<Button>().onClick.AddListener(() =>
			{
				this.OnClick_Player(index);
			});
		}
		for (int i = 0; i < this._objRound.Length; i++)
		{
			var index = i + 1;
            this._objRound[i].GetComponent<Button>().onClick.AddListener(() =>
			{
				this.OnClick_Round(index);
			});
		}
		for (int i = 0; i < this._shot_items.Length; i++)
        {
			var index = i + 1;
			this._shot_items[i].GetComponent<Button>().onClick.AddListener(() =>
			{
				this.OnClick_Shot(index);
			});
        }

        // One label per player slot is instantiated under the HUD and kept hidden until an
        // OnBallSetup message for that slot arrives or SetActiveLines(true) is called.
        for (int i = 0; i < this._ui_players_name.Length; i++)
        {
            GameObject go = Instantiate(Resources.Load("UIPrefabs/UIPlayerName")) as GameObject;
            go.transform.ResetTransformUnder(Singleton<UIManager>.Instance.HUDRectTransform.transform);
            go.SetActive(false);
            this._ui_players_name[i] = go;
        }
        // Registration comes after the labels exist because OnEvent indexes _ui_players_name
        // directly.
        ObserverSystem.Handler.RegListner(this, ObserverSystem.EType.OnBallSetup);
        ObserverSystem.Handler.RegListner(this, ObserverSystem.EType.OnCommandMessage);
    }

    public void OnEvent(ObserverSystem.Msg.Base msg)
	{
		// The ball's player id is compared with the channel's three player ids in order to pick
		// label slot 0, 1 or 2; an id matching none of them, or an empty player name, leaves every
		// label untouched.
		if (msg._type == ObserverSystem.EType.OnBallSetup)
		{
			var msgTyped = (ObserverSystem.Msg.OnBallSetup)msg; //캐스팅
			// The label is shown, made to follow the ball transform, and given the distance from
			// the message's first position to the ball's current position, converted with the
			// message's _tm_std and _terrain_size.
			if(msgTyped._player_id == Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1)
            {
                if (!string.IsNullOrEmpty(msgTyped._player_name))
                {
                    UIPlayerName uiPlayerName = this._ui_players_name[0].GetComponent<UIPlayerName>();
                    this._ui_players_name[0].SetActive(true);
                    uiPlayerName.target = msgTyped._ball;
                    uiPlayerName.SetPlayerName(msgTyped._player_name);

					// 투구 후 비거리 표시
					uiPlayerName.SetFlyDistance(PalmGolfMath.GetDistanceString(msgTyped._first_pos, msgTyped._ball.position, msgTyped._tm_std, msgTyped._terrain_size));
                }
            }
			else if (msgTyped._player_id == Singleton<GlobalData>.Instance._cnps_selected_channel.player_id2)
			{
				if (!string.IsNullOrEmpty(msgTyped._player_name))
				{
					UIPlayerName uiPlayerName = this._ui_players_name[1].GetComponent<UIPlayerName>();
					this._ui_players_name[1].SetActive(true);
					uiPlayerName.target = msgTyped._ball;
					uiPlayerName.SetPlayerName(msgTyped._player_name);

                    // 투구 후 비거리 표시
                    uiPlayerName.SetFlyDistance(PalmGolfMath.GetDistanceString(msgTyped._first_pos, msgTyped._ball.position, msgTyped._tm_std, msgTyped._terrain_size));
                }
			}
			else if (msgTyped._player_id == Singleton<GlobalData>.Instance._cnps_selected_channel.player_id3)
			{
				if (!string.IsNullOrEmpty(msgTyped._player_name))
				{
					UIPlayerName uiPlayerName = this._ui_players_name[2].GetComponent<UIPlayerName>();
					this._ui_players_name[2].SetActive(true);
					uiPlayerName.target = msgTyped._ball;
					uiPlayerName.SetPlayerName(msgTyped._player_name);

                    // 투구 후 비거리 표시
                    uiPlayerName.SetFlyDistance(PalmGolfMath.GetDistanceString(msgTyped._first_pos, msgTyped._ball.position, msgTyped._tm_std, msgTyped._terrain_size));
                }
			}
		}
        // Only the "update_buttons" command is handled here; other command strings are ignored by
        // this panel.
        if (msg._type == ObserverSystem.EType.OnCommandMessage)
        {
            var msgTyped = msg as ObserverSystem.Msg.OnCommandMessage;
            if (msgTyped._command == "update_buttons")
            {
                this.UpdateButtonImageColor();
            }
        }
    }

	// ========================================================================================================== //

	/// <summary>
	/// 첫 표출
	/// </summary>
	public void SetStep1()
	{
        // Title and player slots are refreshed before the wrappers are switched so the step 1 view
        // opens with current names.
        this.UpdateTitle();
        this.SetPlayers();

        this._step1_wrapper.SetActive(true);
		this._step2_wrapper.SetActive(false);
        this._distance_wrapper.SetActive(false);
  
		// Every callback is cleared, so an owner must reassign the ones it needs after this call
		// or clicks will only update GlobalData.
		this._eventHoleClicked = null;
		this._eventRoundClicked = null;
		this._eventPlayerClicked = null;
		this._eventStop = null;
		this._eventSingleShot = null;
		this._eventBatchShot = null;
		this._text_shot_state.enabled = false;
	}

	/// <summary>
	/// 2 X 2 패널이 활성화 된 로비
	/// </summary>
	/// <param name="hide_distance"></param>
	public void SetStep2(bool hide_distance = false)
	{
        this.UpdateTitle();
        this.SetPlayers();
        // Unlike SetStep1, step 2 also recolours and re-enables the hole, round, player, channel
        // and shot buttons from current GlobalData.
        this.UpdateButtonImageColor();

        this._step1_wrapper.SetActive(false);
		this._step2_wrapper.SetActive(true);

        // The distance area is left as it was unless hide_distance is true, so a previously shown
        // distance survives a return to step 2 by default.
        if (hide_distance)
            this._distance_wrapper.SetActive(false);

        // Same callback reset as SetStep1; assign callbacks only after this call.
        this._eventHoleClicked = null;
		this._eventRoundClicked = null;
		this._eventPlayerClicked = null;
		this._eventStop = null;
		this._eventSingleShot = null;
		this._eventBatchShot = null;
		this._text_shot_state.enabled = false;
	}

    /// <summary>
    /// 궤적 라인 상태 전환
    /// </summary>
    /// <param name="active"></param>
    public void SetActiveLines(bool active)
    {
        // The implicit Unity bool check skips entries that are unassigned or destroyed, so a
        // missing line or label does not throw.
        foreach (var line in this._player_lines)
        {
            if (line)
                line.enabled = active;
        }
        foreach (var name_label in this._ui_players_name)
        {
            if (name_label)
                name_label.SetActive(active);
        }
    }

	#region  User Events ..
	/// <summary>
	/// v is the 1-based hole number. The shot number is reset to 0 before the refresh and
	/// broadcast, so listeners of OnReceivedIntentData see the new hole with no shot selected.
	/// </summary>
	private void OnClick_Hole(int v)
	{
        this._distance_wrapper.SetActive(false);

        CustomLog.CustomLog_3D_5();
        this.SetActiveLines(false);
        Singleton<GlobalData>.Instance._current_hole_no = v;
        Singleton<GlobalData>.Instance._current_shot_no = 0;
        this.UpdateButtonImageColor();
        // Broadcasts the shared intent data tagged with SceneState._3D_CourseView so other
        // listeners reload for the new hole before the owner callback runs.
        ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnReceivedIntentData(Singleton<GlobalData>.Instance._intent_data, SceneState._3D_CourseView));
        if (this._eventHoleClicked != null)
            this._eventHoleClicked(v);
	}

	/// <summary>
	/// v is the 1-based round number. Besides the panel's own round and shot counters, the channel
	/// code and custom_round are written into the intent data because the broadcast below carries
	/// that object.
	/// </summary>
	private void OnClick_Round(int v)
	{
        CustomLog.CustomLog_3D_4();
        this.SetActiveLines(false);
        this._distance_wrapper.SetActive(false);
        Singleton<GlobalData>.Instance._intent_data.ch_code = Singleton<GlobalData>.Instance._cnps_selected_channel.ch_code;
        Singleton<GlobalData>.Instance._intent_data.custom_round = v;
        Singleton<GlobalData>.Instance._current_round_no = v;
        Singleton<GlobalData>.Instance._current_shot_no = 0;

        this.UpdateButtonImageColor();
        ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnReceivedIntentData(Singleton<GlobalData>.Instance._intent_data, SceneState._3D_CourseView));
        if (this._eventRoundClicked != null)
            this._eventRoundClicked(v);
	}

	/// <summary>
	/// v is the 1-based player slot: 1, 2 and 3 map to player_id1, player_id2 and player_id3 of the
	/// selected channel. Any other value leaves _current_player_id unchanged, but the refresh and
	/// callback still run.
	/// </summary>
	private void OnClick_Player(int v)
	{
        CustomLog.CustomLog_3D_6();
        this._distance_wrapper.SetActive(false);
        if (v == 1)
        {
            Singleton<GlobalData>.Instance._current_player_id = Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1;
        }
        else if (v == 2)
        {
            Singleton<GlobalData>.Instance._current_player_id = Singleton<GlobalData>.Instance._cnps_selected_channel.player_id2;
        }
        else if (v == 3)
        {
            Singleton<GlobalData>.Instance._current_player_id = Singleton<GlobalData>.Instance._cnps_selected_channel.player_id3;
        }
        // The refresh happens after the player id is set so the highlight and shot buttons follow
        // the new player.
        this.UpdateButtonImageColor();
        this.SetActiveLines(false);
        if (this._eventPlayerClicked != null)
            this._eventPlayerClicked(v);
	}

    /// <summary>
    /// 선수 데이터에 맞추어 샷버튼 UI 생성
    /// - (방송 끝난 선수는 GUI 초기화 안함)
    /// </summary>
    protected void UpdatePlayerShotButtons()
    {
        // 선수가 선택 되었는가?
        if (!string.IsNullOrEmpty(Singleton<GlobalData>.Instance._current_player_id))
        {
			// GetCurrentShots may return null, in which case the shot area is left exactly as it
			// was.
			var allShots = Singleton<GlobalData>.Instance.GetCurrentShots();
			if (allShots != null)
            {
                int count = allShots.Length;
                this._shot_wrapper.SetActive(true);

                // GetCurrentPlayerNo is treated as a 0-based index, with a negative value meaning
                // no slot. The wrapper is moved to sibling index playerNo + 1, so player 0 puts it
                // at index 1 and player 2 at index 3.
                if (Singleton<GlobalData>.Instance.GetCurrentPlayerNo() >= 0)
                {
                    this._shot_wrapper.transform.SetSiblingIndex(Singleton<GlobalData>.Instance.GetCurrentPlayerNo() + 1);
                }
                else
                {
                    this._shot_wrapper.SetActive(false);
                }

                // Shows one child per shot except the last: with 4 shots children 0..2 are active
                // and the rest hidden; with 0 or 1 shot every child is hidden.
                for (int i = 0; i < this._shot_wrapper.transform.childCount; i++)
                {
                    var shot_item = this._shot_wrapper.transform.GetChild(i);
                    if (i < count - 1)
                    {
                        shot_item.gameObject.SetActive(true);
                    }
                    else
                    {
                        shot_item.gameObject.SetActive(false);
                    }
                }
                this._btn_batch_shot.SetActive(true);
            }
        }
        else
        {
            this._shot_wrapper.SetActive(false);
        }
    }

	/// <summary>
	/// v is the 1-based shot number from the shot button's array position. It is stored only when a
	/// player is selected and that player has an entry in _cnps_shots; otherwise the click does
	/// nothing.
	/// </summary>
	private void OnClick_Shot(int v)
	{
		if (!string.IsNullOrEmpty(Singleton<GlobalData>.Instance._current_player_id))
		{
			if (Singleton<GlobalData>.Instance._cnps_shots.ContainsKey(Singleton<GlobalData>.Instance._current_player_id))
            {
                Singleton<GlobalData>.Instance._current_shot_no = v;
                this.SetActiveLines(false);
                if (this._eventSingleShot != null)
                    this._eventSingleShot();
            }
		}
	}

    /// <summary>
    /// Asks other listeners to switch to the 2D course view by broadcasting the "2D_CourseView"
    /// command; this panel only hides its lines and labels.
    /// </summary>
    public void OnClick_View2D_1()
    {
        CustomLog.CustomLog_3D_7();
        this.SetActiveLines(false);
        ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("2D_CourseView"));
    }

    /// <summary>
    /// Hides lines, labels and distance before handing control to the owner's stop callback.
    /// </summary>
    public void OnClick_StopPlaying()
	{
        this.SetActiveLines(false);
        this._distance_wrapper.SetActive(false);
        if(this._eventStop != null)
            this._eventStop();
	}
    #endregion

    /// <summary>
    /// 선수 데이터에 따라 버튼을 그리는 과정이 필요함
    /// </summary>
    internal void UpdateButtonImageColor()
    {
      
        // 채널 선택버튼의 경우, 방송잡이 있을 때만 보이게
        this._btn_channel_1.transform.parent.gameObject.SetActive(false);
        // All channel groups and change buttons are hidden first; the loop below re-shows only
        // channels that GlobalData reports, so a channel missing from GetChannelCodes stays
        // hidden.
        this._btn_channel_2.transform.parent.gameObject.SetActive(false);
        this._btn_channel_3.transform.parent.gameObject.SetActive(false);
        this._btn_change_jo_1.SetActive(false);
        this._btn_change_jo_2.SetActive(false);
        this._btn_change_jo_3.SetActive(false);

        // Each known code controls one fixed button group. A group's change button appears only
        // when its channel has more than one entry from GetJo_InChannel and the intent data is not
        // realtime; codes other than these three show nothing.
        var channel_codes = Singleton<GlobalData>.Instance.GetChannelCodes();
	    foreach (var ch_code in channel_codes)
        {
            if (ch_code == "051")
            {
                this._btn_channel_1.transform.parent.gameObject.SetActive(true);
                var jo_collections = Singleton<GlobalData>.Instance.GetJo_InChannel("051");
                if (jo_collections.Length > 1)
                {
                    if (Singleton<GlobalData>.Instance._intent_data.IsRealtime() == false)
                    {
                        this._btn_change_jo_1.SetActive(true);
                    }
                }
            }
            if(ch_code == "052")
            {
                this._btn_channel_2.transform.parent.gameObject.SetActive(true);
                var jo_collections = Singleton<GlobalData>.Instance.GetJo_InChannel("052");
                if (jo_collections.Length > 1)
                {
                    if (Singleton<GlobalData>.Instance._intent_data.IsRealtime() == false)
                    {
                        this._btn_change_jo_2.SetActive(true);
                    }
                }
            }
            if (ch_code == "053")
            {
                this._btn_channel_3.transform.parent.gameObject.SetActive(true);
                var jo_collections = Singleton<GlobalData>.Instance.GetJo_InChannel("053");
                if (jo_collections.Length > 1)
                {
                    if (Singleton<GlobalData>.Instance._intent_data.IsRealtime() == false)
                    {
                        this._btn_change_jo_3.SetActive(true);
                    }
                }
            }
        }

        // 채널
        if (Singleton<GlobalData>.Instance._cnps_selected_channel.ch_code == "051")
        {
            // 선택된 채널 - (버튼 색, 채널 텍스트 색)
            this._btn_channel_1.GetComponentInChildren<Text>().color = GlobalColors.TEXT_SELECTED;
            this._btn_change_jo_1.GetComponent<Image>().color = GlobalColors.TEXT_SELECTED;
        }
        else
        {
            // 일반적 - (버튼 색, 채널 텍스트 색)
            this._btn_channel_1.GetComponentInChildren<Text>().color = GlobalColors.TEXT_NORMAL;
            this._btn_change_jo_1.GetComponent<Image>().color = GlobalColors.TEXT_NORMAL;
        }
        if (Singleton<GlobalData>.Instance._cnps_selected_channel.ch_code == "052")
        {
            // 선택된 채널 - (버튼 색, 채널 텍스트 색)
            this._btn_channel_2.GetComponentInChildren<Text>().color = GlobalColors.TEXT_SELECTED;
            this._btn_change_jo_2.GetComponent<Image>().color = GlobalColors.TEXT_SELECTED;
        }
        else
        {
            // 일반적 - (버튼 색, 채널 텍스트 색)
            this._btn_channel_2.GetComponentInChildren<Text>().color = GlobalColors.TEXT_NORMAL;
            this._btn_change_jo_2.GetComponent<Image>().color = GlobalColors.TEXT_NORMAL;
        }
        if (Singleton<GlobalData>.Instance._cnps_selected_channel.ch_code == "053")
        {
            // 선택된 채널 - (버튼 색, 채널 텍스트 색)
            this._btn_channel_3.GetComponentInChildren<Text>().color = GlobalColors.TEXT_SELECTED;
            this._btn_change_jo_3.GetComponent<Image>().color = GlobalColors.TEXT_SELECTED;
        }
        else
        {
            // 일반적 - (버튼 색, 채널 텍스트 색)
            this._btn_channel_3.GetComponentInChildren<Text>().color = GlobalColors.TEXT_NORMAL;
            this._btn_change_jo_3.GetComponent<Image>().color = GlobalColors.TEXT_NORMAL;
        }

        // 선수 명칭
        DBCNPSPlayer p1 = Singleton<GlobalData>.Instance.GetCNPSPlayerData(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1);
        DBCNPSPlayer p2 = Singleton<GlobalData>.Instance.GetCNPSPlayerData(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id2);
        DBCNPSPlayer p3 = Singleton<GlobalData>.Instance.GetCNPSPlayerData(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id3);
        // Names are joined with newlines. p1 (or an empty text without it) replaces the previous
        // text, and p2 and p3 append to it.
        this._text_player_names.text = p1 != null ? p1.player_name : string.Empty;
		if (p2 != null) this._text_player_names.text += "\n" + p2.player_name;
		if (p3 != null) this._text_player_names.text += "\n" + p3.player_name;

        // 선수 버튼
        if (Singleton<GlobalData>.Instance._intent_data != null && Singleton<GlobalData>.Instance._cnps_selected_channel != null)
        {
			// Every player button is reset to the normal colour first, then only the current
			// player's button is highlighted, so a negative player number leaves all of them
			// normal.
			foreach (var player_button in this._objPlayers)
            {
                player_button.GetComponent<Image>().color = GlobalColors.BTN_NORMAL;
            }
            if (Singleton<GlobalData>.Instance.GetCurrentPlayerNo() >= 0)
            {
                this._objPlayers[Singleton<GlobalData>.Instance.GetCurrentPlayerNo()].GetComponent<Image>().color = GlobalColors.BTN_SELECTED;
            }
            // Shot buttons are rebuilt inside this block, so they follow the same null checks on
            // intent data and selected channel.
            this.UpdatePlayerShotButtons();
        }

        // 홀 번호 버튼
        if (Singleton<GlobalData>.Instance._intent_data != null && Singleton<GlobalData>.Instance._cnps_selected_channel != null)
        {
            // 버튼 색
            foreach (GameObject hole_button in _objHoleNo)
            {
                // Each hole button is first painted as an unavailable hole and made
                // non-interactive; the replay branch or the shot range below re-enables the valid
                // ones. Child 0 is expected to be the background image and child 1 the number
                // text.
                hole_button.GetComponentInChildren<Image>().color = GlobalColors.BTN_HOLE;
                hole_button.transform.GetChild(1).GetComponent<Text>().color = GlobalColors.BTN_HOLE_TEXT_INVALID;
            }
            // 선택된 버튼 색
            _objHoleNo[Singleton<GlobalData>.Instance._current_hole_no - 1].GetComponent<Image>().color = GlobalColors.BTN_SELECTED;
            // 클릭 불가 기능
            foreach (GameObject hole_button in _objHoleNo)
            {
                hole_button.GetComponent<Button>().interactable = false;
            }
            // 리플레이 모드에서 처리
            if (Singleton<GlobalData>.Instance._intent_data.IsReplay())
            {
                foreach (GameObject hole_button in _objHoleNo)
                {
                    hole_button.GetComponent<Button>().interactable = true;
                    hole_button.transform.GetChild(0).GetComponent<Image>().color = GlobalColors.BTN_VALID_HOLE;
                    hole_button.transform.GetChild(1).GetComponent<Text>().color = GlobalColors.BTN_HOLE_TEXT;
                }
            }
            else
            {
                // Shots of all current players are pooled, so the clickable range spans the lowest
                // and highest hole any of them has a shot on.
                var current_player_ids = Singleton<GlobalData>.Instance.GetCurrentPlayerIDs();
                var all = new List<DBCNPSShot>();
                foreach (var player_id in current_player_ids)
                {
                    var shots = Singleton<GlobalData>.Instance.GetPlayerAllShots(player_id);
                    all.AddRange(shots);
                }
                if (all.Count > 0)
                {
                    // 최소 홀, 최대 홀 구함
                    int h1 = all.Min<DBCNPSShot>(x => x.hole_cur);
                    int h2 = all.Max<DBCNPSShot>(x => x.hole_cur);
                    // A negative hole number is treated as hole 1 for both ends of the range.
                    if (h1 < 0) h1 = 1;
                    if (h2 < 0) h2 = 1;
                    // When h1 <= h2 the range is continuous, e.g. h1 = 3, h2 = 7 enables holes
                    // 3..7. Otherwise it wraps past hole 18: h1 = 10, h2 = 3 enables 10..18 and
                    // then 1..3. Both branches need at least 18 hole buttons and hole numbers no
                    // greater than 18.
                    if (h1 <= h2)
                    {
                        for (int i = h1; i <= h2; i++)
                        {
                            this._objHoleNo[i - 1].GetComponent<Button>().interactable = true;
                            this._objHoleNo[i - 1].transform.GetChild(0).GetComponent<Image>().color = GlobalColors.BTN_VALID_HOLE;
                            this._objHoleNo[i - 1].transform.GetChild(1).GetComponent<Text>().color = GlobalColors.BTN_HOLE_TEXT;
                        }
                    }
                    else
                    {
                        for (int i = h1; i <= 18; i++)
                        {
                            this._objHoleNo[i - 1].GetComponent<Button>().interactable = true;
                            this._objHoleNo[i - 1].transform.GetChild(0).GetComponent<Image>().color = GlobalColors.BTN_VALID_HOLE;
                            this._objHoleNo[i - 1].transform.GetChild(1).GetComponent<Text>().color = GlobalColors.BTN_HOLE_TEXT;
                        }
                        for (int i = 1; i <= h2; i++)
                        {
                            this._objHoleNo[i - 1].GetComponent<Button>().interactable = true;
                            this._objHoleNo[i - 1].transform.GetChild(0).GetComponent<Image>().color = GlobalColors.BTN_VALID_HOLE;
                            this._objHoleNo[i - 1].transform.GetChild(1).GetComponent<Text>().color = GlobalColors.BTN_HOLE_TEXT;
                        }
                    }
                }
            }
        }

        // 라운드 버튼
        if (Singleton<GlobalData>.Instance._intent_data != null && Singleton<GlobalData>.Instance._cnps_selected_channel != null)
        {
            // 버튼 색
            foreach (GameObject round_button in _objRound)
            {
                // All round buttons are hidden and recoloured, the current round is highlighted,
                // and then only the first intent_data.round buttons are shown again.
                round_button.GetComponentInChildren<Image>().color = GlobalColors.BTN_ROUND;
                round_button.SetActive(false);
            }
            // 선택된 버튼 색
            _objRound[Singleton<GlobalData>.Instance._current_round_no - 1].GetComponent<Image>().color = GlobalColors.BTN_SELECTED;

            // Any exception in the show loop is swallowed; if round exceeds the number of round
            // buttons, the buttons shown before the failing index stay visible.
            try
            {
                for (int i = 0; i < Singleton<GlobalData>.Instance._intent_data.round; i++)
                {
                    this._objRound[i].SetActive(true);
                }
            }
            catch
            {
            }
        }

        // Shot children were just shown or hidden, so the shot area and its parent are rebuilt
        // immediately to reflow in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(this._shot_wrapper.transform.RectTransform());
        LayoutRebuilder.ForceRebuildLayoutImmediate(this._shot_wrapper.transform.parent.RectTransform());

        // Steps of 0.25 from 0 to under 2 schedule 8 delayed calls (0, 0.25, ..., 1.75 s), each
        // marking the same two layouts for rebuild so later size changes inside them are picked
        // up.
        for (float i = 0.0f; i < 2.0f; i+=0.25f)
        {
            DOVirtual.DelayedCall(i, () =>
            {
                LayoutRebuilder.MarkLayoutForRebuild(this._shot_wrapper.transform.RectTransform());
                LayoutRebuilder.MarkLayoutForRebuild(this._shot_wrapper.transform.parent.RectTransform());
            });
        }
	}

	private void Update()
	{
	}

	/// <summary>
	/// Without intent data the title keeps its previous text.
	/// </summary>
	private void UpdateTitle()
	{
		if (Singleton<GlobalData>.Instance._intent_data == null)
			return;

        var sb = new StringBuilder();
        // Example: round 2, hole 7, players A and B gives "2 R / 7 홀 - A / B". A missing first
        // player with a present second one starts the names with " / ".
        sb.Append(Singleton<GlobalData>.Instance._current_round_no);
        sb.Append(" R / ");
        sb.Append(Singleton<GlobalData>.Instance._current_hole_no);
        sb.Append(" 홀 - ");
        
        DBCNPSPlayer p1 = Singleton<GlobalData>.Instance.GetCNPSPlayerData(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1);
        if(p1!= null)
        {
            sb.Append(p1.player_name);
        }
        DBCNPSPlayer p2 = Singleton<GlobalData>.Instance.GetCNPSPlayerData(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id2);
        if(p2 != null)
        {
            sb.Append(" / ");
            sb.Append(p2.player_name);
        }
        DBCNPSPlayer p3 = Singleton<GlobalData>.Instance.GetCNPSPlayerData(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id3);
        if(p3!= null)
        {
            sb.Append(" / ");
            sb.Append(p3.player_name);
        }
        
        this._text_title.text = sb.ToString();
	}

	/// <summary>
	/// Fills slots 0..2 from player_id1..3; a slot whose id or player data is null is hidden, so
	/// fewer than three players shrink the player row.
	/// </summary>
	private void SetPlayers()
    {
        // 선수 이름
        DBCNPSPlayer player1 = Singleton<GlobalData>.Instance.GetCNPSPlayerData(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1);
        if (player1 != null && Singleton<GlobalData>.Instance._cnps_selected_channel.player_id1 != null)
        {
            this._objPlayers[0].GetComponentInChildren<Text>().text = player1.player_name;
            // A player texture is scaled to 64 high; without one the bundled "Texture/Person"
            // image is used at native size.
            if (player1.texture != null)
            {
                this._objPlayers[0].GetComponentInChildren<RawImage>().texture = player1.texture;
	            this._objPlayers[0].GetComponentInChildren<RawImage>().FitHeight(64);
            }
            else
            {
                this._objPlayers[0].GetComponentInChildren<RawImage>().texture = Resources.Load("Texture/Person") as Texture;
	            this._objPlayers[0].GetComponentInChildren<RawImage>().SetNativeSize();
            }

            // Only slot 0 repeats FitHeight(64) after both branches, so its fallback image ends up
            // 64 high while slots 1 and 2 keep the fallback's native size.
            this._objPlayers[0].GetComponentInChildren<RawImage>().FitHeight(64);
            this._objPlayers[0].SetActive(true);
        }
        else
        {
            this._objPlayers[0].SetActive(false);
        }

        DBCNPSPlayer player2 = Singleton<GlobalData>.Instance.GetCNPSPlayerData(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id2);
        if (player2 != null && Singleton<GlobalData>.Instance._cnps_selected_channel.player_id2 != null)
        {
            this._objPlayers[1].GetComponentInChildren<Text>().text = player2.player_name;
            if (player2.texture != null)
            {
                this._objPlayers[1].GetComponentInChildren<RawImage>().texture = player2.texture;
	            this._objPlayers[1].GetComponentInChildren<RawImage>().FitHeight(64);
            }
            else
            {
                this._objPlayers[1].GetComponentInChildren<RawImage>().texture = Resources.Load("Texture/Person") as Texture;
	            this._objPlayers[1].GetComponentInChildren<RawImage>().SetNativeSize();
            }
            this._objPlayers[1].SetActive(true);
        }
        else
        {
            this._objPlayers[1].SetActive(false);
        }

        DBCNPSPlayer player3 = Singleton<GlobalData>.Instance.GetCNPSPlayerData(Singleton<GlobalData>.Instance._cnps_selected_channel.player_id3);
        if (player3 != null && Singleton<GlobalData>.Instance._cnps_selected_channel.player_id3 != null)
        {
            this._objPlayers[2].GetComponentInChildren<Text>().text = player3.player_name;
            if (player3.texture != null)
            {
                this._objPlayers[2].GetComponentInChildren<RawImage>().texture = player3.texture;
	            this._objPlayers[2].GetComponentInChildren<RawImage>().FitHeight(64);
            }
            else
            {
                this._objPlayers[2].GetComponentInChildren<RawImage>().texture = Resources.Load("Texture/Person") as Texture;
	            this._objPlayers[2].GetComponentInChildren<RawImage>().SetNativeSize();
            }
            this._objPlayers[2].SetActive(true);
        }
        else
        {
            this._objPlayers[2].SetActive(false);
        }
    }

    public void OnClick_SingleShot()
    {
        // Without a selected player a popup asks the user to pick one first and nothing else
        // happens. Only null is checked here, so an empty id passes.
        if (Singleton<GlobalData>.Instance._current_player_id == null)
        {
            Singleton<UIManager>.Instance.PopupMessage("먼저 좌측 아래의 선수를 선택해주세요.");
            return;
        }

        CustomLog.CustomLog_3D_1();
        this.SetActiveLines(false);
        if (this._eventSingleShot != null)
            this._eventSingleShot.Invoke();
    }

    public void OnClick_BatchShot()
    {
        if (Singleton<GlobalData>.Instance._current_player_id == null)
        {
            Singleton<UIManager>.Instance.PopupMessage("먼저 좌측 아래의 선수를 선택해주세요.");
            return;
        }

        // Batch playback needs more than one shot; with 0 or 1 shot the click is ignored. A null
        // result from GetCurrentShots would throw here.
        if (Singleton<GlobalData>.Instance.GetCurrentShots().Length <= 1)
            return;

        CustomLog.CustomLog_3D_2();
        this.SetActiveLines(false);
        if (this._eventBatchShot != null)
            this._eventBatchShot.Invoke();
    }

	/// <summary>
	/// 비거리 텍스트 
	/// </summary>
	/// <param name="tm1"></param>
	/// <param name="tm2"></param>
	internal void UpdateFlyDistanceText(Vector2 tm1, Vector2 tm2)
    {
        // Either distance update re-shows the distance area on demand, since hole, round, player
        // and stop clicks hide it.
        if(!this._distance_wrapper.activeInHierarchy)
        {
            this._distance_wrapper.SetActive(true);
        }
        // The distance string comes from the two positions; the caller decides which pair, such as
        // shot start and landing point.
        this._distance_fly.text = PalmGolfMath.GetDistanceString(tm1, tm2);
    }

    internal void UpdateRemainDistanceText(Vector2 tm1, Vector2 tm2)
    {
        if (!this._distance_wrapper.activeInHierarchy)
        {
            this._distance_wrapper.SetActive(true);
        }

        this._distance_remain.text = PalmGolfMath.GetDistanceString(tm1, tm2);
    }

	/// <summary>
	/// 샷 텍스트 Current sht / Max shot
	/// </summary>
	/// <param name="cur"></param>
	/// <param name="max"></param>
	internal void UpdateShotText(int cur, int max)
    {
		// The current shot is clamped to the maximum, e.g. cur = 5 and max = 4 shows "4" and " /
		// 4". No lower bound is applied.
		if (cur > max)
			cur = max;
        this._textLastShot.text = cur.ToString();
        this._textMaxShot.text = string.Format(" / {0}", max);
    }

	/// <summary>
	/// 샷 결과 상태 UI 표시 - 자동 표시 지연 시간(sec)
	/// </summary>
	/// <param name="state"></param>
	internal void ShowShotState(DBCNPSShot.ShotState state, float duration = 3)
    {

	    // Maps the state to a display label; None gives an empty label but still plays the
	    // animation below, and a value not listed here keeps the previous text.
	    switch (state)
        {
            case DBCNPSShot.ShotState.Bunker:
                this._text_shot_state.text = "Bunker";
				break;

            case DBCNPSShot.ShotState.BunkerNearGreen:
                this._text_shot_state.text = "BunkerNearGreen";
				break;

            case DBCNPSShot.ShotState.Fairway:
                this._text_shot_state.text = "Fairway";
				break;

            case DBCNPSShot.ShotState.Green:
                this._text_shot_state.text = "Green";
				break;

            case DBCNPSShot.ShotState.Hazard:
                this._text_shot_state.text = "Hazard";
				break;

            case DBCNPSShot.ShotState.HoleIn:
                this._text_shot_state.text = "HoleIn";
				break;

            case DBCNPSShot.ShotState.Lost:
                this._text_shot_state.text = "Lost";
				break;

            case DBCNPSShot.ShotState.None:
                this._text_shot_state.text = string.Empty;
				break;

            case DBCNPSShot.ShotState.OB:
                this._text_shot_state.text = "OB";
				break;

            case DBCNPSShot.ShotState.PenaltyStroke:
                this._text_shot_state.text = "Penalty Stroke";
				break;

            case DBCNPSShot.ShotState.Rough:
                this._text_shot_state.text = "Rough";
				break;

            case DBCNPSShot.ShotState.Tee:
                this._text_shot_state.text = "Tee";
				break;
        }

		// The label pops in from zero scale to full over 0.33 s with an overshooting ease, and
		// only after that animation ends does a separate delay of duration seconds, 3 by default,
		// hide it again.
		this._text_shot_state.enabled = true;
		this._text_shot_state.transform.localScale = Vector3.zero;
        this._text_shot_state.transform.DOScale(Vector3.one, 0.33f)
			.SetEase(Ease.OutBack).OnComplete( ()=> { DOVirtual.DelayedCall(duration, () => { this._text_shot_state.enabled = false; }); });
    }

    public void OnClick_Title()
    {
        // Ends the app through AppManager with the UserExit code.
        Singleton<AppManager>.Instance.AppClose(ErrorCode.UserExit);
    }

    /// <summary>
    /// 경기 채널 변경
    /// </summary>
    public void OnClick_ChangeChannel_1()
    {
        CustomLog.CustomLog_3D_3();
        // Switching to a different channel selects the last entry of that channel's
        // GetJo_InChannel list. Clicking the channel that is already selected advances to
        // GetNextJo, but only when the intent data is not realtime; in realtime it does nothing.
        // Either change is announced with a "ChangeChannel" command for other listeners to reload.
        if (Singleton<GlobalData>.Instance._intent_data.ch_code != "051")
        {
            Singleton<GlobalData>.Instance._intent_data.ch_code = "051";
            var jo = Singleton<GlobalData>.Instance.GetJo_InChannel(Singleton<GlobalData>.Instance._intent_data.ch_code);
            // Last() throws if the channel has no entries.
            Singleton<GlobalData>.Instance._intent_data.custom_jo = jo.Last();
            ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("ChangeChannel"));
        }
        else
        {
            if (Singleton<GlobalData>.Instance._intent_data.IsRealtime() == false)
            {
                Singleton<GlobalData>.Instance._intent_data.ch_code = "051";
                Singleton<GlobalData>.Instance._intent_data.custom_jo = Singleton<GlobalData>.Instance.GetNextJo();
                ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("ChangeChannel"));
            }
        }
    }

    /// <summary>
    /// 경기 채널 변경
    /// </summary>
    public void OnClick_ChangeChannel_2()
    {
        CustomLog.CustomLog_3D_3();
        // Same rules as channel 1 for the second code: a new channel takes its last entry, a
        // repeat click outside realtime advances with GetNextJo.
        if (Singleton<GlobalData>.Instance._intent_data.ch_code != "052")
        {
            Singleton<GlobalData>.Instance._intent_data.ch_code = "052";
            var jo = Singleton<GlobalData>.Instance.GetJo_InChannel(Singleton<GlobalData>.Instance._intent_data.ch_code);
            Singleton<GlobalData>.Instance._intent_data.custom_jo = jo.Last();
            ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("ChangeChannel"));
        }
        else
        {
            if (Singleton<GlobalData>.Instance._intent_data.IsRealtime() == false)
            {
                Singleton<GlobalData>.Instance._intent_data.ch_code = "052";
                Singleton<GlobalData>.Instance._intent_data.custom_jo = Singleton<GlobalData>.Instance.GetNextJo();
                ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("ChangeChannel"));
            }
        }
    }

    /// <summary>
    /// 경기 채널 변경
    /// </summary>
    public void OnClick_ChangeChannel_3()
    {
        CustomLog.CustomLog_3D_3();
        // Same rules as channel 1 for the third code: a new channel takes its last entry, a repeat
        // click outside realtime advances with GetNextJo.
        if (Singleton<GlobalData>.Instance._intent_data.ch_code != "053")
        {
            Singleton<GlobalData>.Instance._intent_data.ch_code = "053";
            var jo = Singleton<GlobalData>.Instance.GetJo_InChannel(Singleton<GlobalData>.Instance._intent_data.ch_code);
            Singleton<GlobalData>.Instance._intent_data.custom_jo = jo.Last();
            ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("ChangeChannel"));
        }
        else
        {
            if (Singleton<GlobalData>.Instance._intent_data.IsRealtime() == false)
            {
                Singleton<GlobalData>.Instance._intent_data.ch_code = "053";
                Singleton<GlobalData>.Instance._intent_data.custom_jo = Singleton<GlobalData>.Instance.GetNextJo();
                ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("ChangeChannel"));
            }
        }
    }

    /// <summary>
    /// A change button behaves exactly like clicking its channel button; it is only shown while
    /// that channel is selectable for a change, so the click normally takes the GetNextJo path.
    /// </summary>
    public void OnClick_ChangeJo_1()
    {
        OnClick_ChangeChannel_1();
    }

    public void OnClick_ChangeJo_2()
    {
        OnClick_ChangeChannel_2();
    }

    public void OnClick_ChangeJo_3()
    {
        OnClick_ChangeChannel_3();
    }
}
