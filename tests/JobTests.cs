/*
 * Drives the app end to end as xUnit tests, one per job. Each test starts a fresh scene through
 * Game.Start with intent extras and changes the data of the loopback TournamentServer where it
 * needs to. It then steps virtual time with Game.Run or Game.Until and checks the screen by scene
 * path, label text, PlayerPrefs and GlobalData. Launch and View fix the order the tests rely on:
 * start, then edit the server data, then store the download consent, then wait for the view. The
 * server, Phone, PlayerPrefs and GlobalSettings are static and shared by all tests, and the
 * assembly disables parallel runs, so each test rebuilds the state it checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job, each played through the scene as its user plays it.</summary>
public class JobTests
{
    /// <summary>
    /// Box ends with a slash so that a child name can be appended directly, as in Box +
    /// "Button_OK".
    /// </summary>
    const string V2 = "Panel_CourseView2D_1", V3 = "Panel_CourseView3D_2", Box = "Panel_MessageBox/Wrapper/";

    /// <summary>
    /// Each entry is KEY=VALUE, which Game.Start splits at the first '=' into Phone.Extras. The
    /// defaults give game 2018040005 on channel 051, round 1, replay mode and GRAPHIC_TYPE 1, which
    /// View waits on as the 2D panel; graphic "0" means the 3D panel.
    /// </summary>
    static string[] Intent(string replay = "1", string graphic = "1", string round = "1") =>
        new[] { "GAME_ID=2018040005", "ROUND=" + round, "REPLAY_TYPE=" + replay, "GRAPHIC_TYPE=" + graphic, "CH_CODE=051", "KEY_PACKAGENAME=parent" };

    // Starts the app with the intent; `server` changes the stand-in server's data after Game.Start reloaded it.
    static void Launch(Action server = null, string graphic = "1", string replay = "1", string round = "1", bool consent = true)
    {
        Game.Start(Intent(replay, graphic, round));
        // This must run after Game.Start, because Start calls TournamentServer.Reload, which
        // rebuilds the tables from the data files and clears the overrides, so any earlier change
        // would be lost.
        server?.Invoke();
        // Game.Start(Intent(...)) goes through the params overload, which passes freshPrefs true,
        // so every Launch begins with an empty prefs file. With consent false, the app therefore
        // asks before downloading.
        if (consent)
        {
            PlayerPrefs.SetInt("DOWNLOAD_2D", 1);
            PlayerPrefs.SetInt("DOWNLOAD_3D", 1);
        }
    }

    // The debug game's 2D or 3D view, with its buttons' listeners wired (their Start has run).
    static void View(Action server = null, string graphic = "1", string replay = "1", string round = "1")
    {
        Launch(server, graphic, replay, round);
        Assert.True(Game.Until(() => Game.Active(graphic == "0" ? V3 : V2), 30), Phone.Screen());
        // A further 0.1 s of frames passes before the caller taps, so that components activated
        // with the panel have run their first frame.
        Game.Run(0.1f);
    }

    /// <summary>
    /// The condition passes once the panel is active and its Top/Text_Title begins with title. With
    /// the default title, any title passes. The wait is 30 virtual seconds unless seconds is given.
    /// </summary>
    static bool Reached(string panel, string title = "", float seconds = 30f) =>
        Game.Until(() => Game.Active(panel) && Game.Text(panel + "/Top/Text_Title").StartsWith(title), seconds);

    /// <summary>
    /// This appends a group 1, round 1 shot of game 2018040005 to the shots table, which the shots
    /// query filters by game_id, player_id, round and hole_cur. Doubled braces are literal braces
    /// in string.Format. The invariant culture prints the coordinates with a dot, as in 37.4951,
    /// whatever the machine's locale.
    /// </summary>
    static void AddShot(string player, int hole, int shot_no, double lat, double lng) => TournamentServer.AddRecord("shots", string.Format(CultureInfo.InvariantCulture,
        "{{\"game_id\":\"2018040005\",\"player_id\":\"{0}\",\"round\":1,\"hole_cur\":{1},\"shot_no\":{2},\"jo\":\"1\",\"shot_lat_end\":{3},\"shot_lan_end\":{4},\"shot_con_end\":3}}", player, hole, shot_no, lat, lng));

    static T Get<T>(string path) where T : Component => Phone.Find(path).GetComponent<T>();
    /// <summary>
    /// This reads a label such as "212.5m" as 212.5 by trimming trailing m characters and parsing
    /// with the invariant culture.
    /// </summary>
    static float Metres(string path) => float.Parse(Game.Text(path).TrimEnd('m'), CultureInfo.InvariantCulture);
    /// <summary>
    /// GetComponentsInChildren includes the object's own Text and, by default, skips inactive ones;
    /// the texts come in hierarchy order.
    /// </summary>
    static string[] Texts(string path) => Phone.Find(path).GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
    /// <summary>
    /// This counts only direct children that are active themselves and whose names start with name;
    /// J12 compares it with a count of all children to catch inactive copies.
    /// </summary>
    static int ActiveChildren(string path, string name) =>
        Phone.Find(path).transform.Cast<Transform>().Count(t => t.gameObject.activeSelf && t.name.StartsWith(name));

    /// <summary>
    /// A valid intent must reach the loading panel within one virtual second without finishing. A
    /// GRAPHIC_TYPE of 7, set before a pause and resume, finishes with 10003 back to the package in
    /// KEY_PACKAGENAME. An intent holding only CH_CODE finishes with 10000.
    /// </summary>
    [Fact]
    public void J01_IntentStartsLoadingOrClosesWithItsCode()
    {
        Game.Start(Intent());
        Assert.True(Game.Until(() => Game.Active("Panel_Loading"), 1));
        Assert.Null(Phone.FinishCode);
        Phone.Extras["GRAPHIC_TYPE"] = "7";
        Phone.Pause();
        Phone.Resume();
        Assert.Equal(10003, Phone.FinishCode);
        Assert.Equal("parent", Phone.FinishPackage);
        Game.Start("CH_CODE=051");
        Assert.True(Game.Until(() => Phone.FinishCode != null, 1));
        Assert.Equal(10000, Phone.FinishCode);
    }

    [Fact]
    public void J02_LoadingPicksChannelPlayerHoleAndShotOrClosesWithItsCode()
    {
        // Live mode (replay 0). The two shots added for player 1003 on hole 5 are in the table
        // that the shots query reads, so the first load already sees them.
        View(() => { AddShot("1003", 5, 2, 37.4951, 126.9905); AddShot("1003", 5, 3, 37.4946, 126.9907); }, replay: "0");
        Assert.Equal("1 R / 5 홀 - 김민수 / 이준호 / 박성현", Game.Text(V2 + "/Top/Text_Title")); // the channel's hole
        Assert.Equal("1003", Game.Data._current_player_id); // who played the furthest shot
        // The match compares each field's text as Str gives it: a number's raw text, or a string's
        // value. So {"round":1} matches records whose round is 1 or "1". Here, group 1's hole is
        // set to 0 and every round 1 shot is removed.
        View(() => { TournamentServer.Update("channels", "{\"jo\":\"1\",\"round\":1}", "{\"hole\":0}"); TournamentServer.Remove("shots", "{\"round\":1}"); }, replay: "0");
        Assert.True(Game.Active("Bottom/Controls") && Game.Active("Rounds/Button_Round1"), Phone.Screen()); // nobody has shot yet
        // Only group 2's regdate changes, yet the title then names a different trio. So the group
        // that channel 051 opens with depends on the records' regdate.
        View(() => TournamentServer.Update("channels", "{\"jo\":\"2\",\"round\":1}", "{\"regdate\":\"Apr 12 2018 02:00:00:000PM\"}"));
        Assert.Equal("1 R / 1 홀 - 최지훈 / 정우진 / 강태영", Game.Text(V2 + "/Top/Text_Title"));
        // The override answers the channel query with 200 and a body that is not JSON, which gives
        // the error box tagged (channel). The override is cleared before OK, so the retry gets the
        // table data.
        Launch(() => TournamentServer.SetOverride("LORVALOR/get_channel_data.php", 200, "not json"));
        Assert.True(Game.Until(() => Game.Active(Box + "Button_OK"), 30));
        Assert.Equal("오류가 발생하였습니다.(channel)", Game.Text(Box + "Text_Message"));
        TournamentServer.ClearOverrides();
        Game.Tap(Box + "Button_OK"); // retries
        Assert.True(Game.Until(() => Game.Active(V2), 30));
        // An empty match object matches every record, so the course query returns [] and the app
        // finishes with 40003. A 500 from the same endpoint finishes with the same code.
        Launch(() => TournamentServer.Remove("courses", "{}"));
        Assert.True(Game.Until(() => Phone.FinishCode != null, 30));
        Assert.Equal(40003, Phone.FinishCode);
        Launch(() => TournamentServer.SetOverride("get_course_data_by_game_id.php", 500)); // the request fails
        Assert.True(Game.Until(() => Phone.FinishCode != null, 30));
        Assert.Equal(40003, Phone.FinishCode);
    }

    [Fact]
    public void J03_ResourcesAskConsentOnceThenShowMapPhotosOrTerrain()
    {
        // With fresh prefs and no consent, the first box asks about the 2D map. OK stores
        // DOWNLOAD_2D=1, and both the map texture and player 1001's picture get loaded.
        Launch(consent: false);
        Assert.True(Game.Until(() => Game.Active(Box + "Button_OK"), 30));
        Assert.Contains("2D맵", Game.Text(Box + "Text_Message"));
        Game.Tap(Box + "Button_OK");
        Assert.True(Game.Until(() => Game.Active(V2), 30));
        Assert.Equal(1, PlayerPrefs.GetInt("DOWNLOAD_2D"));
        Assert.NotNull(Get<RawImage>(V2 + "/View/MapParent/RawImage_Map").texture);
        Assert.NotNull(Game.Data.GetCNPSPlayerData("1001").texture);
        // freshPrefs false keeps the prefs file. DOWNLOAD_2D stays set, while the 3D view still
        // asks for its own consent.
        Game.Start(false, Intent(graphic: "0"));
        Assert.True(Game.Until(() => Game.Active(Box + "Button_OK"), 30));
        Assert.Contains("3D맵", Game.Text(Box + "Text_Message"));
        Game.Tap(Box + "Button_OK");
        Assert.True(Game.Until(() => Game.Active(V3), 30));
        Assert.True(Terrain.activeTerrain != null && Camera.main.GetComponent<Skybox>().material != null);
        // The third start uses the same prefs file with both consents stored, so the 2D view must
        // appear with no box.
        Game.Start(false, Intent());
        Assert.True(Game.Until(() => Game.Active(V2) || Game.Active("Panel_MessageBox"), 30));
        Assert.False(Game.Active("Panel_MessageBox")); // asked once

        // Player 1001's picture is pointed at port 1 on loopback; the view must still come up
        // within 30 s.
        Launch(() => TournamentServer.Update("players", "{\"player_id\":\"1001\"}", "{\"player_pic\":\"http://127.0.0.1:1/1001.png\"}"));
        Assert.True(Game.Until(() => Game.Active(V2), 30)); // a photo that can't be reached is skipped
        Launch(consent: false);
        Assert.True(Game.Until(() => Game.Active(Box + "Button_OK"), 30));
        Phone.Online = false;
        Game.Tap(Box + "Button_OK");
        // One virtual second is stepped frame by frame while Phone.Online is false, so the app
        // handles the tap while offline before the connection returns.
        Game.Run(1f);
        Phone.Online = true;
        Assert.True(Game.Until(() => Game.Active(V2), 30)); // the map asked for offline comes once online
        // Each entry holds a graphic type, a path ending to answer with 404, and the finish code
        // expected. Overrides are checked before FileFor, so course 201's hole 1 map fails with
        // 40001 and club 101's terrain fails with 40004.
        foreach (var (graphic, path, code) in new[] { ("1", "map/201/1.jpg", 40001), ("0", "terrain/Android/101", 40004) })
        {
            Launch(() => TournamentServer.SetOverride(path, 404), graphic);
            Assert.True(Game.Until(() => Phone.FinishCode != null, 30));
            Assert.Equal(code, Phone.FinishCode);
        }
    }

    [Fact]
    public void J04_View2DDrawsTheHoleItsShotsAndButtons()
    {
        View();
        Assert.Equal("1 R / 1 홀 - 김민수 / 이준호 / 박성현", Game.Text(V2 + "/Top/Text_Title"));
        Vector3 tee = Phone.Find("Markers/Marker_Tee").transform.position, pin = Phone.Find("Markers/Marker_Hole").transform.position;
        // The seed hole 1 puts the pin 810 units right of the tee and on the tee's y. Player 1001
        // has four shots, giving four curves, five ball markers, four shot buttons and a counter
        // reading 1 of 4.
        Assert.Equal(810f, pin.x - tee.x, 1);
        Assert.Equal(tee.y, pin.y, 1);
        Assert.True(Game.Active("Markers/Marker_IP1") && !Game.Active("Markers/Marker_IP2"));
        Assert.Equal(4, ActiveChildren(V2 + "/View/MapParent/RawImage_Map", "1001_curve"));
        Assert.Equal(5, ActiveChildren(V2 + "/View/MapParent/RawImage_Map", "Template_Ball(Clone)"));
        Assert.Equal(4, ActiveChildren(V2 + "/Bottom/Shots", "Button_Shot"));
        Assert.Equal("1/ 4", Game.Text(V2 + "/Bottom/Text_LastShot") + Game.Text(V2 + "/Bottom/Text_MaxShot"));
        Assert.True(Get<Button>("Holes/Button_Hole18").interactable);
        Assert.True(Game.Active("Rounds/Button_Round1") && !Game.Active("Rounds/Button_Round2"));
        Assert.True(Game.Active("Channel1/Button_ChangeJo1") && Game.Active("Channel3/Button_Channel3") && !Game.Active("Channel2/Button_ChangeJo2"));
        foreach (var hole in new[] { 15, 3 }) // tee and pin on one latitude; a par 3
        {
            Game.Tap("Holes/Button_Hole" + hole);
            Assert.True(Reached(V2, "1 R / " + hole + " 홀"));
            tee = Phone.Find("Markers/Marker_Tee").transform.position;
            pin = Phone.Find("Markers/Marker_Hole").transform.position;
            // On each tapped hole, the markers must stay inside the 1080 by 1920 screen: over 800
            // apart on x and within 1 of each other on y.
            Assert.True(pin.x - tee.x > 800f && Mathf.Abs(tee.y - pin.y) < 1f && tee.x > 0f && pin.x < 1080f && tee.y > 0f && tee.y < 1920f, tee + " " + pin);
        }
    }

    [Fact]
    public void J05_View2DReplaysSingleBatchAndStop()
    {
        View();
        // The Playing bar replaces the controls at once. The view then lists the names of the two
        // players not being replayed.
        Game.Tap("Controls/Button_SingleShot");
        Assert.True(Game.Active("Bottom/Playing"));
        Assert.Equal(new[] { "이준호", "박성현" }, Phone.Find(V2).GetComponentsInChildren<UIPlayerName>().Select(n => n.GetComponentInChildren<Text>().text));
        var fly = new List<float>();
        var remain = new List<float>();
        // The labels are sampled after 1.5 s, after 3 s, and when the controls return. Flown
        // distance must rise and remaining distance must fall across the three samples.
        for (int i = 0; i < 3; i++)
        {
            if (i < 2) Game.Run(1.5f); else Assert.True(Game.Until(() => Game.Active("Bottom/Controls"), 10));
            fly.Add(Metres("Distance/Text_DistanceFly"));
            remain.Add(Metres("Distance/Text_DistanceRemain"));
        }
        Assert.True(fly[0] < fly[1] && fly[1] < fly[2] && remain[0] > remain[1] && remain[1] > remain[2], string.Join(" ", fly.Concat(remain)));
        Assert.Equal("2", Game.Text("Bottom/Text_LastShot"));
        // After the single shot the counter reads 2. Tapping the last shot button, 4, sets it back
        // to 1, and the test waits for the controls before the batch.
        Game.Tap("Shots/Button_Shot4");
        Assert.Equal("1", Game.Text("Bottom/Text_LastShot"));
        Assert.True(Game.Until(() => Game.Active("Bottom/Controls"), 10));
        // After 5 s of batch replay the ball marker reads 2. Stop must bring the controls back
        // with no frame stepped.
        Game.Tap("Controls/Button_BatchShot");
        Game.Run(5f);
        Assert.Equal("2", Game.Text("Markers/Marker_Ball/Text"));
        Game.Tap("Playing/Button_Stop");
        Assert.True(Game.Active("Bottom/Controls") && !Game.Active("Bottom/Playing"));
    }

    [Fact]
    public void J06_View2DZoomsPinchesAndDragsWithinBounds()
    {
        View();
        var view = Phone.Find(V2 + "/View").transform;
        var tee = Phone.Find("Markers/Marker_Tee").transform;
        // Each zoom toggle scales the view to 3. A second tap of the same toggle, or the reset
        // button, scales it back to 1. Zooming on the tee puts the tee at (540, 960), the centre
        // of a 1080 by 1920 screen.
        Game.Tap("Zoom/Toggle_ZoomTee");
        Assert.Equal(3f, view.localScale.x);
        Assert.True(Vector2.Distance(new Vector2(540f, 960f), tee.position) < 1f, tee.position.ToString()); // the tee at the screen centre
        Game.Tap("Zoom/Toggle_ZoomTee");
        Assert.Equal(1f, view.localScale.x);
        Game.Tap("Zoom/Toggle_ZoomFlag");
        Assert.Equal(3f, view.localScale.x);
        Game.Tap("Zoom/Button_ResetZoom");
        Assert.Equal(1f, view.localScale.x);
        Game.Run(0.1f); // the taps' fingers lift
        // A pinch of 2 gives scale 2. A 300 drag at that scale moves the tee exactly 300 on
        // screen.
        Phone.Pinch(2f);
        Game.Run(0.5f);
        Assert.Equal(2f, view.localScale.x, 2);
        float x = tee.position.x;
        Phone.Drag(300, 0);
        Game.Run(0.5f);
        Assert.Equal(x + 300f, tee.position.x, 1);
        // A 5000 drag is held at the edge. At scale 2 the bound works out as (1080 - 1810) * 2 *
        // (1 - 2) = -730 * 2 * -1 = 1460 for the view's local x.
        Phone.Drag(5000, 0);
        Game.Run(0.5f);
        Assert.Equal(1460f, view.localPosition.x, 1); // (1080 - 1810) * 2 * (1 - 2)
        // A pinch of 10 starting from scale 2 stops at scale 4.
        Phone.Pinch(10f);
        Game.Run(0.5f);
        Assert.Equal(4f, view.localScale.x, 2);
    }

    [Fact]
    public void J07_HoleRoundAndPlayerChangeIn2DAnd3D()
    {
        // In the 3D view, tapping hole 2 reloads that hole. After picking player 3, the current
        // player is 1003 and the max-shot label still reads " / 4".
        View(graphic: "0");
        Game.Tap("Holes/Button_Hole2");
        Assert.True(Reached(V3, "1 R / 2 홀"));
        Game.Run(0.1f);
        Assert.Equal("1 / 4", Game.Text(V3 + "/Bottom/Text_LastShot") + Game.Text(V3 + "/Bottom/Text_MaxShot")); // the course view's counter
        Game.Tap("Bottom/Button_Player3");
        Assert.Equal("1003", Game.Data._current_player_id);
        Assert.Equal(" / 4", Game.Text(V3 + "/Bottom/Text_MaxShot"));
        // In round 2, player 2's counter reads 1/ 4. After switching to round 1 and hole 3, it
        // reads 1/ 3, so the shots were reloaded for the new round and hole.
        View(round: "2");
        Game.Tap("Bottom/Button_Player2");
        Assert.Equal("1/ 4", Game.Text("Bottom/Text_LastShot") + Game.Text("Bottom/Text_MaxShot"));
        Game.Tap("Rounds/Button_Round1");
        Assert.True(Reached(V2, "1 R / 1 홀"));
        Game.Run(0.1f);
        Game.Tap("Holes/Button_Hole3");
        Assert.True(Reached(V2, "1 R / 3 홀"));
        Game.Run(0.1f);
        Game.Tap("Bottom/Button_Player2");
        Assert.Equal("1/ 3", Game.Text("Bottom/Text_LastShot") + Game.Text("Bottom/Text_MaxShot")); // round 1's shots
    }

    [Fact]
    public void J08_ChannelAndGroupChangeTellTheParentAndReload()
    {
        View();
        // Every channel or group change adds the chosen code to Phone.ChangedChCodes, in order.
        // Switching to 052, back to 051, then cycling 051's group gives 052, 051, 051.
        Game.Tap("Channel2/Button_Channel2");
        Assert.True(Reached(V2, "1 R / 1 홀 - 조현우"));
        Assert.Equal(new[] { "052" }, Phone.ChangedChCodes);
        Game.Run(0.1f);
        Game.Tap("Channel1/Button_Channel1");
        Assert.True(Reached(V2, "1 R / 1 홀 - 최지훈"), Game.Text(V2 + "/Top/Text_Title")); // 051's last group
        Game.Run(0.1f);
        Game.Tap("Channel1/Button_ChangeJo1");
        Assert.True(Reached(V2, "1 R / 1 홀 - 김민수"), Game.Text(V2 + "/Top/Text_Title")); // cycles to the next group
        Assert.Equal(new[] { "052", "051", "051" }, Phone.ChangedChCodes);
    }

    [Fact]
    public void J09_View3DShowsTerrainSkyboxFlagAndOverview()
    {
        // The cup and flag must sit exactly at the target's hole, and the camera must be over 10
        // units above the tee. A dot product above 0.5 with the tee-to-hole direction means the
        // camera faces within 60 degrees of the hole.
        View(graphic: "0");
        Game.Run(0.5f);
        Assert.Equal("1 R / 1 홀 - 김민수 / 이준호 / 박성현", Game.Text(V3 + "/Top/Text_Title"));
        Assert.True(Terrain.activeTerrain.gameObject.activeInHierarchy);
        Assert.True(Camera.main.GetComponent<Skybox>().enabled);
        var target = Game.Data._target_controller;
        Assert.Equal(target.hole.position, UnityEngine.Object.FindObjectOfType<CupAndFlag>().transform.position);
        var cam = Camera.main.transform;
        Assert.True(cam.position.y > target.tee.position.y + 10f);
        Assert.True(Vector3.Dot(cam.forward, (target.hole.position - target.tee.position).normalized) > 0.5f);
        Assert.True(Game.Active(V3 + "/Bottom/Controls/Button_View2D"));
        Game.Tap("Controls/Button_BatchShot"); // handed on to the player view, which replays
        Assert.True(Game.Until(() => Game.Text("Bottom/Text_LastShot") == "2", 30));
    }

    [Fact]
    public void J10_View3DReplaysFollowsTheBallAndOrbits()
    {
        View(graphic: "0");
        // This replays player 2's last shot first, then picks player 1, whose max-shot label must
        // become " / 4".
        Game.Tap("Bottom/Button_Player2");
        Game.Tap("Shots/Button_Shot4");
        Assert.True(Game.Until(() => Game.Active("Bottom/Controls"), 15));
        Game.Tap("Bottom/Button_Player1"); // the counter (5) is past player 1's 4 segments
        Assert.True(Game.Until(() => Game.Text(V3 + "/Bottom/Text_MaxShot") == " / 4", 30));
        Game.Run(0.1f);
        // The first single shot plays while the Playing bar shows. Tapping again leaves the
        // counter at 2 for the segment that Follows watches.
        Game.Tap("Controls/Button_SingleShot");
        Assert.True(Game.Active("Bottom/Playing"));
        Assert.True(Game.Until(() => Game.Active("Bottom/Controls"), 15));
        Game.Tap("Controls/Button_SingleShot");
        Assert.Equal("2", Game.Text("Bottom/Text_LastShot"));
        var ball = Phone.Find("ball_1001").transform;
        var cam = Camera.main.transform;
        // After 1.5 s of replay, the ball and the camera must both have moved a second later, so
        // the camera tracks the ball. This runs for the second single shot, a repeat, and the
        // batch's second segment.
        void Follows()
        {
            Game.Run(1.5f);
            Vector3 b = ball.position, c = cam.position;
            Game.Run(1f);
            Assert.True(ball.position != b && cam.position != c, cam.position + " " + ball.position);
        }
        Follows();
        Assert.Contains("김민수", Texts("HUD"));
        Assert.True(Game.Until(() => Game.Active("Bottom/Controls"), 15));
        // After the segment ends, the shot state label is enabled and reads Rough, and the flight
        // shown is over 200 m.
        Assert.True(Get<Text>(V3 + "/Text_ShotState").enabled);
        Assert.Equal("Rough", Game.Text(V3 + "/Text_ShotState"));
        Assert.True(Metres("Distance/Text_DistanceFly") > 200f);
        Game.Tap("Controls/Button_SingleShot");
        Follows(); // the second replay follows too
        Assert.True(Game.Until(() => Game.Active("Bottom/Controls"), 15));
        Game.Tap("Shots/Button_Shot4");
        Assert.Equal("1", Game.Text("Bottom/Text_LastShot")); // wraps
        Assert.True(Game.Until(() => Game.Active("Bottom/Controls"), 15));
        Game.Tap("Controls/Button_BatchShot");
        Assert.True(Game.Until(() => Game.Text("Bottom/Text_LastShot") == "2", 30));
        Follows(); // and the batch's second segment
        Game.Tap("Playing/Button_Stop");
        Game.Run(0.5f);
        // Once stopped, a swipe of 300 followed by 1 s of frames must move the camera pivot.
        var pivot = CameraPivot.Instance.transform_pivot;
        Vector3 p = pivot.position;
        Phone.Swipe(300);
        Game.Run(1f);
        Assert.NotEqual(p, pivot.position);
    }

    [Fact]
    public void J11_ViewsSwitchLoadingAMissingMapFirst()
    {
        // Starting in 3D holds no 2D map texture; switching to 2D loads one. The switch back to 3D
        // is asserted with no frame stepped.
        View(graphic: "0");
        Assert.Null(Game.Data.GetCurrent2DMapTexture());
        Game.Tap("Controls/Button_View2D");
        Assert.True(Game.Until(() => Game.Active(V2), 30));
        Assert.NotNull(Game.Data.GetCurrent2DMapTexture());
        Game.Run(0.1f);
        Game.Tap("Controls/Button_View3D");
        Assert.True(Game.Active(V3));
        Game.Tap("Button_OpenController");
        Game.Tap("Controller/Button_CourseView3D_2");
        Assert.True(Game.Until(() => Phone.Find("ball_1001") != null, 30)); // the player view shows the player's ball
        View();
        Game.Tap("Button_OpenController");
        Game.Tap("Controller/Button_CourseView3D_2"); // from 2D: the 3D map is loaded first
        Assert.True(Game.Until(() => Game.Active(V3) && !Game.Active(V2), 30));
    }

    [Fact]
    public void J12_LiveFetchesNewShotsAndFollowsTheChannel()
    {
        // Live mode: player 2 (1002) starts with one shot button. A shot added on the server must
        // show as button 2 within GlobalSettings.CheckDelay plus 30 s, and GetShots then returns 3
        // records for that hole.
        View(replay: "0");
        Game.Tap("Bottom/Button_Player2");
        Assert.Equal(1, ActiveChildren("Bottom/Shots", "Button_Shot"));
        AddShot("1002", 5, 2, 37.4950, 126.9905);
        Assert.True(Game.Until(() => Game.Active("Shots/Button_Shot2"), GlobalSettings.CheckDelay + 30));
        Assert.Equal(3, Game.Data.GetShots("1002", "2018040005", 1, 5).Length);
        Game.Run(0.1f);
        Assert.Equal("1/ 2", Game.Text("Bottom/Text_LastShot") + Game.Text("Bottom/Text_MaxShot"));
        const string map = V2 + "/View/MapParent/RawImage_Map"; // one set of curves shown, no aim lines over them
        // Both 1002_curve children exist and both are active, so the refresh left no extra
        // inactive copies, and no Template_Line is active.
        Assert.Equal((2, 2, 0), (ActiveChildren(map, "1002_curve"), Phone.Find(map).transform.Cast<Transform>().Count(t => t.name == "1002_curve"), ActiveChildren(map, "Template_Line")));
        TournamentServer.Update("channels", "{\"jo\":\"1\",\"round\":1,\"ch_code\":\"051\"}", "{\"hole\":6}");
        Game.Run(50); // the channel is read again once no tap came for 60 s
        Assert.True(Reached(V2, "1 R / 6 홀", 90));
        // Starting from a view already on hole 6, 61 idle seconds pass before a shot for hole 6 is
        // added, which must make 1002 current. The handler records only LogType.Exception and is
        // removed before the assert, so it does not stay attached to the static event for later
        // tests.
        View(() => TournamentServer.Update("channels", "{\"jo\":\"1\",\"round\":1,\"ch_code\":\"051\"}", "{\"hole\":6}"), replay: "0");
        Game.Run(61); // nobody has played hole 6; no tap for 60 s
        var errors = new List<string>();
        Action<string, string, LogType> log = (message, stack, type) => { if (type == LogType.Exception) errors.Add(message); };
        Debug.OnLog += log;
        AddShot("1002", 6, 1, 37.4935, 126.9925); // a first record with no tee record before it: the view jumps to it
        Assert.True(Game.Until(() => Game.Data._current_player_id == "1002", GlobalSettings.CheckDelay + 30));
        Game.Run(0.5f);
        Debug.OnLog -= log;
        Assert.Empty(errors);
        // Group 3 of 052 is on hole 4. Every round 1 record of 052 is then renumbered to group 4,
        // and a group 5 on hole 7 with its own regdate is added. After the next channel read, the
        // view must move to hole 7.
        Game.Tap("Channel2/Button_Channel2"); // group 3 of 052
        Assert.True(Reached(V2, "1 R / 4 홀 - 조현우"));
        TournamentServer.Update("channels", "{\"ch_code\":\"052\",\"round\":1}", "{\"jo\":\"4\"}");
        TournamentServer.AddRecord("channels", "{\"game_id\":\"2018040005\",\"round\":1,\"ch_code\":\"052\",\"jo\":\"5\",\"player_id1\":\"1007\",\"player_id2\":\"1008\",\"player_id3\":\"1009\",\"regdate\":\"Apr 12 2018 01:30:00:000PM\",\"hole\":7,\"startHole\":1}");
        Game.Run(50);
        Assert.True(Reached(V2, "1 R / 7 홀", 90)); // group 3 is gone: the latest group
    }

    [Fact]
    public void J13_MessageBoxesStackTakeOkAutoHideAndBack()
    {
        // Group 1's hole set to 0 brings up the before-round message, which must hide itself
        // within 3.5 s with no tap.
        View(() => TournamentServer.Update("channels", "{\"jo\":\"1\",\"round\":1,\"ch_code\":\"051\"}", "{\"hole\":0}"));
        Assert.Equal("라운드 시작 전입니다.", Game.Text(Box + "Text_Message"));
        Game.Run(3.5f);
        Assert.False(Game.Active("Panel_MessageBox"));
        // With consent withheld, the hole query fails first with the (hole2) box. The override is
        // cleared and DOWNLOAD_2D stored before OK is tapped.
        Launch(() => TournamentServer.SetOverride("LORVALOR/get_hole_data.php", 200, "not json"), consent: false);
        Assert.True(Game.Until(() => Game.Active(Box + "Button_OK"), 30));
        Assert.Equal("오류가 발생하였습니다.(hole2)", Game.Text(Box + "Text_Message"));
        Assert.Equal("확인", Game.Text(Box + "Button_OK/Text"));
        TournamentServer.ClearOverrides();
        PlayerPrefs.SetInt("DOWNLOAD_2D", 1);
        Game.Tap(Box + "Button_OK");
        Game.Run(0.5f);
        Assert.True(Game.Active(Box + "Button_OK")); // 17 more stacked below
        // Counting down: the first box plus 17 stacked makes 18. The first OK tap, 16 more taps
        // and the back key close all 18, and the app must then show the 2D view without finishing.
        for (int i = 0; i < 16; i++) Game.Tap(Box + "Button_OK");
        Phone.Key(KeyCode.Escape); // the back key closes the last box, not the app
        Assert.True(Game.Until(() => Game.Active(V2), 30));
        Assert.Null(Phone.FinishCode);
    }

    [Fact]
    public void J14_EscapeTitleHomeAndOfflineClose()
    {
        // Escape, a tap on the title and the HUD home button each finish with code 1. FinishCode
        // is reset between them so that each assert sees only its own action.
        View();
        Phone.Key(KeyCode.Escape);
        Game.Run(0.1f);
        Assert.Equal(1, Phone.FinishCode);
        Phone.FinishCode = null;
        Game.Tap(V2 + "/Top/Text_Title");
        Assert.Equal(1, Phone.FinishCode);
        Phone.FinishCode = null;
        Game.Tap("Panel_HUD/Button_Home");
        Assert.Equal(1, Phone.FinishCode);
        Phone.FinishCode = null;
        // Offline, nothing finishes in the first 9.5 s but the app has finished with 20000 by 10.5
        // s.
        Phone.Online = false;
        Game.Run(9.5f);
        Assert.Null(Phone.FinishCode);
        Game.Run(1f);
        Assert.Equal(20000, Phone.FinishCode);
    }

    [Fact]
    public void J15_DebugPanelRunsTypedIntentRemembersPresetsAndProbes()
    {
        View();
        Game.Tap("Panel_Debug/Button_4"); // the game field's id, with no run before
        Game.Until(() => Texts("Panel_Debug/ScrollView/Content").Length > 2, 30);
        // The typed intent is channel 052, 2D and round "f". AnswerQuery resolves "f" to the game
        // record's round, so the selected channel's round must be 2. The typed channel code is
        // saved under the key "_input_ch_code.text".
        Phone.Type("Panel_Debug/Input_ChCode", "052");
        Phone.Type("Panel_Debug/Input_GraphicType", "1");
        Phone.Type("Panel_Debug/Input_Round", "f");
        Game.Tap("Panel_Debug/Button_Run");
        Assert.True(Reached(V2, "1 R / 1 홀 - 조현우"), Game.Text(V2 + "/Top/Text_Title"));
        Assert.Equal(2, Game.Data._cnps_selected_channel.round); // "f": the final round's channel
        Assert.Equal("052", PlayerPrefs.GetString("_input_ch_code.text"));
        Game.Tap("Panel_Debug/Button_5");
        Game.Until(() => Texts("Panel_Debug/ScrollView/Content").Length > 4, 30);
        // The log holds a blank first entry, then each probe's button name followed by its row
        // count: 9 rows for Button4 and 5 for Button5.
        Assert.Equal(new[] { "", "Button4", "9 rows.", "Button5", "5 rows." }, Texts("Panel_Debug/ScrollView/Content"));
        // Button_3 finishes with code 100, and Close hides the debug panel.
        Game.Tap("Panel_Debug/Button_3");
        Assert.Equal(100, Phone.FinishCode);
        Game.Tap("Panel_Debug/Button_Close");
        Assert.False(Game.Active("Panel_Debug"));
        // A restart that keeps the prefs shows the saved 052 in the channel field, and preset
        // Button_1 opens 051's view.
        Game.Start(false, Intent());
        Game.Run(0.1f);
        Assert.Equal("052", Get<InputField>("Panel_Debug/Input_ChCode").text);
        Game.Tap("Panel_Debug/Button_1");
        Assert.True(Reached(V2, "1 R / 1 홀 - 김민수"));
    }

    /// <summary>
    /// Keeps only the last message received, so that a test can read what a single event carried.
    /// </summary>
    class Probe : ObserverSystem.Listener
    {
        public ObserverSystem.Msg.Base Got;
        public void OnEvent(ObserverSystem.Msg.Base msg) => Got = msg;
    }

    [Fact]
    public void J16_TestControllerOpensNormalisesLoadsAndCloses()
    {
        View();
        var probe = new Probe();
        // Game.Start clears every listener, so this registration for OnLoadHole lasts only for
        // this test.
        ObserverSystem.Handler.RegListner(probe, ObserverSystem.EType.OnLoadHole);
        Game.Tap("Button_OpenController");
        Assert.True(Game.Active("Panel_TestController/Controller") && !Game.Active("Button_OpenController"));
        Phone.Type("Controller/Input_Player", "1002"); // it showed the player before loading picked one
        // A hole typed as " 07" is shown as "7", and Load sends 7 in the OnLoadHole message. The
        // controller then closes and the open button returns.
        Phone.Type("Controller/Input_Hole", " 07");
        Assert.Equal("7", Get<InputField>("Controller/Input_Hole").text);
        Game.Tap("Controller/Button_Load");
        Assert.Equal(7, ((ObserverSystem.Msg.OnLoadHole)probe.Got)._hole);
        Assert.True(Game.Active("Button_OpenController") && !Game.Active("Panel_TestController/Controller"));
        Game.Tap("Button_OpenController");
        Game.Tap("Controller/Button_CourseView3D_1");
        Assert.True(Game.Until(() => Game.Active(V3), 30));
        Game.Tap("Controller/Button_CloseController");
        Assert.False(Game.Active("Panel_TestController/Controller"));
    }

    [Fact]
    public void J17_TuningFieldsShowSaveAndLoadSettings()
    {
        // The tuning field shows the current PlayTimeOneShot. Typing 5 saves it to PlayerPrefs,
        // and the Fairway200_0 field sets element 0 of BoundingRolling_Fairway_200 right away.
        Game.Start(Intent());
        Game.Run(0.1f);
        Game.Tap("Button_ShowController");
        Assert.Equal(GlobalSettings.PlayTimeOneShot.ToString(), Get<InputField>("Controller/Input_PlayTimeOneShot").text);
        Phone.Type("Controller/Input_PlayTimeOneShot", "5");
        Phone.Type("Controller/Input_Fairway200_0", "0.9");
        Assert.Equal(5f, PlayerPrefs.GetFloat("PlayTimeOneShot"));
        Assert.Equal(0.9f, GlobalSettings.BoundingRolling_Fairway_200[0]);
        // The static value is zeroed before a restart that keeps prefs, so the 5 that follows must
        // come from PlayerPrefs. A restart with fresh prefs then gives PlayTimeOneShot 8 and
        // BatchShotDelay 1.
        GlobalSettings.PlayTimeOneShot = 0;
        Game.Start(false, Intent());
        Game.Run(0.1f);
        Assert.Equal(5f, GlobalSettings.PlayTimeOneShot);
        Game.Tap("Button_ShowController");
        Assert.Equal("5", Get<InputField>("Controller/Input_PlayTimeOneShot").text); // the saved value, not the one before the start
        Game.Start(Intent());
        Game.Run(0.1f);
        Assert.Equal(8f, GlobalSettings.PlayTimeOneShot);
        Assert.Equal(1f, GlobalSettings.BatchShotDelay);
    }

    [Fact]
    public void J18_HoleInformationAndMap2DPanel()
    {
        View();
        // The info line holds the course name, hole and par. After moving to hole 3 (par 3), the
        // Map2D panel opened from the controller must show the same line in its footer.
        Assert.Equal("팜밸리CC - HOLE 1 / PAR 4", Game.Text(V2 + "/Top/HoleInformation/Text_Info"));
        Game.Tap("Holes/Button_Hole3");
        Assert.True(Game.Until(() => Game.Active(V2) && Game.Text(V2 + "/Top/HoleInformation/Text_Info") == "팜밸리CC - HOLE 3 / PAR 3", 30));
        Game.Tap("Button_OpenController");
        Game.Tap("Controller/Button_View2D");
        Assert.Equal("2D 지도", Game.Text("Panel_Map2D/Top/Text_Title"));
        Assert.Equal("팜밸리CC - HOLE 3 / PAR 3", Game.Text("Panel_Map2D/Footer/Text_Info"));
        Game.Tap("Panel_Map2D/Top/Button_Close");
        Assert.False(Game.Active("Panel_Map2D"));
    }

    [Fact]
    public void J19_LoadingScreensShowTextRingAndBackground()
    {
        // The player query answers with text that is not JSON, so loading stops with the error box
        // up. Behind the box, the loading text, the fitted background and the ring stay visible,
        // and the ring's fill must change over 0.3 s.
        Launch(() => TournamentServer.SetOverride("get_player_data.php", 200, "not json"));
        Assert.True(Game.Until(() => Game.Active(Box + "Button_OK"), 30));
        Assert.Equal("플레이어 정보 로딩중", Game.Text("Panel_Loading/Text_Loading"));
        Assert.True(Game.Active("Panel_Loading/Background"));
        Assert.NotNull(Phone.Find("Panel_Loading/Background").GetComponent<AspectRatioFitter>());
        var ring = Get<Image>("Panel_Loading/Image_Loading");
        float fill = ring.fillAmount;
        Game.Run(0.3f);
        Assert.NotEqual(fill, ring.fillAmount);
    }
}
