/*
 * Shows a golf hole as a rotated, scaled 2D map texture and draws each player's shots over it,
 * with tee, pin, IP and ball markers. Init runs on every enable: Clear destroys earlier line and
 * ball objects, SetMarkers loads the hole data and places the map, then SetDefaultShotLine and
 * SetShotLines build UILineRenderer clones from lat/lng converted to TM and then to map positions,
 * keyed by player id. Each line's full point list is cached in _dicPoints, so coroutines can
 * reveal a line prefix by prefix and ShowShotLine can restore it later. Button handlers change
 * GlobalData and broadcast ObserverSystem messages, and an incoming "update_buttons" command
 * rebuilds only the players' lines. LeanTouch pinches and drags rescale line widths and move the
 * overlay marker images.
 */
using DG.Tweening;
using Lean.Touch;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Vectrosity;

/// <summary>
/// 2D 지도 화면 스크립트
/// </summary>
public class Panel_CourseView2D_1 : MonoBehaviour, ObserverSystem.Listener
{
    /// <summary>
    /// Filled by UpdateTitle with the round number, the hole number and the names found for the
    /// selected channel's three player ids.
    /// </summary>
    [Header("Titles")]
    [SerializeField]
    Text _text_title;

    /// <summary>
    /// Clear, SingleShot and OnClick_BatchShot activate the first wrapper and hide the second while
    /// a playback runs; Init, OnClick_StopPlaying and the SingleShot completion callback swap them
    /// back to the idle step.
    /// </summary>
    [Space(10f)]
    [Header("Steps Wrapper")]
    [SerializeField]
    protected GameObject _step1_wrapper; //선택 화면 단계 오브젝트
    [SerializeField]
    protected GameObject _step2_wrapper; //선택 화면 단계 오브젝트
    /// <summary>
    /// Holds one child button per shot segment; UpdatePlayerShotButtons activates the first
    /// shot-count-minus-one children and moves the wrapper to sibling index current player number
    /// plus one.
    /// </summary>
    [SerializeField]
    GameObject _shot_wrapper; //타구 버튼 래퍼
    /// <summary>
    /// Hidden by Init and OnClick_Player and shown once COLineAnimation starts, so the fly and
    /// remaining distance texts appear only during or after a playback.
    /// </summary>
    [SerializeField]
    GameObject _distance_wrapper; //남은거리, 총비거리 래퍼

    /// <summary>
    /// Zoom and the pinch and drag gestures act on this transform; Zoom with ratio 1 and
    /// OnClick_ResetZoom call ResetTransform on it, and CheckImageBoundary reads its x scale as the
    /// current zoom ratio.
    /// </summary>
    [Header("Markers")]
    [SerializeField]
    protected Transform _view_wrapper;
    /// <summary>
    /// SetMarkers resets it and lifts it 50 units; Zoom measures the shift that brings a marker
    /// onto this parent's world position.
    /// </summary>
    [SerializeField]
    protected Transform _map_parent = null; //맵의 부모 트랜스폼
    /// <summary>
    /// _tee, _ball, _hole and _ips get local positions from TM coordinates in SetMarkers; the
    /// matching _img transforms are separate overlay images that only copy their world positions,
    /// in SetMarkers and UpdateMarkerPosition.
    /// </summary>
    [SerializeField]
    protected Transform _tee = null; //2D 지도상의 좌표 표시 마커
    [SerializeField]
    protected Transform _ball = null; //2D 지도상의 좌표 표시 마커
    [SerializeField]
    protected Transform _hole = null; //2D 지도상의 좌표 표시 마커
    /// <summary>
    /// Exactly two entries are read, index 0 for the first IP and index 1 for the second, here and
    /// in _ips_img.
    /// </summary>
    [SerializeField]
    protected Transform[] _ips = null; //2D 지도상의 좌표 표시 마커
    [SerializeField]
    protected Transform _tee_img = null; //2D 지도상의 좌표 표시 마커 - 이미지
    [SerializeField]
    protected Transform _ball_img = null; //2D 지도상의 좌표 표시 마커 - 이미지
    [SerializeField]
    protected Transform _hole_img = null; //2D 지도상의 좌표 표시 마커 - 이미지
    [SerializeField]
    protected Transform[] _ips_img = null; //2D 지도상의 좌표 표시 마커 - 이미지

    /// <summary>
    /// 2D 지도 이미지
    /// </summary>
    [Space(10f)]
    [Header("Texture")]
    [SerializeField]
    protected RawImage _rawimage = null;

    /// <summary>
    /// 2D 지도 상에 선을 그리기 위한 프리팹
    /// </summary>
    [Space(10f)]
    [Header("Line Object")]
    [SerializeField]
    protected GameObject _linePrefab;
    /// <summary>
    /// Cloned once for the start of a player's first segment and once for the end of each segment,
    /// so a player with n segments gets n + 1 ball objects.
    /// </summary>
    [SerializeField]
    protected GameObject _lineEndBallPrefab;

    /// <summary>
    /// 2D 지도의 원점 좌표를 나타내는 위치. 마커를 배치하기 위한 테스트용 오브젝트.
    /// </summary>
    [SerializeField]
    protected Transform _tee_origin;

    /// <summary>
    /// 가이드 그래픽
    /// </summary>
    [SerializeField]
    protected Sprite _guide_image;

    /// <summary>
    /// Channel buttons 1 to 3 stand for channel codes "051", "052" and "053";
    /// UpdateButtonImageColor shows a channel button's parent only for codes GlobalData lists, and
    /// the matching change-jo button only when that channel has more than one jo and the intent is
    /// not realtime.
    /// </summary>
    [Header("Level 1")]
    [SerializeField]
    GameObject _btn_channel_1;
    [SerializeField]
    GameObject _btn_change_jo_1;
    [SerializeField]
    GameObject _btn_channel_2;
    [SerializeField]
    GameObject _btn_change_jo_2;
    [SerializeField]
    GameObject _btn_channel_3;
    [SerializeField]
    GameObject _btn_change_jo_3;
    [SerializeField]
    Text _text_player_names;

    [Header("Control")]
    /// <summary>
    /// 타격 순서대로 애니메이션(타밸 순서대로)
    /// </summary>
    [SerializeField]
    GameObject _btn_batchshot;
    /// <summary>
    /// Shown by Init only when the intent data reports Is3D_Request; OnClick_View3D_1 is its
    /// handler.
    /// </summary>
    [SerializeField]
    GameObject _btn_3d_view;

    /// <summary>
    /// 남은 거리, 총 비거리 표시 텍스트
    /// </summary>
    [Header("Texts")]
    [SerializeField]
    protected Text _textLastShot;
    /// <summary>
    /// SetShotNumbers writes the current shot into _textLastShot and "/ max" into this text;
    /// COLineAnimation also writes the playing segment number into _textLastShot in single-shot
    /// mode.
    /// </summary>
    [SerializeField]
    protected Text _textMaxShot;

    // 그라운드 이미지가 보이는 화면에서 코스를 선택할 때에서 쓰는 버튼들.
    [Header("Course Select")]
    [SerializeField]
    protected GameObject[] _objHoleNo;
    /// <summary>
    /// Start binds every button in these four arrays to a handler with its 1-based position, so the
    /// first player button calls OnClick_Player(1) and the third shot button OnClick_Shot(3).
    /// </summary>
    [SerializeField]
    protected GameObject[] _objPlayers;
    [SerializeField]
    protected GameObject[] _objRound;
    [SerializeField]
    protected GameObject[] _shot_items;

    /// <summary>
    /// One-shot completion callback: COLineAnimation calls it when no drawing animation remains and
    /// then sets it to null. Init, SingleShot and OnClick_BatchShot assign it; OnDisable, Zoom and
    /// OnClick_StopPlaying clear it, so zooming during a playback lets the drawing end without the
    /// callback.
    /// </summary>
    public System.Action _finishPlayingAnimations;
    /// <summary>
    /// Only COLineAnimation adds to and removes from _current_drawing_lines, so a shadow-line
    /// animation running on its own does not count as playing.
    /// </summary>
    public bool IsPlayingAnimations { get { return _current_drawing_lines.Count > 0; } }

    /// <summary>
    /// _distance_fly shows the length of the last or currently drawn shot and _distance_remain the
    /// distance from that point to the pin; both are written through UpdateFlyDistanceText and
    /// UpdateRemainDistanceText.
    /// </summary>
    [Header("Distances")]
    [SerializeField]
    protected Text _distance_fly;
    [SerializeField]
    protected Text _distance_remain;
    [SerializeField]
    protected GameObject _btn_reset_tranform;

    /// <summary>
    /// Shared by all four zoom toggles: after zooming in on one marker, pressing any toggle zooms
    /// out to ratio 1 instead of moving to the other marker.
    /// </summary>
    bool is_zoomed = false;
    /// <summary>
    /// Default lists follow the hole's route from tee through IPs to pin: the shadow list gets one
    /// straight sampled line per route segment, the shot list at most one curve per segment.
    /// </summary>
    protected List<GameObject> _listDefaultShotLine = new List<GameObject>();
    protected List<GameObject> _listDefaultShadowLine = new List<GameObject>();
    /// <summary>
    /// Per-player collections keyed by player id. For a player with n shots SetShotLines stores n -
    /// 1 ShotLines2 segments and, per segment, one shadow, one guide and one curve object, so index
    /// i in those lists is segment i; the ball list has one more entry, index 0 the first start and
    /// index i + 1 the end of segment i. Clear destroys the objects and empties the lists but keeps
    /// the keys, apart from _mapPlayerShotLines, which it clears entirely.
    /// </summary>
    protected Dictionary<string, List<GameObject>> _mapPlayerShadowLines = new Dictionary<string, List<GameObject>>();
    protected Dictionary<string, List<GameObject>> _mapPlayerDirectLines = new Dictionary<string, List<GameObject>>();
    protected Dictionary<string, List<GameObject>> _mapPlayerShotCurveLines = new Dictionary<string, List<GameObject>>();
    protected Dictionary<string, List<ShotLines2>> _mapPlayerShotLines = new Dictionary<string, List<ShotLines2>>();
    protected Dictionary<string, List<GameObject>> _mapPlayerShotBalls = new Dictionary<string, List<GameObject>>();

    public float _scale_ratio { get; private set; }
    /// <summary>
    /// Loaded by SetMarkers and again by SetDefaultShotLine; ShowShotLine, the animation
    /// coroutines, ShowOtherShotLine and SetShotLines read them without loading, so SetMarkers must
    /// have run first.
    /// </summary>
    DBPalmGolfHoleData _palm_hole_data;
    DBCNPSHole _talreto_hole_data;

    /// <summary>
    /// Full point arrays per line object, captured the first time ShowShotLine or an animation
    /// touches the line. The coroutines overwrite UILineRenderer.Points with growing prefixes, so
    /// this cache is what restores the whole line later; each capture happens before any prefix is
    /// written.
    /// </summary>
    private Dictionary<GameObject, List<Vector2>> _dicPoints = new Dictionary<GameObject, List<Vector2>>();
    /// <summary>
    /// Line lists whose COLineAnimation is running; an interrupted drawing leaves its list here
    /// until a PlayAnimaiton method hides those lines and empties this list.
    /// </summary>
    private List<List<GameObject>> _current_drawing_lines = new List<List<GameObject>>();
    /// <summary>
    /// Three player-name labels created by Init and destroyed by Clear; ShowOtherShotLine attaches
    /// them to companion players' balls.
    /// </summary>
    private List<GameObject> _ui_players_name = new List<GameObject>();

    /// <summary>
    /// Labels hole buttons 1 to N and binds each button array. Each loop copies ii + 1 into a fresh
    /// local because the lambdas capture variables, and a captured ii would give every button the
    /// value left after the loop. Registering for OnCommandMessage is what lets OnEvent receive the
    /// "update_buttons" rebuild.
    /// </summary>
    public void Start()
    {
        for (int ii = 0; ii < _objHoleNo.Length; ii++)
        {
            _objHoleNo[ii].GetComponentInChildren<Text>().text = (ii + 1).ToString();
        }
        for (int ii = 0; ii < _objHoleNo.Length; ii++)
        {
            var index = ii + 1;
            _objHoleNo[ii].GetComponent<Button>().onClick.AddListener(() => { OnClick_Hole(index); });
        }
        for (int ii = 0; ii < _objPlayers.Length; ii++)
        {
            var index = ii + 1;
            _objPlayers[ii].GetComponent<Button>().onClick.AddListener(() => { OnClick_Player(index); });
        }
        for (int ii = 0; ii < _objRound.Length; ii++)
        {
            var index = ii + 1;
            _objRound[ii].GetComponent<Button>().onClick.AddListener(() => { OnClick_Round(index); });
        }
        for (int ii = 0; ii < _shot_items.Length; ii++)
        {
            var index = ii + 1;
            _shot_items[ii].GetComponent<Button>().onClick.AddListener(() => { OnClick_Shot(index); });
        }

        ObserverSystem.Handler.RegListner(this, ObserverSystem.EType.OnCommandMessage);
    }

    /// <summary>
    /// UI 초기화
    /// </summary>
    protected void Clear()
    {
        // Returns the panel to its empty state: playback step shown, coroutines stopped, zoom
        // undone, every line and ball object destroyed and cached points dropped. Init calls it
        // before rebuilding, so objects from a previous hole are never mixed with new ones.
        _step1_wrapper.SetActive(true);
        _step2_wrapper.SetActive(false);

        // Stopping coroutines before the destroys below keeps a running animation from writing
        // Points into lines that are about to be removed.
        StopAllCoroutines();

        // 오브젝트 드래그 초기화
        _view_wrapper.ResetTransform();

        // 라인 제거
        foreach (var player_lines in _mapPlayerShadowLines)
        {
            foreach (var line in player_lines.Value)
            {
                Destroy(line);
            }
            player_lines.Value.Clear();
        }
        foreach (var player_lines in _mapPlayerDirectLines)
        {
            foreach (var line in player_lines.Value)
            {
                Destroy(line);
            }
            player_lines.Value.Clear();
        }
        foreach (var player_lines in _mapPlayerShotCurveLines)
        {
            foreach (var line in player_lines.Value)
            {
                Destroy(line);
            }
            player_lines.Value.Clear();
        }
        // These lists hold ShotLines2 values rather than GameObjects, so they are emptied and the
        // dictionary cleared with no Destroy calls.
        foreach (var player_lines in _mapPlayerShotLines)
        {
            player_lines.Value.Clear();
        }
        _mapPlayerShotLines.Clear();
        foreach (var player_balls in _mapPlayerShotBalls)
        {
            foreach (var ball in player_balls.Value)
            {
                Destroy(ball);
            }
            player_balls.Value.Clear();
        }

        foreach (var line in _listDefaultShotLine)
        {
            Destroy(line);
        }
        foreach (var line in _listDefaultShadowLine)
        {
            Destroy(line);
        }
        _listDefaultShotLine.Clear();
        _listDefaultShadowLine.Clear();
        _dicPoints.Clear();

        // Both IP images go dark; SetMarkers turns on only those whose IP TM is non-zero.
        foreach (Transform item in _ips_img)
        {
            item.gameObject.SetActive(false);
        }

        // Unity's boolean check skips labels that are already destroyed; Init creates three new
        // ones right after this.
        foreach (var item in _ui_players_name)
        {
            if (item)
            {
                Destroy(item);
            }
        }
        _ui_players_name.Clear();

        // The line template stays inactive; clones made from it start inactive, SetDefaultShotLine
        // activates its own clones and SetShotLines leaves that to the show and animation methods.
        _linePrefab.SetActive(false);
        _rawimage.gameObject.SetActive(false);

        // Resets the ball marker's label and colour; COLineAnimation sets the label to the segment
        // number and turns the image green when drawing ends.
        _ball_img.GetComponentInChildren<Text>().text = string.Empty;
        _ball_img.GetComponentInChildren<Image>().color = Color.white;

        // Shows "0" and "/ 0" until ShowShotLine or SingleShot sets real numbers.
        SetShotNumbers(0, 0);
    }

    /// <summary>
    /// Each enable rebuilds the whole view through Init and subscribes to LeanTouch finger
    /// releases; OnDisable removes the same handler, so enable and disable cycles never stack
    /// subscriptions.
    /// </summary>
    protected virtual void OnEnable()
    {
        Init();

        LeanTouch.OnFingerUp += OnFingerUp;
    }

    /// <summary>
    /// After a finger lifts, line widths and overlay images are matched once more to the final
    /// pinch or drag.
    /// </summary>
    private void OnFingerUp(LeanFinger obj)
    {
        CheckImageBoundary();
        UpdateMarkerPosition();
    }

    /// <summary>
    /// Stops playback and drops the completion callback so nothing fires while hidden; the next
    /// Init assigns a callback again.
    /// </summary>
    private void OnDisable()
    {
        LeanTouch.OnFingerUp -= OnFingerUp;
        StopAllCoroutines();
        _finishPlayingAnimations = null;
    }

    /// <summary>
    /// A pinch scale of exactly 1 and a zero screen delta mean no gesture this frame, so the marker
    /// updates run only while the user pinches or drags.
    /// </summary>
    private void Update()
    {
        if (LeanGesture.GetPinchScale() != 1f || LeanGesture.GetScreenDelta() != Vector2.zero)
        {
            CheckImageBoundary();
            UpdateMarkerPosition();
        }
    }

    /// <summary>
    /// 초기화
    /// </summary>
    protected virtual void Init()
    {
        // Without a map texture or intent data Init returns before Clear, leaving whatever the
        // panel showed before untouched.
        if (GlobalData.Instance.GetCurrent2DMapTexture() == null || GlobalData.Instance._intent_data == null)
            return;

        Clear();

        // 3D 뷰 버튼
        _btn_3d_view.SetActive(GlobalData.Instance._intent_data.Is3D_Request());

        // UI 선수 명
        for (int ii = 0; ii < 3; ii++)
        {
            // Three labels, one per companion line ShowOtherShotLine can show; each is made the
            // last child of this panel and kept hidden until used.
            var o = Instantiate(Resources.Load("UIPrefabs/UIPlayerName")) as GameObject;
            o.transform.ResetTransformUnder(transform);
            o.transform.SetAsLastSibling();
            o.SetActive(false);
            _ui_players_name.Add(o);
        }

        // 코스 선명
        DBPalmGolfCourseData curr_palm_course = GlobalData.Instance.GetCurrentPalmCourseData();

        // 코스 마커 설정
        _rawimage.gameObject.SetActive(true);
        _rawimage.transform.ResetTransform();
        _rawimage.texture = GlobalData.Instance.GetCurrent2DMapTexture();

        // 마커
        SetMarkers();
        // Order matters: SetMarkers loads the hole data and places the map that
        // SetDefaultShotLine, SetShotLines and the later show calls read.
        SetDefaultShotLine();
        SetShotLines();
        UpdateTitle();
        SetPlayers();
        UpdateButtonImageColor();
        // Hides every line, ball and the ball marker, default lines included; the next two calls
        // re-enable only the default shadow and curve lines, and their null ball argument leaves
        // the shot counter at 0 / 0.
        SetActivePlayerShotLine(false);

        ShowShotLine(_listDefaultShadowLine, null, null); // 방향선은 처음에 무조건 항상 그림
        ShowShotLine(_listDefaultShotLine, null, null);

        _step1_wrapper.SetActive(false);
        _step2_wrapper.SetActive(true);

        _distance_wrapper.SetActive(false);

        // OnClick_StopPlaying becomes the default completion callback, so a playback started from
        // this state returns to the idle step when its last drawing ends.
        _finishPlayingAnimations = OnClick_StopPlaying;

        // A pending last shot is consumed once. The current player's lines, if any, are shown in
        // full, then the next single shot is played.
        if (GlobalData.Instance.GetLastShot() != null)
        {
            GlobalData.Instance.ClearLastShot();
            ShowCurrentPlayerShotLine();
            OnClick_SingleShot();
        }
        else if (_mapPlayerShotCurveLines.ContainsKey(GlobalData.Instance._current_player_id))
        {
            // GetCurrentPlayerNo values 0, 1 and 2 select player buttons 1, 2 and 3; any other
            // value selects none and the player's lines stay hidden.
            var index = GlobalData.Instance.GetCurrentPlayerNo();
            if (index == 0)
                OnClick_Player(1);
            if (index == 1)
                OnClick_Player(2);
            if (index == 2)
                OnClick_Player(3);
        }
    }


    /// <summary>
    /// 2D 지도의 마커를 설정
    /// - 마커 위치/회전 설정, 거리 계산
    /// </summary>
    protected void SetMarkers()
    {
        // Resets the map parent and image before measuring, so the positions, rotation and scale
        // below are computed from a clean transform on every call; the parent then sits 50 units
        // up.
        _map_parent.ResetTransform();
        _map_parent.localPosition = Vector3.up * 50f;
        _rawimage.transform.ResetTransform();

        // The texture's pixel width and height and the hole's standard TM point are the shared
        // inputs of every TM-to-map conversion in this class.
        float iw = _rawimage.mainTexture.width;
        float ih = _rawimage.mainTexture.height;

        _palm_hole_data = GlobalData.Instance.GetCurrentPalmHoleData();
        _talreto_hole_data = GlobalData.Instance.GetCurrentCNPSHoles();

        // The standard point and both IPs come from the palm hole data, while tee and flag come
        // from the CNPS hole data; all five are TM vectors.
        var standard = _palm_hole_data.GetStandardTM();
        var tee = _talreto_hole_data.GetTeeTM();
        var hole = _talreto_hole_data.GetFlagTM();
        var ip1 = _palm_hole_data.GetIP1TM();
        var ip2 = _palm_hole_data.GetIP2TM();

        _tee.localPosition = PalmGolfMath.TmToPosition2(tee.x, tee.y, standard.x, standard.y, iw, ih);
        _hole.localPosition = PalmGolfMath.TmToPosition2(hole.x, hole.y, standard.x, standard.y, iw, ih);
        // The ball starts on the tee until an animation moves it.
        _ball.localPosition = _tee.localPosition;
        _ips[0].localPosition = PalmGolfMath.TmToPosition2(ip1.x, ip1.y, standard.x, standard.y, iw, ih);
        _ips[1].localPosition = PalmGolfMath.TmToPosition2(ip2.x, ip2.y, standard.x, standard.y, iw, ih);

        // Moves the image by the negated midpoint of tee and pin: with tee at (-100, 0) and pin at
        // (300, 0) the image's local position becomes (-100, 0).
        _rawimage.transform.localPosition = -(_tee.localPosition + _hole.localPosition) * 0.5f;

        Vector2 dirVec = _hole.localPosition - _tee.localPosition;

        // Vector2.Angle is unsigned, so the quadrant tests pick the turn direction that brings the
        // tee-to-pin vector onto +x. A vector lying on the -x, -y or +y axis takes the branch of a
        // quadrant beside it; one on +x needs no turn.
        float angle = Vector2.Angle(dirVec.normalized, Vector2.right);
        float dotx = Vector2.Dot(Vector2.right, dirVec.normalized);
        float doty = Vector2.Dot(Vector2.up, dirVec.normalized);
        // Example: a tee-to-pin direction of (1, 1) gives an angle of 45 with dotx and doty both
        // positive, so the parent turns 45 degrees about Vector3.back, which brings that direction
        // onto +x.
        if (dotx <= 0 && doty <= 0)
            _rawimage.transform.parent.Rotate(Vector3.forward, angle);
        else if (dotx >= 0 && doty > 0)
            _rawimage.transform.parent.Rotate(Vector3.back, angle);
        else if (dotx < 0 && doty > 0)
            _rawimage.transform.parent.Rotate(Vector3.back, angle);
        else if (dotx > 0 && doty < 0)
            _rawimage.transform.parent.Rotate(Vector3.forward, angle);
        
        // Scale is screen width over the world-space tee-to-pin distance, times 0.75; the distance
        // is measured while the image scale is still 1 from the reset above. A 1080-pixel-wide
        // screen and a distance of 540 give a scale of 1.5.
        _rawimage.transform.localScale = Vector3.one * (float)Screen.width / (_tee.position - _hole.position).magnitude * 0.75f;

        // 마커 이미지들
        _tee_img.position = _tee.position;
        // Overlay images copy world positions only after the scale is set, so they land where the
        // scaled markers now are.
        _ball_img.position = _ball.position;
        _hole_img.position = _hole.position;

        // A zero TM vector marks an absent IP, so its image stays hidden from Clear.
        if (ip1 != Vector2.zero)
        {
            _ips_img[0].position = _ips[0].position;
            _ips_img[0].gameObject.SetActive(true);
        }
        if (ip2 != Vector2.zero)
        {
            _ips_img[1].position = _ips[1].position;
            _ips_img[1].gameObject.SetActive(true);
        }

        // Passing the tee twice makes the fly distance that of a zero-length shot, while the
        // remaining distance starts as the tee-to-pin distance.
        UpdateFlyDistanceText(tee, tee);
        UpdateRemainDistanceText(tee, hole);
    }

    /// <summary>
    /// Formats the distance between two TM points into the fly-distance text through
    /// PalmGolfMath.GetDistanceString; UpdateRemainDistanceText does the same for the
    /// remaining-distance text.
    /// </summary>
    private void UpdateFlyDistanceText(Vector2 tm1, Vector2 tm2)
    {
        _distance_fly.text = PalmGolfMath.GetDistanceString(tm1, tm2, 0);
    }
    private void UpdateRemainDistanceText(Vector2 tm1, Vector2 tm2)
    {
        _distance_remain.text = PalmGolfMath.GetDistanceString(tm1, tm2, 0);
    }

    /// <summary>
    /// 기본 하이라이트 선 설정
    /// </summary>
    protected void SetDefaultShotLine()
    {
        // Builds the hole's reference route: tee, then each IP whose lat and lng are both
        // non-zero, then the pin, giving two to four points and one to three segments. Each
        // consecutive pair becomes a ShotLines2 with map positions and TM points, then a straight
        // shadow line and, when the condition below holds, a curved highlight line.
        float iw = _rawimage.mainTexture.width;
        float ih = _rawimage.mainTexture.height;

        _palm_hole_data = GlobalData.Instance.GetCurrentPalmHoleData();
        _talreto_hole_data = GlobalData.Instance.GetCurrentCNPSHoles();

        Vector2 standard = _palm_hole_data.GetStandardTM();

        Color highlight_line_color = GlobalColors.PLAYER_DEFAULT;

        var drawing_shots = new List<DBCNPSShot>();
        drawing_shots.Add(new DBCNPSShot(_talreto_hole_data.tee_lat, _talreto_hole_data.tee_lng));
        if(_palm_hole_data.ip_1_lat != 0 && _palm_hole_data.ip_1_lng != 0)
        {
            drawing_shots.Add(new DBCNPSShot((float)_palm_hole_data.ip_1_lat, (float)_palm_hole_data.ip_1_lng));
        }
        if(_palm_hole_data.ip_2_lat != 0 && _palm_hole_data.ip_2_lng != 0)
        {
            drawing_shots.Add(new DBCNPSShot((float)_palm_hole_data.ip_2_lat, (float)_palm_hole_data.ip_2_lng));
        }
        drawing_shots.Add(new DBCNPSShot(_talreto_hole_data.pin_lat, _talreto_hole_data.pin_lng));
        DBCNPSShot[] shots = drawing_shots.ToArray();

        List<ShotLines2> lines_container = new List<ShotLines2>(); // (coors) new line row (lat, lon, lat, lon)
        // Each pair is converted from lat/lng to TM with Utils.LatLngToTM, then from TM to map
        // position relative to the standard point; segment i runs from point i - 1 to point i.
        for (int ii = 1; ii < shots.Length; ii++)
        {
            var shot_start_tm = Utils.LatLngToTM(shots[ii - 1].shot_lat_end, shots[ii - 1].shot_lan_end);
            var shot_end_tm = Utils.LatLngToTM(shots[ii].shot_lat_end, shots[ii].shot_lan_end);

            var shot_start_pos = PalmGolfMath.TmToPosition2(shot_start_tm[0], shot_start_tm[1], standard.x, standard.y, iw, ih);
            var shot_end_pos = PalmGolfMath.TmToPosition2(shot_end_tm[0], shot_end_tm[1], standard.x, standard.y, iw, ih);
            var line_pos = new List<Vector2>();
            line_pos.Add(shot_start_pos);
            line_pos.Add(shot_end_pos);

            lines_container.Add(new ShotLines2(line_pos.ToArray(), shots[ii - 1], shots[ii], new Vector2(shot_start_tm[0], shot_start_tm[1]), new Vector2(shot_end_tm[0], shot_end_tm[1])));
        }

        foreach (var line in lines_container)
        {
            var go = Instantiate<GameObject>(_linePrefab, _rawimage.transform);
            go.SetActive(true);
            _listDefaultShadowLine.Add(go);

            // 갭으로 그림자선 자동 보간
            var dirVector = line.pos[1] - line.pos[0];
            float length = dirVector.magnitude;
            dirVector.Normalize();
            List<Vector2> pathSteps = new List<Vector2>();
            // Samples the segment at 128 evenly spaced points plus its exact end, 129 points in
            // all; a segment from (0, 0) to (256, 0) gets 0, 2, 4 ... 254 and then 256. These
            // points let the animations grow the line one step at a time.
            for (int i = 0; i < 128; i++)
            {
                pathSteps.Add(line.pos[0] + dirVector * i / 128 * length);
            }
            pathSteps.Add(line.pos[line.pos.Length - 1]); // 마지막 한 조각

            var lineRenderer = go.GetComponent<UILineRenderer>();
            lineRenderer.Points = pathSteps.ToArray();
            lineRenderer.LineThickness = 3;
            // A segment starting on a penalty stroke is drawn in the wrong-shot colour, any other
            // in the shadow colour.
            lineRenderer.color = line.raw0.GetShotState() == DBCNPSShot.ShotState.PenaltyStroke ? GlobalColors.LINE_WRONGSHOT : GlobalColors.LINE_SHADOW;

            // 자동 보간된 선 만들기
            if(line.raw0.GetShotState() == DBCNPSShot.ShotState.PenaltyStroke || line.raw1.GetShotState() != DBCNPSShot.ShotState.PenaltyStroke)
            {

                // The curve is built unless the segment starts on a non-penalty shot and ends on a
                // penalty stroke; it is placed last among the image's children so it draws over
                // the shadow line.
                var curveLine = Instantiate<GameObject>(_linePrefab, _rawimage.transform);
                curveLine.SetActive(true);
                curveLine.transform.SetAsLastSibling();
                _listDefaultShotLine.Add(curveLine);

                //// 벡터 스플라인
                List<Vector2> coors = new List<Vector2>();
                // Builds the four points Vectrosity's MakeCurve takes: anchor, control, anchor,
                // control. v points from the end back to the start and v_n is perpendicular to it,
                // so the controls sit a third and two thirds of the way along, pushed sideways by
                // 15% of the length. For start (0, 0) and end (300, 0), v_n is (0, 1) and the
                // controls are (99, 45) and (198, 45).
                for (int ii = 1; ii < line.pos.Length; ii++)
                {
                    var crr = line.pos[ii - 1];
                    var crr_n = line.pos[ii];
                    var v = crr - crr_n;
                    Vector2 v_n = Vector3.Cross(v.normalized, Vector3.forward);
                    
                    if(line.raw0.GetShotState() != DBCNPSShot.ShotState.Green)
                    {
                        coors.Add(crr);
                        coors.Add(crr - v * .33f +v_n *v.magnitude* .15f);
                        coors.Add(crr_n);
                        coors.Add(crr - v * .66f +v_n *v.magnitude* .15f);
                    }
                    else
                    {
                        // From a green the controls equal the anchors, so the curve comes out
                        // straight.
                        coors.Add(crr);
                        coors.Add(crr);
                        coors.Add(crr_n);
                        coors.Add(crr_n);
                    }
                }
                // The VectorLine serves only as a curve sampler: its points2 list is read back
                // after MakeCurve, the segment's exact end point is appended, and the temporary
                // line is destroyed.
                VectorLine vector_line = new VectorLine("line", new List<Vector2>(128), 1f, LineType.Discrete);
                vector_line.MakeCurve(coors.ToArray());
                coors = vector_line.points2;
                coors.Add(line.pos[line.pos.Length - 1]);
                VectorLine.Destroy(ref vector_line);

                var lineRenderer2 = curveLine.GetComponent<UILineRenderer>();
                // UILineRenderer's own Bezier processing is switched off so the sampled points are
                // drawn exactly as given.
                lineRenderer2.BezierSegmentsPerCurve = 0;
                lineRenderer2.BezierMode = UILineRenderer.BezierType.None;
                lineRenderer2.Points = coors.ToArray();
                lineRenderer2.color = highlight_line_color;
                lineRenderer2.LineThickness = 5;
            }
        }
    }

    /// <summary>
    /// Shows a set of lines in full: name labels are hidden, each line is activated and its Points
    /// restored from _dicPoints, capturing the array the first time. With shot lines, the distance
    /// texts show the last segment's length and its end-to-pin distance; with balls, every ball is
    /// shown and the counter set to the current shot number over the line count.
    /// </summary>
    protected void ShowShotLine(List<GameObject> lines, List<GameObject> balls, List<ShotLines2> shotlines)
    {
        foreach (var item in _ui_players_name)
        {
            if (item)
            {
                item.SetActive(false);
            }
        }

        Vector2 standard = _palm_hole_data.GetStandardTM();
        var flag = _talreto_hole_data.GetFlagTM();
        var tee = _talreto_hole_data.GetTeeTM();
        float std_width = _rawimage.mainTexture.width;
        float std_height = _rawimage.mainTexture.height;

        foreach (var line in lines)
        {
            line.SetActive(true);
            var lineRenderer = line.GetComponent<UILineRenderer>();

            if (!_dicPoints.ContainsKey(line))
            {
                _dicPoints.Add(line, new List<Vector2>(lineRenderer.Points));
            }
            var pointList = _dicPoints[line];

            lineRenderer.Points = pointList.ToArray();
        }

        if(shotlines != null && shotlines.Count > 0)
        {
            UpdateFlyDistanceText(shotlines.Last().tm0, shotlines.Last().tm1);
            UpdateRemainDistanceText(shotlines.Last().tm1, flag);
        }

        if (balls != null)
        {
            foreach (var ball in balls)
            {
                ball.SetActive(true);
            }
            SetShotNumbers(GlobalData.Instance._current_shot_no, lines.Count);
        }
    }

    /// <summary>
    /// Writes the counter as two texts; cur 2 and max 4 give "2" and "/ 4".
    /// </summary>
    private void SetShotNumbers(int cur, int max)
    {
        _textLastShot.text = cur.ToString();
        _textMaxShot.text = string.Format("/ {0}", max);
    }

    /// <summary>
    /// Switches every default line, every player's shadow, guide and curve line, every ball and the
    /// ball marker together; name labels and IP images are left as they are.
    /// </summary>
    protected void SetActivePlayerShotLine(bool active)
    {
        foreach (var line in _listDefaultShadowLine)
        {
            line.SetActive(active);
        }
        foreach (var line in _listDefaultShotLine)
        {
            line.SetActive(active);
        }
        foreach (var item in _mapPlayerShadowLines)
        {
            foreach (var line in item.Value)
            {
                line.SetActive(active);
            }
        }
        foreach (var item in _mapPlayerDirectLines)
        {
            foreach (var line in item.Value)
            {
                line.SetActive(active);
            }
        }
        foreach (var item in _mapPlayerShotCurveLines)
        {
            foreach (var line in item.Value)
            {
                line.SetActive(active);
            }
        }
        foreach (var item in _mapPlayerShotBalls)
        {
            foreach (var ball in item.Value)
            {
                ball.SetActive(active);
            }
        }

        _ball_img.gameObject.SetActive(active);
    }

    /// <summary>
    /// 선수에 따라 다른 색상의 그림자 선 보이기
    /// </summary>
    protected void ShowCurrentPlayerShotLine()
    {
        // Shows the current player's shadow lines with the last segment's distances, then the
        // curves with balls and the shot counter. A player without lines sets the counter to 0 /
        // 0; a null id returns with the counter unchanged.
        var player_id = GlobalData.Instance.GetCurrentPlayerId();
        if (player_id == null)
            return;

        if (_mapPlayerShadowLines.ContainsKey(player_id) && _mapPlayerShotCurveLines.ContainsKey(player_id))
        {
            ShowShotLine(_mapPlayerShadowLines[player_id], null, _mapPlayerShotLines[player_id]);
            ShowShotLine(_mapPlayerShotCurveLines[player_id], _mapPlayerShotBalls[player_id], null);
        }
        else
        {
            SetShotNumbers(0, 0);
        }
    }

    /// <summary>
    /// Draws shadow lines progressively without registering in _current_drawing_lines, so it never
    /// triggers the completion callback. shot_id is 1-based: a negative value draws every line in
    /// turn, and shot_id 3 draws only index 2. All lines are hidden first, so in single-shot mode
    /// only that segment's shadow is visible.
    /// </summary>
    protected IEnumerator COShadowLineAnimation(List<GameObject> lines, int shot_id = -1, List<ShotLines2> shotLines = null)
    {
        Vector2 tm_std = _palm_hole_data.GetStandardTM();
        var tm_flag = _talreto_hole_data.GetFlagTM();
        var tm_tee = _talreto_hole_data.GetTeeTM();
        float width = _rawimage.mainTexture.width;
        float height = _rawimage.mainTexture.height;

        foreach (var line in lines)
        {
            line.SetActive(false);
        }

        int shot_first = 0;
        int shot_last = lines.Count;
        if (shot_id >= 0)
        {
            shot_first = shot_id - 1;
            shot_last = shot_first + 1;
        }

        for (int mi = shot_first; mi < shot_last; mi++)
        {
            var line = lines[mi];
            line.SetActive(true);
            var lineRenderer = line.GetComponent<UILineRenderer>();
            if (!_dicPoints.ContainsKey(line))
            {
                _dicPoints.Add(line, new List<Vector2>(lineRenderer.Points));
            }
            var pointList = _dicPoints[line];

            // The per-line time is divided over the line's points, so each line takes close to
            // GlobalSettings.LineAnimitionTimePerLine whatever its length; a 129-point line waits
            // a 129th of it per step.
            float playTime = GlobalSettings.LineAnimitionTimePerLine / pointList.Count;

            var posFirst = lineRenderer.Points.First();
            var tmFirst = PalmGolfMath.Position2ToTm(posFirst.x, posFirst.y, tm_std.x, tm_std.y, width, height);

            // Prefixes start at two points, the fewest a line can draw. While growing, the fly
            // distance runs from the line's first point to the tip and the remaining distance from
            // the tip to the pin, both converted back from map position to TM.
            for (int index = 2; index < pointList.Count; index++)
            {
                lineRenderer.Points = pointList.Take(index).ToArray();
                var pos = lineRenderer.Points.Last();
                var tm = PalmGolfMath.Position2ToTm(pos.x, pos.y, tm_std.x, tm_std.y, width, height);

                UpdateFlyDistanceText(tm, tmFirst);
                UpdateRemainDistanceText(tm, tm_flag);

                yield return new WaitForSeconds(playTime);
            }

            // After each segment the exact TM endpoints stored in ShotLines2 replace the values
            // converted back from map positions, when an entry exists for that index.
            if(shotLines != null && shotLines.Count > mi)
            {
                UpdateFlyDistanceText(shotLines[mi].tm0, shotLines[mi].tm1);
                UpdateRemainDistanceText(shotLines[mi].tm1, tm_flag);
            }
        }
    }

    /// <summary>
    /// 그리기 애니메이션
    /// </summary>
    protected IEnumerator COLineAnimation(List<GameObject> lines, List<GameObject> balls = null, int shot_id = -1)
    {
        // Draws lines progressively and moves the ball marker along them. The line list stays
        // registered in _current_drawing_lines while this runs; when it ends and no other drawing
        // remains, _finishPlayingAnimations runs once. shot_id follows the same 1-based rule as
        // COShadowLineAnimation, and single-shot mode reads balls[shot_id - 1] directly, so balls
        // must be given then.
        _distance_wrapper.SetActive(true);

        Vector2 tm_std = _palm_hole_data.GetStandardTM();
        var tm_flag = _talreto_hole_data.GetFlagTM();
        var tm_tee = _talreto_hole_data.GetTeeTM();
        float width = _rawimage.mainTexture.width;
        float height = _rawimage.mainTexture.height;

        _ball_img.gameObject.SetActive(true);
        _current_drawing_lines.Add(lines);

        _ball_img.GetComponentInChildren<Image>().color = Color.white;

        // 기존 라인 숨기기
        foreach (var line in lines)
        {
            line.SetActive(false);
        }
        // All balls are hidden and only the first start ball shown; each finished segment then
        // turns on the ball at its end.
        if (balls != null)
        {
            foreach (var ball in balls)
            {
                ball.SetActive(false);
            }
            balls[0].SetActive(true);
        }

        int shot_first = 0;
        int shot_last = lines.Count;
        if (shot_id >= 0)
        {
            shot_first = shot_id - 1;
            shot_last = shot_first + 1;
            // In single-shot mode the ball at the chosen segment's start is shown too, so balls 0
            // and shot_id - 1 are visible while it draws.
            balls[shot_id - 1].SetActive(true);
        }

        for (int mi = shot_first; mi < shot_last; mi++)
        {
            // An index past the end of the list skips the segment, for example a shot number
            // larger than the player's line count.
            if (lines.Count <= mi)
                continue;

            var line = lines[mi];
            // The shot counter shows the segment being played only in single-shot mode.
            if (shot_id >= 0)
            {
                _textLastShot.text = (mi + 1).ToString();
            }
            line.SetActive(true);
            var lineRenderer = line.GetComponent<UILineRenderer>();
            if (!_dicPoints.ContainsKey(line))
            {
                _dicPoints.Add(line, new List<Vector2>(lineRenderer.Points));
            }
            var pointList = _dicPoints[line];

            // 공 이동
            if (pointList.Count > 0)
                _ball.localPosition = pointList.Last();
            // The ball marker label shows the 1-based segment number; the ball was just placed at
            // the segment end, which is where it stays when the growing loop below does not run.
            _ball_img.GetComponentInChildren<Text>().text = (mi + 1).ToString();

            // A two-point line, such as the disabled curve SetShotLines makes for a segment ending
            // in a penalty stroke, fails index < 2 at once, so the ball jumps to the end with no
            // wait; a longer line spreads the per-line time over its points.
            float playTime = GlobalSettings.LineAnimitionTimePerLine / pointList.Count;

            // Each step draws one more point and puts the ball, then its overlay image, on the new
            // tip.
            for (int index = 2; index < pointList.Count; index++)
            {
                lineRenderer.Points = pointList.Take(index).ToArray();
                _ball.localPosition = lineRenderer.Points[lineRenderer.Points.Length - 1];
                _ball_img.position = _ball.position;

                yield return new WaitForSeconds(playTime);

            }

            // 다음 볼 켜기
            if (balls != null)
            {
                // balls[mi + 1] is the end of segment mi, so after the last segment the final ball
                // is visible.
                if (balls.Count > mi+1)
                    balls[mi + 1].SetActive(true);
            }
        }

        // Green marks the ball marker as having reached the end of the drawn shots.
        _ball_img.GetComponentInChildren<Image>().color = Color.green;

        _current_drawing_lines.Remove(lines);

        // The callback is set to null after being called, so another drawing ending later does not
        // run it again.
        if (!IsPlayingAnimations)
        {
            if (_finishPlayingAnimations != null)
            {
                _finishPlayingAnimations();
                _finishPlayingAnimations = null;
            }
        }
    }

    /// <summary>
    /// 다른 선수의 선 보이기(같이 있는 선수)
    /// </summary>
    private void ShowOtherShotLine(string player_id, int shot_id)
    {
        // For the same 1-based shot, shows the guide line of every other player with at least that
        // many segments, and pins a name label with that segment's length to the ball at its end.
        // ShowShotLine is never given guide lines, so they become visible here. At most as many
        // players get labels as labels exist, three after Init.
        foreach (var item in _ui_players_name)
        {
            if (item)
            {
                item.SetActive(false);
            }
        }

        int index = 0;
        foreach (var player_lines in _mapPlayerDirectLines)
        {
            if (player_lines.Key != player_id && player_lines.Value.Count >= shot_id)
            {
                var line = player_lines.Value[shot_id - 1];
                if (line)
                {
                    // Moving the guide line to first sibling draws it beneath the image's other
                    // children.
                    line.transform.SetAsFirstSibling();
                    line.SetActive(true);

                    if (_ui_players_name.Count > index)
                    {
                        var player_data = GlobalData.Instance.GetCNPSPlayerData(player_lines.Key);

                        var uiplayer_name = _ui_players_name[index].GetComponent<UIPlayerName>();
                        _ui_players_name[index].SetActive(true);
                        // Ball index shot_id is the end of segment shot_id - 1, so the label
                        // follows where that player's shot landed.
                        uiplayer_name.rect_target = _mapPlayerShotBalls[player_lines.Key][shot_id].GetComponent<RectTransform>();
                        uiplayer_name.SetPlayerName(player_data.player_name);

                        var first_point = line.GetComponent<UILineRenderer>().Points.First();
                        var last_point = line.GetComponent<UILineRenderer>().Points.Last();
                        // The stored TM endpoints give the shot length when that segment exists;
                        // otherwise it is derived from the guide line's first and last map points
                        // converted back to TM.
                        if (_mapPlayerShotLines.ContainsKey(player_lines.Key) && _mapPlayerShotLines[player_lines.Key].Count > shot_id -1)
                        {
                            uiplayer_name.SetFlyDistance(PalmGolfMath.GetDistanceString(_mapPlayerShotLines[player_lines.Key][shot_id - 1].tm0, _mapPlayerShotLines[player_lines.Key][shot_id - 1].tm1, 0));
                        }
                        else
                        {
                            var tm_std = _palm_hole_data.GetStandardTM();
                            var tm1 = PalmGolfMath.Position2ToTm(first_point.x, first_point.y, tm_std.x, tm_std.y, _rawimage.mainTexture.width, _rawimage.mainTexture.height);
                            var tm2 = PalmGolfMath.Position2ToTm(last_point.x, last_point.y, tm_std.x, tm_std.y, _rawimage.mainTexture.width, _rawimage.mainTexture.height);
                            uiplayer_name.SetFlyDistance(PalmGolfMath.GetDistanceString(tm1, tm2, 0));
                        }

                        index++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stops every playback, hides the lines of any interrupted drawing and empties the list, then
    /// grows the default shadow and curve lines together; only the curve animation can fire the
    /// completion callback.
    /// </summary>
    public void PlayAnimaiton_DefaultLines()
    {
        StopAllCoroutines();
        foreach (var lines in _current_drawing_lines)
        {
            foreach (var line in lines)
            {
                line.SetActive(false);
            }
        }
        _current_drawing_lines.Clear();
        StartCoroutine(COShadowLineAnimation(_listDefaultShadowLine));
        StartCoroutine(COLineAnimation(_listDefaultShotLine));
    }

    /// <summary>
    /// Same reset, then for the given player: shadow lines with exact distances, companions' guide
    /// lines when a single shot is asked for, and curves with balls when both maps have the player.
    /// </summary>
    public void PlayAnimaiton_ShotLines(string player_id, int shot_id = -1)
    {
        StopAllCoroutines();
        foreach (var lines in _current_drawing_lines)
        {
            foreach (var line in lines)
            {
                line.SetActive(false);
            }
        }
        _current_drawing_lines.Clear();

        if (_mapPlayerShadowLines.ContainsKey(player_id))
        {
            StartCoroutine(COShadowLineAnimation(_mapPlayerShadowLines[player_id], shot_id, _mapPlayerShotLines[player_id]));
        }
        if (shot_id >= 0)
        {
            ShowOtherShotLine(player_id, shot_id);
        }
        if (_mapPlayerShotCurveLines.ContainsKey(player_id) && _mapPlayerShotBalls.ContainsKey(player_id))
        {
            StartCoroutine(COLineAnimation(_mapPlayerShotCurveLines[player_id], _mapPlayerShotBalls[player_id], shot_id));
        }
    }
    /// <summary>
    /// Plays the player stored in GlobalData; the default shot_id of -1 plays every segment.
    /// </summary>
    public void PlayAnimaiton_CurrentPlayerShotLines(int shot_id = -1)
    {
        PlayAnimaiton_ShotLines(GlobalData.Instance.GetCurrentPlayerId(), shot_id);
    }

    /// <summary>
    /// 각 My map shot_no테이블 샷 순서대로 이어준 선 보이기
    /// 선수, 동반 선수의 선들
    /// </summary>
    protected void SetShotLines()
    {
        // Builds line and ball objects for up to three players of the selected channel. Players
        // with a null id or no entry in _cnps_shots are skipped, and each player's shots become
        // segments as in SetDefaultShotLine; every segment then gets a shadow line, a guide line
        // and a curve object, followed by the ball objects.
        float iw = _rawimage.mainTexture.width;
        float ih = _rawimage.mainTexture.height;

        DBPalmGolfCourseData curr_palm_course = GlobalData.Instance.GetCurrentPalmCourseData();

        var standard = _palm_hole_data.GetStandardTM();

        int ci = 0;
        // Colours go by order of inclusion, because ci only advances for a player who passes the
        // checks above it: if player 1 has no shots, player 2 is drawn in PLAYER_1's colour.
        Color[] colors = { GlobalColors.PLAYER_1, GlobalColors.PLAYER_2, GlobalColors.PLAYER_3 };
        var players = new string[] { GlobalData.Instance._cnps_selected_channel.player_id1, GlobalData.Instance._cnps_selected_channel.player_id2, GlobalData.Instance._cnps_selected_channel.player_id3 };
        foreach (var player_id in players)
        {
            if (player_id == null)
                continue;

            if(!string.IsNullOrEmpty(player_id) && !GlobalData.Instance._cnps_shots.ContainsKey(player_id))
            {
                continue;
            }

            if (!GlobalData.Instance._cnps_shots.ContainsKey(player_id))
                continue;

            // 샷 리스트
            DBCNPSShot[] shots = GlobalData.Instance.GetPlayerShots(player_id);

            var main_color = colors[ci++ % 3];
            if (shots != null)
            {
                List<ShotLines2> lines_container = new List<ShotLines2>(); // (coors) new line row (lat, lon, lat, lon)
                for (int ii = 1; ii < shots.Length; ii++)
                {
                    var shot_start_tm = Utils.LatLngToTM(shots[ii - 1].shot_lat_end, shots[ii - 1].shot_lan_end);
                    var shot_end_tm = Utils.LatLngToTM(shots[ii].shot_lat_end, shots[ii].shot_lan_end);

                    var shot_start_pos = PalmGolfMath.TmToPosition2(shot_start_tm[0], shot_start_tm[1], standard.x, standard.y, iw, ih);
                    var shot_end_pos = PalmGolfMath.TmToPosition2(shot_end_tm[0], shot_end_tm[1], standard.x, standard.y, iw, ih);
                    var line_pos = new List<Vector2>();
                    line_pos.Add(shot_start_pos);
                    line_pos.Add(shot_end_pos);

                    lines_container.Add(new ShotLines2(line_pos.ToArray(), shots[ii - 1], shots[ii], new Vector2(shot_start_tm[0], shot_start_tm[1]), new Vector2(shot_end_tm[0], shot_end_tm[1])));
                }

                if (_mapPlayerShotLines.ContainsKey(player_id))
                {
                    // Replacing the list lets a rebuild triggered by "update_buttons" refresh shot
                    // lines. The GameObject lists below are appended to; that rebuild empties them
                    // first.
                    _mapPlayerShotLines[player_id] = lines_container;
                }
                else
                {
                    _mapPlayerShotLines.Add(player_id, lines_container);
                }

                foreach (var line in lines_container)
                {
                    // 그림자 라인
                    var playerLine1 = Instantiate<GameObject>(_linePrefab, _rawimage.transform);
                    // Clones are named by player id and role, shadow, guide or curve, and appended
                    // to that player's lists; they are not activated here.
                    playerLine1.name = player_id + "_shadow";
                    playerLine1.transform.SetAsLastSibling();
                    if (!_mapPlayerShadowLines.ContainsKey(player_id))
                    {
                        _mapPlayerShadowLines.Add(player_id, new List<GameObject>());
                    }
                    _mapPlayerShadowLines[player_id].Add(playerLine1);

                    var points = new List<Vector2>();
                    // Segments not ending in a penalty stroke from a non-penalty shot get 128
                    // sample points from the start, with no end point appended; the others get
                    // just their two end points.
                    if(line.raw0.GetShotState() == DBCNPSShot.ShotState.PenaltyStroke || line.raw1.GetShotState() != DBCNPSShot.ShotState.PenaltyStroke)
                    {
                        // 갭으로 그림자선 자동 보간
                        var dirVector = line.pos[1] - line.pos[0];
                        float length = dirVector.magnitude;
                        dirVector.Normalize();
                        for (int i = 0; i < 128; i++)
                        {
                            points.Add(line.pos[0] + dirVector * i / 128 * length);
                        }
                    }
                    else
                    {
                        points.Add(line.pos[0]);
                        points.Add(line.pos[1]);
                    }
                    var lineRenderer1 = playerLine1.GetComponent<UILineRenderer>();
                    lineRenderer1.Points = points.ToArray();
                    lineRenderer1.LineThickness = 3;
                    // IsPaneltyShot picks the wrong-shot colour for both the shadow and the guide
                    // line.
                    lineRenderer1.color = line.IsPaneltyShot() ? GlobalColors.LINE_WRONGSHOT : GlobalColors.LINE_SHADOW;

                    // 가이드 직선 라인
                    var guideLine = Instantiate<GameObject>(_linePrefab, _rawimage.transform);
                    guideLine.name = player_id + "_guide";
                    guideLine.transform.SetAsLastSibling();
                    if (!_mapPlayerDirectLines.ContainsKey(player_id))
                    {
                        _mapPlayerDirectLines.Add(player_id, new List<GameObject>());
                    }
                    _mapPlayerDirectLines[player_id].Add(guideLine);

                    // The guide line is a straight two-point line textured with _guide_image;
                    // Resoloution is its map length over 8, so a 400-unit segment passes 50,
                    // applied with ResolutionMode.PerSegment.
                    var lineRenderer2 = guideLine.GetComponent<UILineRenderer>();
                    lineRenderer2.Points = new Vector2[] { line.pos[0], line.pos[1] };
                    lineRenderer2.LineThickness = 2;
                    lineRenderer2.color = line.IsPaneltyShot() ? GlobalColors.LINE_WRONGSHOT : main_color;
                    lineRenderer2.sprite = _guide_image;
                    lineRenderer2.Resoloution = Vector2.Distance(line.pos[0], line.pos[1]) / 8f;
                    lineRenderer2.ImproveResolution = ResolutionMode.PerSegment;

                    // Same penalty rule as the shadow line, so a curve is drawn only where the
                    // shadow got its sampled points.
                    if (line.raw0.GetShotState() == DBCNPSShot.ShotState.PenaltyStroke || line.raw1.GetShotState() != DBCNPSShot.ShotState.PenaltyStroke)
                    {
                        // 선수 라인
                        var playerLine2 = Instantiate<GameObject>(_linePrefab, _rawimage.transform);
                        playerLine2.name = player_id + "_curve";
                        playerLine2.transform.SetAsLastSibling();
                        if (!_mapPlayerShotCurveLines.ContainsKey(player_id))
                        {
                            _mapPlayerShotCurveLines.Add(player_id, new List<GameObject>());
                        }
                        _mapPlayerShotCurveLines[player_id].Add(playerLine2);

                        //// 벡터 스플라인
                        List<Vector2> coors = new List<Vector2>();
                        for (int ii = 1; ii < line.pos.Length; ii++)
                        {
                            var crr = line.pos[ii - 1];
                            var crr_n = line.pos[ii];
                            var v = crr - crr_n;
                            Vector2 v_n = Vector3.Cross(v.normalized, Vector3.forward);

                            // 홀길이에 따른 휘어짐 줄어들기 시도
                            var p1 = PalmGolfMath.Position2ToTm(crr.x, crr.y, standard.x, standard.y, iw, ih);
                            // Segment length in TM units sets the sideways control offset: over
                            // 150 gives 70, over 70 up to 150 gives 100, and 70 or less gives
                            // twice the length. So 200 gives 70, 100 gives 100 and 40 gives 80;
                            // the offset is added to map positions as it is, unlike the default
                            // route's 15% of the map length.
                            var p2 = PalmGolfMath.Position2ToTm(crr_n.x, crr_n.y, standard.x, standard.y, iw, ih);
                            var hole_length = Vector2.Distance(p1, p2);
                            float offset_length = 150;
                            if (hole_length > 150)
                                offset_length = 70f;
                            else if (hole_length <= 150 && hole_length > 70)
                                offset_length = 100f;
                            else
                                offset_length = hole_length * 2;

                            // Control points use the same anchor-control layout as the default
                            // route, and a shot from the green gets a straight line.
                            if (line.raw0.GetShotState() != DBCNPSShot.ShotState.Green)
                            {
                                coors.Add(crr);
                                coors.Add(crr - v * .33f + v_n * offset_length);
                                coors.Add(crr_n);
                                coors.Add(crr - v * .66f + v_n * offset_length);
                            }
                            else
                            {
                                coors.Add(crr);
                                coors.Add(crr);
                                coors.Add(crr_n);
                                coors.Add(crr_n);
                            }
                        }
                        // Samples the curve, appends the exact end point and discards the sampler,
                        // as in SetDefaultShotLine.
                        VectorLine vector_line = new VectorLine("line", new List<Vector2>(128), 1f, LineType.Discrete);
                        vector_line.MakeCurve(coors.ToArray());
                        coors = vector_line.points2;
                        coors.Add(line.pos[line.pos.Length - 1]);
                        VectorLine.Destroy(ref vector_line);

                        var lineRenderer3 = playerLine2.GetComponent<UILineRenderer>();
                        lineRenderer3.BezierSegmentsPerCurve = 0;
                        lineRenderer3.BezierMode = UILineRenderer.BezierType.None;
                        lineRenderer3.Points = coors.ToArray();
                        lineRenderer3.color = main_color;
                        lineRenderer3.LineThickness = 5;
                    }
                    else
                    {
                        // 선수 라인
                        var playerLine2 = Instantiate<GameObject>(_linePrefab, _rawimage.transform);
                        // A segment ending in a penalty stroke still gets a curve object, disabled
                        // and holding only its two end points, so the curve list keeps one entry
                        // per segment; GetShotMax and the animations index it alongside the ball
                        // and shot-line lists.
                        playerLine2.name = player_id + "_curve";
                        playerLine2.transform.SetAsLastSibling();
                        if (!_mapPlayerShotCurveLines.ContainsKey(player_id))
                        {
                            _mapPlayerShotCurveLines.Add(player_id, new List<GameObject>());
                        }
                        _mapPlayerShotCurveLines[player_id].Add(playerLine2);

                        var lineRenderer3 = playerLine2.GetComponent<UILineRenderer>();
                        lineRenderer3.enabled = false;
                        lineRenderer3.Points = new Vector2[] { line.pos[0], line.pos[line.pos.Length - 1] };
                    }
                }
                // Adds the first start ball once, then an end ball per segment, all hidden; for
                // three segments the balls sit at the start and at the ends of segments 0, 1 and
                // 2.
                for (int ii = 0; ii < lines_container.Count; ii++)
                {
                    var line = lines_container[ii];
                    if (ii == 0)
                    {
                        // 시작 볼
                        var ball = Instantiate(_lineEndBallPrefab, _rawimage.transform);
                        ball.transform.SetAsLastSibling();
                        ball.SetActive(false);
                        ball.transform.localPosition = line.pos[0];
                        if (!_mapPlayerShotBalls.ContainsKey(player_id))
                        {
                            _mapPlayerShotBalls.Add(player_id, new List<GameObject>());
                        }
                        _mapPlayerShotBalls[player_id].Add(ball);
                    }

                    // 볼
                    var ball2 = Instantiate(_lineEndBallPrefab, _rawimage.transform);
                    ball2.transform.SetAsLastSibling();
                    ball2.SetActive(false);
                    ball2.transform.localPosition = line.pos[1];
                    if (!_mapPlayerShotBalls.ContainsKey(player_id))
                    {
                        _mapPlayerShotBalls.Add(player_id, new List<GameObject>());
                    }
                    _mapPlayerShotBalls[player_id].Add(ball2);
                }
            }
        }
    }

    /// <summary>
    /// Ratio 1 resets the wrapper and restores full line widths. Any other ratio scales the
    /// wrapper, shifts it by the world offset between the center marker and the map parent, then
    /// 150 units down. Either way the overlay images are resynced and the completion callback
    /// dropped.
    /// </summary>
    protected void Zoom(Transform center, float ratio)
    {
        if (ratio == 1)
        {
            _view_wrapper.ResetTransform();
            UpdateMarkerScale(1);
        }
        else
        {
            _view_wrapper.localScale = Vector3.one * ratio;
            if (center)
            {
                _view_wrapper.position -= center.position - _map_parent.position;
                _view_wrapper.localPosition += Vector3.down * 150f;
            }
            UpdateMarkerScale(ratio);
        }
        UpdateMarkerPosition();
        _finishPlayingAnimations = null;
    }

    /// <summary>
    /// 이미지 확대에 맞춰서 마커도 이동
    /// </summary>
    private void UpdateMarkerPosition()
    {
        // Overlay images copy the world positions of their markers, which move with every zoom,
        // pinch or drag; both IP images are moved even when hidden.
        _tee_img.position = _tee.position;
        _ball_img.position = _ball.position;
        _hole_img.position = _hole.position;

        _ips_img[0].position = _ips[0].position;
        _ips_img[1].position = _ips[1].position;
    }

    /// <summary>
    /// 이미지를 뷰어 안에 가둬두기
    /// </summary>
    private void CheckImageBoundary()
    {
        // Only rescales line widths and ball sizes from the view wrapper's current x scale.
        UpdateMarkerScale(_view_wrapper.localScale.x);
    }

    /// <summary>
    /// Widths are 5 divided by the zoom, clamped to 1..5, and ball sizes 16 divided by it, clamped
    /// to 4..16: zoom 2 gives 2.5 and 8, zoom 10 gives 1 and 4, zoom 1 gives 5 and 16. Player
    /// shadow, guide and curve lines all get the same width, replacing the 3, 2 and 5 set in
    /// SetShotLines; default lines are not touched.
    /// </summary>
    private void UpdateMarkerScale(float scale_ratio)
    {
        float line_thickness = Mathf.Clamp(5f / scale_ratio, 1, 5);
        float ball_size = Mathf.Clamp(16f / scale_ratio, 4, 16);

        foreach (var item in _mapPlayerDirectLines)
        {
            foreach (var line in item.Value)
            {
                var lineRender = line.GetComponent<UILineRenderer>();
                lineRender.LineThickness = line_thickness;
            }
        }
        foreach (var item in _mapPlayerShadowLines)
        {
            foreach (var line in item.Value)
            {
                var lineRender = line.GetComponent<UILineRenderer>();
                lineRender.LineThickness = line_thickness;
            }
        }
        foreach (var item in _mapPlayerShotCurveLines)
        {
            foreach (var line in item.Value)
            {
                var lineRender = line.GetComponent<UILineRenderer>();
                lineRender.LineThickness = line_thickness;
            }
        }
        foreach (var item in _mapPlayerShotBalls)
        {
            foreach (var ball in item.Value)
            {
                ball.GetComponent<RectTransform>().sizeDelta = new Vector2(ball_size, ball_size);
            }
        }
    }

    #region ==== [[ UI 컨트롤 ]] ====
    /// <summary>
    /// Undoes any zoom while is_zoomed keeps its value, so a toggle pressed afterwards may call
    /// Zoom with ratio 1 first.
    /// </summary>
    public void OnClick_ResetZoom()
    {
        _view_wrapper.ResetTransform();
        UpdateMarkerPosition();
        UpdateMarkerScale(1);
    }

    /// <summary>
    /// Zooms on the pin at GlobalSettings.ZoomRatio, or back to 1 if any toggle left the view
    /// zoomed.
    /// </summary>
    public void OnToggle_FlagZoomInOut()
    {
        if (!is_zoomed)
        {
            Zoom(_hole, GlobalSettings.ZoomRatio);
        }
        else
        {
            Zoom(_hole, 1);
        }
        is_zoomed = !is_zoomed;
    }

    /// <summary>
    /// Same toggle with the tee as the zoom center.
    /// </summary>
    public void OnToggle_TeeZoomInOut()
    {
        if (!is_zoomed)
        {
            Zoom(_tee, GlobalSettings.ZoomRatio);
        }
        else
        {
            Zoom(_tee, 1);
        }
        is_zoomed = !is_zoomed;
    }

    /// <summary>
    /// Same toggle with the first IP as the zoom center.
    /// </summary>
    public void OnToggle_IP1ZoomInOut()
    {
        if (!is_zoomed)
        {
            Zoom(_ips[0], GlobalSettings.ZoomRatio);
        }
        else
        {
            Zoom(_ips[0], 1);
        }
        is_zoomed = !is_zoomed;
    }

    /// <summary>
    /// Same toggle with the second IP as the zoom center.
    /// </summary>
    public void OnToggle_IP2ZoomInOut()
    {
        if (!is_zoomed)
        {
            Zoom(_ips[1], GlobalSettings.ZoomRatio);
        }
        else
        {
            Zoom(_ips[1], 1);
        }
        is_zoomed = !is_zoomed;
    }

    #endregion
    /// <summary>
    /// Builds the title from the round number, the hole number and each player name found for the
    /// selected channel's three ids; names after the first found slot are preceded by " / ", and
    /// nothing is written without intent data.
    /// </summary>
    private void UpdateTitle()
    {
        if (GlobalData.Instance._intent_data == null)
            return;

        StringBuilder title_builder = new StringBuilder();
        title_builder.Append(GlobalData.Instance._current_round_no);
        title_builder.Append(" R / ");
        title_builder.Append(GlobalData.Instance._current_hole_no);
        title_builder.Append(" 홀 - ");
        var player1 = GlobalData.Instance.GetCNPSPlayerData(GlobalData.Instance._cnps_selected_channel.player_id1);
        if(player1 != null)
        {
            title_builder.Append(player1.player_name);
        }
        var player2 = GlobalData.Instance.GetCNPSPlayerData(GlobalData.Instance._cnps_selected_channel.player_id2);
        if(player2 != null)
        {
            title_builder.Append(" / ");
            title_builder.Append(player2.player_name);
        }
        var player3 = GlobalData.Instance.GetCNPSPlayerData(GlobalData.Instance._cnps_selected_channel.player_id3);
        if(player3 != null)
        {
            title_builder.Append(" / ");
            title_builder.Append(player3.player_name);
        }

        _text_title.text = title_builder.ToString();
    }

    /// <summary>
    /// 코스 선택 버튼 색상 설정
    /// </summary>
    protected void UpdateButtonImageColor()
    {
        // reset
        _btn_channel_1.transform.parent.gameObject.SetActive(false);
        // Resets and recolours the navigation: channel and change-jo buttons, the player-name
        // text, player, shot, hole and round buttons, then forces layout rebuilds. Every channel
        // button starts hidden here and is reshown below only for listed channel codes.
        _btn_channel_2.transform.parent.gameObject.SetActive(false);
        _btn_channel_3.transform.parent.gameObject.SetActive(false);
        _btn_change_jo_1.SetActive(false);
        _btn_change_jo_2.SetActive(false);
        _btn_change_jo_3.SetActive(false);

        // 조코드에 따른 채널 변경 가능 여부
        var ch_codes = GlobalData.Instance.GetChannelCodes();
        // Each of the three known codes shows its channel button; the change-jo button also needs
        // more than one jo in that channel and a non-realtime intent.
        foreach (var code in ch_codes)
        {
            if (code == "051")
            {
                _btn_channel_1.transform.parent.gameObject.SetActive(true);
                var jo = GlobalData.Instance.GetJo_InChannel("051");
                if (jo.Length > 1 && !GlobalData.Instance._intent_data.IsRealtime())
                {
                    _btn_change_jo_1.SetActive(true);
                }
            }
            if (code == "052")
            {
                _btn_channel_2.transform.parent.gameObject.SetActive(true);
                var jo = GlobalData.Instance.GetJo_InChannel("052");
                if (jo.Length > 1 && !GlobalData.Instance._intent_data.IsRealtime())
                {
                    _btn_change_jo_2.SetActive(true);
                }
            }
            if (code == "053")
            {
                _btn_channel_3.transform.parent.gameObject.SetActive(true);
                var jo = GlobalData.Instance.GetJo_InChannel("053");
                if (jo.Length > 1 && !GlobalData.Instance._intent_data.IsRealtime())
                {
                    _btn_change_jo_3.SetActive(true);
                }
            }
        }

        // The selected channel's text and change-jo image get the selected colour, the other two
        // the normal colour.
        if (GlobalData.Instance._cnps_selected_channel.ch_code == "051")
        {
            _btn_channel_1.GetComponentInChildren<Text>().color = GlobalColors.TEXT_SELECTED;
            _btn_change_jo_1.GetComponent<Image>().color = GlobalColors.TEXT_SELECTED;
        }
        else
        {
            _btn_channel_1.GetComponentInChildren<Text>().color = GlobalColors.TEXT_NORMAL;
            _btn_change_jo_1.GetComponent<Image>().color = GlobalColors.TEXT_NORMAL;
        }
        if (GlobalData.Instance._cnps_selected_channel.ch_code == "052")
        {
            _btn_channel_2.GetComponentInChildren<Text>().color = GlobalColors.TEXT_SELECTED;
            _btn_change_jo_2.GetComponent<Image>().color = GlobalColors.TEXT_SELECTED;
        }
        else
        {
            _btn_channel_2.GetComponentInChildren<Text>().color = GlobalColors.TEXT_NORMAL;
            _btn_change_jo_2.GetComponent<Image>().color = GlobalColors.TEXT_NORMAL;
        }
        if (GlobalData.Instance._cnps_selected_channel.ch_code == "053")
        {
            _btn_channel_3.GetComponentInChildren<Text>().color = GlobalColors.TEXT_SELECTED;
            _btn_change_jo_3.GetComponent<Image>().color = GlobalColors.TEXT_SELECTED;
        }
        else
        {
            _btn_channel_3.GetComponentInChildren<Text>().color = GlobalColors.TEXT_NORMAL;
            _btn_change_jo_3.GetComponent<Image>().color = GlobalColors.TEXT_NORMAL;
        }

        // Names are joined by line breaks, starting from player 1's name.
        var p1 = GlobalData.Instance.GetCNPSPlayerData(GlobalData.Instance._cnps_selected_channel.player_id1);
        var p2 = GlobalData.Instance.GetCNPSPlayerData(GlobalData.Instance._cnps_selected_channel.player_id2);
        var p3 = GlobalData.Instance.GetCNPSPlayerData(GlobalData.Instance._cnps_selected_channel.player_id3);
        if (p1 != null)
        {
            _text_player_names.text = p1.player_name;
        }
        if (p2 != null)
        {
            _text_player_names.text += "\n" + p2.player_name;
        }
        if (p3 != null)
        {
            _text_player_names.text += "\n" + p3.player_name;
        }

        // 선수 버튼
        if (GlobalData.Instance._intent_data != null && GlobalData.Instance._cnps_selected_channel != null)
        {
            foreach (var item in _objPlayers)
            {
                item.GetComponent<Image>().color = GlobalColors.BTN_NORMAL;
            }
            // A negative current player number leaves all player buttons in the normal colour.
            if (GlobalData.Instance.GetCurrentPlayerNo() >= 0)
            {
                _objPlayers[GlobalData.Instance.GetCurrentPlayerNo()].GetComponent<Image>().color = GlobalColors.BTN_SELECTED;
            }

            UpdatePlayerShotButtons();
        }

        // 홀 버튼
        if (GlobalData.Instance._intent_data != null && GlobalData.Instance._cnps_selected_channel != null)
        {
            foreach (var item in _objHoleNo) // 기본값
            {
                item.GetComponentInChildren<Image>().color = GlobalColors.BTN_HOLE;
                item.transform.GetChild(1).GetComponent<Text>().color = GlobalColors.BTN_HOLE_TEXT_INVALID;
            }
            // Hole numbers are 1-based, so hole 5 highlights button index 4.
            _objHoleNo[GlobalData.Instance._current_hole_no - 1].GetComponent<Image>().color = GlobalColors.BTN_SELECTED;

            // 홀에서 비활성화 버튼 체크
            foreach (var item in _objHoleNo) // 기본값
            {
                item.GetComponent<Button>().interactable = false;
            }

            if (GlobalData.Instance._intent_data.IsReplay()) // 리플레이, 특정 선수 샷 보기는 모든 홀 접근 가능.
            {
                foreach (var item in _objHoleNo)
                {
                    item.GetComponent<Button>().interactable = true;
                    item.transform.GetChild(0).GetComponent<Image>().color = GlobalColors.BTN_VALID_HOLE;
                    item.transform.GetChild(1).GetComponent<Text>().color = GlobalColors.BTN_HOLE_TEXT;
                }
            }
            else
            {
                var ids = GlobalData.Instance.GetCurrentPlayerIDs();
                var shots = new List<DBCNPSShot>();
                foreach (var id in ids)
                {
                    shots.AddRange(GlobalData.Instance.GetPlayerAllShots(id));
                }
                // With no shots yet no hole is enabled. Negative hole numbers count as hole 1.
                if (shots.Count > 0)
                {
                    // Holes from the lowest to the highest hole_cur are enabled. When the lowest
                    // is above the highest the range wraps past 18: min 15 and max 3 enable holes
                    // 15 to 18 and 1 to 3.
                    int min = shots.Min(x => x.hole_cur);
                    int max = shots.Max(x => x.hole_cur);

                    if (min < 0)
                        min = 1;
                    if (max < 0)
                        max = 1;

                    if (min <= max)
                    {
                        for (int ii = min; ii <= max; ii++)
                        {
                            _objHoleNo[ii - 1].GetComponent<Button>().interactable = true;
                            _objHoleNo[ii - 1].transform.GetChild(0).GetComponent<Image>().color = GlobalColors.BTN_VALID_HOLE;
                            _objHoleNo[ii - 1].transform.GetChild(1).GetComponent<Text>().color = GlobalColors.BTN_HOLE_TEXT;
                        }
                    }
                    else
                    {
                        for (int ii = min; ii <= 18; ii++)
                        {
                            _objHoleNo[ii - 1].GetComponent<Button>().interactable = true;
                            _objHoleNo[ii - 1].transform.GetChild(0).GetComponent<Image>().color = GlobalColors.BTN_VALID_HOLE;
                            _objHoleNo[ii - 1].transform.GetChild(1).GetComponent<Text>().color = GlobalColors.BTN_HOLE_TEXT;
                        }
                        for (int ii = 1; ii <= max; ii++)
                        {
                            _objHoleNo[ii - 1].GetComponent<Button>().interactable = true;
                            _objHoleNo[ii - 1].transform.GetChild(0).GetComponent<Image>().color = GlobalColors.BTN_VALID_HOLE;
                            _objHoleNo[ii - 1].transform.GetChild(1).GetComponent<Text>().color = GlobalColors.BTN_HOLE_TEXT;
                        }
                    }
                }
            }
        }

        // 라운드 버튼
        if (GlobalData.Instance._intent_data != null && GlobalData.Instance._cnps_selected_channel != null)
        {
            foreach (var item in _objRound)
            {
                item.GetComponentInChildren<Image>().color = GlobalColors.BTN_ROUND;
                item.SetActive(false);
            }

            // Only the first intent_data.round buttons are shown; if round is larger than the
            // array, the empty catch ends the loop with the earlier buttons left visible.
            _objRound[GlobalData.Instance._current_round_no - 1].GetComponent<Image>().color = GlobalColors.BTN_SELECTED;
            try
            {
                for (int ri = 0; ri < GlobalData.Instance._intent_data.round; ri++)
                {
                    _objRound[ri].SetActive(true);
                }
            }
            catch
            {
            }
        }

        ///// UI Update 
        //// 드래그로 2D 뷰가 틀어지는데, 버튼을 눌러도 버튼의 뷰가 갱신되지 않는 부분
        // 우측 상단 버튼을 누르면, 뷰가 갱신되는데
        // 우측 상단 버튼을 누르지 않았을 때에도 갱신되게 처리.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_shot_wrapper.transform.RectTransform());
        LayoutRebuilder.ForceRebuildLayoutImmediate(_shot_wrapper.transform.parent.RectTransform());

        // Besides the immediate rebuild, eight DOTween delayed calls, at 0, 0.25 ... 1.75 seconds,
        // mark both layouts for rebuild again.
        for (float ft = 0; ft < 2f; ft += .25f) // 딜레이 많이 할수록 자연스러운 UI를 표시.
        {
            DOVirtual.DelayedCall(ft, () => {
                LayoutRebuilder.MarkLayoutForRebuild(_shot_wrapper.transform.RectTransform());
                LayoutRebuilder.MarkLayoutForRebuild(_shot_wrapper.transform.parent.RectTransform());
            });
        }
    }

    /// <summary>
    /// Needs a current player with shots: the wrapper is shown and, for a player number of 0 or
    /// more, moved to sibling index number + 1, otherwise hidden. Children below shot count minus
    /// one are shown, one per segment, so 5 shots show 4 buttons; the batch button is shown as
    /// well.
    /// </summary>
    protected void UpdatePlayerShotButtons()
    {
        if (!string.IsNullOrEmpty(GlobalData.Instance._current_player_id))
        {
            var shots = GlobalData.Instance.GetCurrentShots();
            if (shots != null)
            {
                int len = shots.Length;

                _shot_wrapper.SetActive(true);
                if (GlobalData.Instance.GetCurrentPlayerNo() >= 0)
                {
                    _shot_wrapper.transform.SetSiblingIndex(GlobalData.Instance.GetCurrentPlayerNo() + 1);
                }
                else
                {
                    _shot_wrapper.SetActive(false);
                }

                for (int si = 0; si < _shot_wrapper.transform.childCount; si++)
                {
                    var item = _shot_wrapper.transform.GetChild(si);
                    if (si < len - 1)
                    {
                        item.gameObject.SetActive(true);
                    }
                    else
                    {
                        item.gameObject.SetActive(false);
                    }
                }

                _btn_batchshot.SetActive(true);
            }
        }
        else
        {
            _shot_wrapper.SetActive(false);
        }
    }

    /// <summary>
    /// Ignores a click on the current hole; otherwise stores the hole, resets the shot number to 0,
    /// refreshes the buttons and broadcasts the intent data with the 2D course view state.
    /// </summary>
    private void OnClick_Hole(int v)
    {
        if (GlobalData.Instance._current_hole_no == v)
            return;

        CustomLog.CustomLog_2D_5();

        GlobalData.Instance._current_hole_no = v;
        GlobalData.Instance._current_shot_no = 0; // 초기 화면

        UpdateButtonImageColor();

        ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnReceivedIntentData(GlobalData.Instance._intent_data, SceneState._2D_CourseView));
    }
    /// <summary>
    /// Same flow for rounds, except that the intent also takes the selected channel code and the
    /// round as custom_round before the broadcast.
    /// </summary>
    private void OnClick_Round(int v)
    {
        if (GlobalData.Instance._current_round_no == v)
            return;

        CustomLog.CustomLog_2D_4();

        GlobalData.Instance._intent_data.ch_code = GlobalData.Instance._cnps_selected_channel.ch_code;
        GlobalData.Instance._intent_data.custom_round = v;
        GlobalData.Instance._current_round_no = v;
        GlobalData.Instance._current_shot_no = 0; // 초기 화면

        UpdateButtonImageColor();

        ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnReceivedIntentData(GlobalData.Instance._intent_data, SceneState._2D_CourseView));
    }

    /// <summary>
    /// v is the 1-based shot button index; it becomes the current shot only when the current player
    /// has an entry in _cnps_shots.
    /// </summary>
    void OnClick_Shot(int v)
    {
        if (!string.IsNullOrEmpty(GlobalData.Instance._current_player_id))
        {
            var shots = GlobalData.Instance._cnps_shots;
            if (shots.ContainsKey(GlobalData.Instance._current_player_id))
            {
                GlobalData.Instance._current_shot_no = v;
                SingleShot();
            }
        }
    }

    /// <summary>
    /// Plays one segment of the current player: all lines hidden, the playback step shown, and a
    /// callback set that stops coroutines and returns to the idle step. The counter then moves on,
    /// wrapping past the last: with 4 segments, shot 4 becomes 5, which exceeds 4, so it wraps to
    /// Mathf.Min(1, 4) = 1; with no segments it stays 0.
    /// </summary>
    public void SingleShot()
    {
        UpdateButtonImageColor();


        SetActivePlayerShotLine(false);
        _step1_wrapper.SetActive(true);
        _step2_wrapper.SetActive(false);

        _finishPlayingAnimations = () => {
            StopAllCoroutines();
            _step1_wrapper.SetActive(false);
            _step2_wrapper.SetActive(true);
        };

        PlayAnimaiton_CurrentPlayerShotLines(GlobalData.Instance._current_shot_no);

        int max = GetShotMax(GlobalData.Instance._current_player_id);
        GlobalData.Instance._current_shot_no++;
        if (GlobalData.Instance._current_shot_no > max)
        {
            GlobalData.Instance._current_shot_no = Mathf.Min(1, max);
        }
        SetShotNumbers(GlobalData.Instance._current_shot_no, max);
    }

    #region == [[ Buttons ]] ==
    /// <summary>
    /// Broadcasts the "3D_CourseView" command; OnEvent here acts only on "update_buttons", so this
    /// panel does nothing with it.
    /// </summary>
    public void OnClick_View3D_1()
    {
        CustomLog.CustomLog_2D_7();

        ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("3D_CourseView"));
    }

    /// <summary>
    /// 한조 또는 네 선수 플레이어 버튼 설정
    /// </summary>
    private void SetPlayers()
    {
        // Fills the three player buttons from the selected channel's ids; a slot is shown only
        // with a non-null id and found player data. A player photo is fitted to height 64,
        // otherwise the Person texture from Resources is used at native size; slot 1 also fits
        // that fallback to height 64 afterwards.
        var p1 = GlobalData.Instance.GetCNPSPlayerData(GlobalData.Instance._cnps_selected_channel.player_id1);
        if (p1 != null && GlobalData.Instance._cnps_selected_channel.player_id1 != null)
        {
            _objPlayers[0].GetComponentInChildren<Text>().text = p1.player_name;
            if (p1.texture != null)
            {
                _objPlayers[0].GetComponentInChildren<RawImage>().texture = p1.texture;
                _objPlayers[0].GetComponentInChildren<RawImage>().FitHeight(64);
            }
            else
            {
                _objPlayers[0].GetComponentInChildren<RawImage>().texture = Resources.Load("Texture/Person") as Texture;
                _objPlayers[0].GetComponentInChildren<RawImage>().SetNativeSize();
            }
            _objPlayers[0].GetComponentInChildren<RawImage>().FitHeight(64);
            _objPlayers[0].SetActive(true);
        }
        else
        {
            _objPlayers[0].SetActive(false);
        }
        var p2 = GlobalData.Instance.GetCNPSPlayerData(GlobalData.Instance._cnps_selected_channel.player_id2);
        if (p2 != null && GlobalData.Instance._cnps_selected_channel.player_id2 != null)
        {
            _objPlayers[1].GetComponentInChildren<Text>().text = p2.player_name;
            if (p2.texture != null)
            {
                _objPlayers[1].GetComponentInChildren<RawImage>().texture = p2.texture;
                _objPlayers[1].GetComponentInChildren<RawImage>().FitHeight(64);
            }
            else
            {
                _objPlayers[1].GetComponentInChildren<RawImage>().texture = Resources.Load("Texture/Person") as Texture;
                _objPlayers[1].GetComponentInChildren<RawImage>().SetNativeSize();
            }
            _objPlayers[1].SetActive(true);
        }
        else
        {
            _objPlayers[1].SetActive(false);
        }
        var p3 = GlobalData.Instance.GetCNPSPlayerData(GlobalData.Instance._cnps_selected_channel.player_id3);
        if (p3 != null && GlobalData.Instance._cnps_selected_channel.player_id3 != null)
        {
            _objPlayers[2].GetComponentInChildren<Text>().text = p3.player_name;
            if (p3.texture != null)
            {
                _objPlayers[2].GetComponentInChildren<RawImage>().texture = p3.texture;
                _objPlayers[2].GetComponentInChildren<RawImage>().FitHeight(64);
            }
            else
            {
                _objPlayers[2].GetComponentInChildren<RawImage>().texture = Resources.Load("Texture/Person") as Texture;
                _objPlayers[2].GetComponentInChildren<RawImage>().SetNativeSize();
            }
            _objPlayers[2].SetActive(true);
        }
        else
        {
            _objPlayers[2].SetActive(false);
        }
    }

    /// <summary>
    /// Segment count of a player, read as the number of curve objects SetShotLines makes, one per
    /// segment; 0 for an unknown id.
    /// </summary>
    protected int GetShotMax(string player_id)
    {
        if (_mapPlayerShotCurveLines.ContainsKey(player_id))
        {
            var lines = _mapPlayerShotCurveLines[player_id];
            if (lines != null)
            {
                return lines.Count;
            }
        }
        return 0;
    }

    /// <summary>
    /// Clears the callback first, since Init and OnClick_BatchShot also install this method as the
    /// callback, then refreshes buttons, stops coroutines and returns to the idle step.
    /// </summary>
    public void OnClick_StopPlaying()
    {
        _finishPlayingAnimations = null;

        UpdateButtonImageColor();
        StopAllCoroutines();
        _step1_wrapper.SetActive(false);
        _step2_wrapper.SetActive(true);
    }

    /// <summary>
    /// Selects player 1, 2 or 3 of the selected channel and sets the shot number to 1 if that
    /// player has more than one shot point, else 0; any other v keeps the current player. All lines
    /// are then hidden and the chosen player's full lines shown.
    /// </summary>
    protected void OnClick_Player(int v)
    {
        CustomLog.CustomLog_2D_6();

        if (v == 1)
        {
            GlobalData.Instance._current_player_id = GlobalData.Instance._cnps_selected_channel.player_id1;
            GlobalData.Instance._current_shot_no = GlobalData.Instance.GetCurrentShots().Length > 1 ? 1 : 0;
        }
        else if (v == 2)
        {
            GlobalData.Instance._current_player_id = GlobalData.Instance._cnps_selected_channel.player_id2;
            GlobalData.Instance._current_shot_no = GlobalData.Instance.GetCurrentShots().Length > 1 ? 1 : 0;
        }
        else if (v == 3)
        {
            GlobalData.Instance._current_player_id = GlobalData.Instance._cnps_selected_channel.player_id3;
            GlobalData.Instance._current_shot_no = GlobalData.Instance.GetCurrentShots().Length > 1 ? 1 : 0;
        }

        UpdateButtonImageColor();

        SetActivePlayerShotLine(false);
        ShowCurrentPlayerShotLine();

        _distance_wrapper.SetActive(false);
    }

    /// <summary>
    /// Needs a selected player, else a popup asks for one; with fewer than two shot points there is
    /// no segment and nothing happens.
    /// </summary>
    public void OnClick_SingleShot()
    {
        if (GlobalData.Instance._current_player_id == null)
        {
            Singleton<UIManager>.Instance.PopupMessage("먼저 좌측 아래의 선수를 선택해주세요.");
            return;
        }
        if (GlobalData.Instance.GetCurrentShots().Length <= 1)
            return;

        CustomLog.CustomLog_2D_1();

        SingleShot();
    }
    /// <summary>
    /// Same guards as a single shot; then every segment of the current player plays in order with
    /// name labels hidden, and OnClick_StopPlaying returns to the idle step when drawing ends.
    /// </summary>
    public void OnClick_BatchShot()
    {
        if (GlobalData.Instance._current_player_id == null)
        {
            Singleton<UIManager>.Instance.PopupMessage("먼저 좌측 아래의 선수를 선택해주세요.");
            return;
        }
        if (GlobalData.Instance.GetCurrentShots().Length <= 1)
            return;

        CustomLog.CustomLog_2D_2();

        UpdateButtonImageColor();

        SetActivePlayerShotLine(false);
        foreach (var item in _ui_players_name)
        {
            item.SetActive(false);
        }
        _step1_wrapper.SetActive(true);
        _step2_wrapper.SetActive(false);
        PlayAnimaiton_CurrentPlayerShotLines();
        _finishPlayingAnimations = OnClick_StopPlaying;
    }
    public void OnClick_Title() // 타이틀 텍스트 클릭 => 앱 종료
    {
        AppManager.Instance.AppClose(ErrorCode.UserExit);
    }

    /// <summary>
    /// Switching to another channel picks the last jo in that channel's list; pressing the current
    /// channel in a non-realtime intent moves to GlobalData.GetNextJo. Either way a "ChangeChannel"
    /// command is broadcast; the current channel in realtime does nothing beyond the log call.
    /// </summary>
    public void OnClick_ChangeChannel_1()
    {
        CustomLog.CustomLog_2D_3();

        if (GlobalData.Instance._intent_data.ch_code != "051")
        {
            GlobalData.Instance._intent_data.ch_code = "051";
            var list = GlobalData.Instance.GetJo_InChannel(GlobalData.Instance._intent_data.ch_code);
            GlobalData.Instance._intent_data.custom_jo = list.Last();

            ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("ChangeChannel"));
        }
        else if (!GlobalData.Instance._intent_data.IsRealtime())
        {
            GlobalData.Instance._intent_data.ch_code = "051";
            GlobalData.Instance._intent_data.custom_jo = GlobalData.Instance.GetNextJo();

            ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("ChangeChannel"));
        }
    }

    /// <summary>
    /// Same rules as channel 1, for code "052".
    /// </summary>
    public void OnClick_ChangeChannel_2()
    {
        CustomLog.CustomLog_2D_3();

        if (GlobalData.Instance._intent_data.ch_code != "052")
        {
            GlobalData.Instance._intent_data.ch_code = "052";
            var list = GlobalData.Instance.GetJo_InChannel(GlobalData.Instance._intent_data.ch_code);
            GlobalData.Instance._intent_data.custom_jo = list.Last();

            ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("ChangeChannel"));
        }
        else if (!GlobalData.Instance._intent_data.IsRealtime())
        {
            GlobalData.Instance._intent_data.ch_code = "052";
            GlobalData.Instance._intent_data.custom_jo = GlobalData.Instance.GetNextJo();

            ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("ChangeChannel"));
        }
    }

    /// <summary>
    /// Same rules as channel 1, for code "053".
    /// </summary>
    public void OnClick_ChangeChannel_3()
    {
        CustomLog.CustomLog_2D_3();

        if (GlobalData.Instance._intent_data.ch_code != "053")
        {
            GlobalData.Instance._intent_data.ch_code = "053";
            var list = GlobalData.Instance.GetJo_InChannel(GlobalData.Instance._intent_data.ch_code);
            GlobalData.Instance._intent_data.custom_jo = list.Last();

            ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("ChangeChannel"));
        }
        else if (!GlobalData.Instance._intent_data.IsRealtime())
        {
            GlobalData.Instance._intent_data.ch_code = "053";
            GlobalData.Instance._intent_data.custom_jo = GlobalData.Instance.GetNextJo();

            ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnCommandMessage("ChangeChannel"));
        }
    }

    /// <summary>
    /// Change-jo buttons reuse the channel handlers, whose same-channel branch steps to the next
    /// jo.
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
    

    #endregion


    /// <summary>
    /// Only the "update_buttons" command is handled; every other command passes through.
    /// </summary>
    public void OnEvent(ObserverSystem.Msg.Base msg)
    {
        if (msg._type == ObserverSystem.EType.OnCommandMessage)
        {
            var msgData = msg as ObserverSystem.Msg.OnCommandMessage;
            // This rebuild skips Clear. It removes the players' old line and ball objects itself,
            // keeps the hole's default lines and shows the current player's new lines.
            if (msgData._command == "update_buttons")
            {
                // Each destroyed object is also removed from _dicPoints so the cache keeps no
                // destroyed keys; the keys of these four maps stay, and SetShotLines replaces the
                // ShotLines2 lists.
                foreach (var map in new[] { _mapPlayerShadowLines, _mapPlayerDirectLines, _mapPlayerShotCurveLines, _mapPlayerShotBalls })
                {
                    foreach (var player_lines in map)
                    {
                        foreach (var line in player_lines.Value)
                        {
                            Destroy(line);
                            _dicPoints.Remove(line);
                        }
                        player_lines.Value.Clear();
                    }
                }

                // 코스 선명
                DBPalmGolfCourseData curr_palm_course = GlobalData.Instance.GetCurrentPalmCourseData();

                // 코스 마커 설정
                _rawimage.gameObject.SetActive(true);
                _rawimage.transform.ResetTransform();
                _rawimage.texture = GlobalData.Instance.GetCurrent2DMapTexture();

                // 마커
                SetMarkers();
                // The view wrapper is not reset here, so the zoom survives the rebuild, and the
                // new lines keep SetShotLines' widths until the next gesture or zoom rescales
                // them.
                SetShotLines();
                UpdateTitle();
                SetPlayers();
                UpdateButtonImageColor();
                ShowCurrentPlayerShotLine();
            }
        }
    }
}
