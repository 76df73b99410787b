using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObserverSystem;
using Msg = ObserverSystem.Msg;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules the jobs rest on, related cases grouped in one test each.</summary>
public class RuleTests
{
    const string GameId = "GAME_ID=2018040005";
    static readonly string[] Live = { GameId, "ROUND=1", "REPLAY_TYPE=0", "GRAPHIC_TYPE=1", "KEY_PACKAGENAME=parent" };

    static GlobalData Data => Game.Data;

    static SceneState? State() =>
        Phone.Find("SceneMain")?.GetComponents<FSMState<SceneState>>().FirstOrDefault(s => s.enabled)?.Id;

    /// <summary>Starts the app; setup runs before the first frame (server changes), onIntent once the
    /// intent is taken; then steps until data loading hands over to LoadingResources.</summary>
    static void Load(string[] extras, Action setup = null, Action<GlobalData> onIntent = null)
    {
        Game.Start(extras);
        PlayerPrefs.SetInt("DOWNLOAD_2D", 1);
        setup?.Invoke();
        if (onIntent != null)
        {
            Assert.True(Game.Until(() => Data._intent_data != null, 5));
            onIntent(Data);
        }
        Assert.True(Game.Until(() => State() == SceneState.LoadingResources), Phone.Screen());
    }

    static void Fresh()
    {
        EngineLoop.Reset();
        Handler.ClearListener();
    }

    static string Shot(string player, int no) =>
        "{\"game_id\":\"2018040005\",\"player_id\":\"" + player + "\",\"round\":1,\"hole_cur\":5,\"shot_no\":" + no
        + ",\"jo\":\"1\",\"shot_lat_end\":37.494,\"shot_lan_end\":126.991,\"shot_con_end\":3}";

    [Fact]
    public void IntentData_ValidGoesOn_EachInvalidFieldClosesWithItsCode()
    {
        int? CodeFor(params string[] extras)
        {
            Game.Start(extras);
            Game.Until(() => Phone.FinishCode != null, 2);
            return Phone.FinishCode;
        }

        // Valid ("f" round, no graphic type = 3D): nothing closes, the intent is taken and loading begins.
        Assert.Null(CodeFor(GameId, "ROUND=f", "REPLAY_TYPE=1", "CH_CODE=052"));
        Assert.True(Data._intent_data.Is3D());
        Assert.NotNull(Data._cnps_selected_channel);

        Assert.Equal(10004, CodeFor(GameId, "ROUND=1", "REPLAY_TYPE=1", "GRAPHIC_TYPE=1"));
        Assert.Equal(10004, CodeFor(GameId, "ROUND=1", "REPLAY_TYPE=1", "GRAPHIC_TYPE=1", "CH_CODE=054"));
        Assert.Equal(10000, CodeFor("ROUND=1", "REPLAY_TYPE=1", "GRAPHIC_TYPE=1", "CH_CODE=051"));
        Assert.Equal(10003, CodeFor(GameId, "ROUND=1", "REPLAY_TYPE=1", "GRAPHIC_TYPE=2", "CH_CODE=051"));
        Assert.Equal(10002, CodeFor(GameId, "ROUND=1", "REPLAY_TYPE=5", "GRAPHIC_TYPE=1", "CH_CODE=051"));
        Assert.Equal(10001, CodeFor(GameId, "ROUND=0", "REPLAY_TYPE=1", "GRAPHIC_TYPE=1", "CH_CODE=051"));
    }

    [Fact]
    public void ChannelChoice_SingleMatch_CustomJo_LatestRegdate_HoleClamp_RoundNotStartedNotice()
    {
        var ch051 = Live.Append("CH_CODE=051").ToArray();
        var ch052 = Live.Append("CH_CODE=052").ToArray();

        // One 052 channel in round 1: taken as it is, live starts on its hole.
        Load(ch052);
        Assert.Equal("3", Data._cnps_selected_channel.jo);
        Assert.Equal(4, Data._current_hole_no);

        // Two 051 channels, no custom_jo: the latest regdate wins (1 PM after 11 AM, second in the list).
        Load(ch051, () =>
        {
            TournamentServer.Update("channels", "{\"round\":1,\"ch_code\":\"051\",\"jo\":\"1\"}", "{\"regdate\":\"Apr 12 2018 11:00:00:000AM\"}");
            TournamentServer.Update("channels", "{\"round\":1,\"ch_code\":\"051\",\"jo\":\"2\"}", "{\"regdate\":\"Apr 12 2018 01:00:00:000PM\"}");
        });
        Assert.Equal("2", Data._cnps_selected_channel.jo);

        // Same two with custom_jo "1" chosen: the group wins over the later regdate of jo 2.
        Load(ch051, () => TournamentServer.Update("channels", "{\"round\":1,\"ch_code\":\"051\",\"jo\":\"2\"}", "{\"regdate\":\"Apr 12 2018 01:59:00:000PM\"}"),
            d => d._intent_data.custom_jo = "1");
        Assert.Equal("1", Data._cnps_selected_channel.jo);
        Assert.Equal("1001", Data._cnps_selected_channel.player_id1);

        // Hole 25 is clamped to 18, no notice.
        Load(ch052, () => TournamentServer.Update("channels", "{\"round\":1,\"ch_code\":\"052\"}", "{\"hole\":25}"));
        Assert.Equal(18, Data._cnps_selected_channel.hole);
        Assert.Equal(18, Data._current_hole_no);
        Assert.False(Data._noti_round_init);

        // Hole 0 is clamped to 1 and the view opens with the "round not started" notice.
        Load(ch052, () => TournamentServer.Update("channels", "{\"round\":1,\"ch_code\":\"052\"}", "{\"hole\":0}"));
        Assert.Equal(1, Data._cnps_selected_channel.hole);
        Assert.True(Game.Until(() => Game.Active("Panel_CourseView2D_1")), Phone.Screen());
        Assert.True(Game.Active("Panel_MessageBox"));
        Assert.Equal("라운드 시작 전입니다.", Game.Text("Panel_MessageBox/Wrapper/Text_Message"));
    }

    [Fact]
    public void LiveAndReplayChoice_OfPlayerHoleAndShot()
    {
        var ch051 = Live.Append("CH_CODE=051").ToArray();

        // Uneven group on hole 5 (last shots 2, 1, 1): the highest shot_no decides, player 1.
        Load(ch051);
        Assert.Equal(("1001", 1, 5, 2), (Data._current_player_id, Data._current_round_no, Data._current_hole_no, Data._current_shot_no));
        Assert.Same(Data.GetShots("1001", "2018040005", 1, 5).Last(), Data._last_shot);

        // Level group (all at shot 2): player 3's last shot.
        Load(ch051, () =>
        {
            TournamentServer.AddRecord("shots", Shot("1002", 2));
            TournamentServer.AddRecord("shots", Shot("1003", 2));
        });
        Assert.Equal(("1003", 2), (Data._current_player_id, Data._current_shot_no));

        // No shots on the channel's hole: straight to LoadingResources, the first player stands in.
        Load(ch051, () => TournamentServer.Remove("shots", "{\"hole_cur\":5}"));
        Assert.True(string.IsNullOrEmpty(Data._current_player_id));
        Assert.Equal(("1001", 5), (Data.GetCurrentPlayerId(), Data._current_hole_no));
        Assert.True(Game.Until(() => Game.Active("Panel_CourseView2D_1")), Phone.Screen());

        // Replay: player 1, hole 1, shot 1 of the requested round.
        Load(new[] { GameId, "ROUND=2", "REPLAY_TYPE=1", "GRAPHIC_TYPE=1", "CH_CODE=051" });
        Assert.Equal(("1001", 2, 1, 1), (Data._current_player_id, Data._current_round_no, Data._current_hole_no, Data._current_shot_no));
    }

    public class L : Listener
    {
        public string Name;
        public List<string> Log;
        public Action<Msg.Base> Do;
        public void OnEvent(Msg.Base msg)
        {
            Log.Add(Name + ":" + ((msg as Msg.OnCommandMessage)?._command ?? msg._type.ToString()));
            Do?.Invoke(msg);
        }
    }

    [Fact]
    public void Observer_RegisterAndRemoveDuringBroadcast_NestedBroadcasts()
    {
        Fresh();
        var log = new List<string>();
        L Reg(string name, EType type = EType.OnCommandMessage)
        {
            var l = new L { Name = name, Log = log };
            Handler.RegListner(l, type);
            return l;
        }
        void Send(string command) => Handler.Broadcast(new Msg.OnCommandMessage(command));

        // A adds D (called later in the same broadcast); B removes itself and A (already called): C is
        // neither skipped nor called twice. Registering A twice keeps one entry.
        L a = Reg("A"), b = Reg("B"), c = Reg("C"), d = null;
        Handler.RegListner(a, EType.OnCommandMessage);
        a.Do = m => d ??= Reg("D");
        b.Do = m => { Handler.RemoveListner(b); Handler.RemoveListner(a, EType.OnCommandMessage); };
        Send("1");
        // C removes D, still to come: D is not called.
        c.Do = m => Handler.RemoveListner(d);
        Send("2");
        Send("3");
        Assert.Equal(new[] { "A:1", "B:1", "C:1", "D:1", "C:2", "C:3" }, log);

        // Nested: X broadcasts "in" from "out"; each broadcast reaches everyone in order. Z removes
        // itself inside the inner one, so the outer one does not reach it either.
        Fresh();
        log.Clear();
        var x = Reg("X");
        Reg("Y");
        var z = Reg("Z");
        x.Do = m => { if (((Msg.OnCommandMessage)m)._command == "out") Send("in"); };
        z.Do = m => Handler.RemoveListner(z);
        Send("out");
        Assert.Equal(new[] { "X:out", "X:in", "Y:in", "Z:in", "Y:out" }, log);

        // Eight levels deep (more than the five first slots), across message types; then a plain one.
        Fresh();
        log.Clear();
        int depth = 0;
        var n = Reg("N", EType.OnLoadHole);
        n.Do = m => { if (++depth < 8) Handler.Broadcast(new Msg.OnLoadHole(0, depth, 1, 1, 1)); else Send("deep"); };
        Reg("K");
        Handler.Broadcast(new Msg.OnLoadHole(0, 0, 1, 1, 1));
        Send("after");
        Assert.Equal(Enumerable.Repeat("N:OnLoadHole", 8).Concat(new[] { "K:deep", "K:after" }), log);
    }

    static readonly List<string> FsmLog = new List<string>();

    public class S : FSMState<SceneState>
    {
        public override void Enter(params object[] parameters) => FsmLog.Add("enter " + Id + string.Concat(parameters));
        public override void Exit() { base.Exit(); FsmLog.Add("exit " + Id); }
    }

    [Fact]
    public void Fsm_ChangeState_Overridable_ReEntry_Previous()
    {
        Fresh();
        FsmLog.Clear();
        var go = new GameObject("fsm");
        var fsm = new FSMSystem<SceneState>();
        var init = fsm.AddState<S>(go, SceneState.Init);
        var enter = fsm.AddState<S>(go, SceneState.Enter);
        Assert.False(init.enabled || enter.enabled);

        fsm.ChangeState(SceneState.Init, false);
        Assert.Null(fsm.GetPreviousState());
        fsm.ChangeState(SceneState.Enter, false, "p");
        Assert.Equal((SceneState.Init, SceneState.Enter), (fsm.GetPreviousStateID(), fsm.GetCurrentStateID()));
        Assert.True(enter.enabled && !init.enabled);

        fsm.ChangeState(SceneState.Enter, false);          // same id, not overridable: nothing
        fsm.ChangeState(SceneState.LoadingData, true);     // unknown id: nothing
        Assert.Equal(SceneState.Init, fsm.GetPreviousStateID());
        fsm.ChangeState(SceneState.Enter);                 // overridable (default): exits and re-enters
        Assert.Equal(SceneState.Enter, fsm.GetPreviousStateID());
        Assert.True(enter.enabled);
        Assert.Equal(new[] { "enter Init", "exit Init", "enter Enterp", "exit Enter", "enter Enter" }, FsmLog);
    }

    [Fact]
    public void GlobalData_ShotStorageAndLookups()
    {
        Fresh();
        var gd = new GameObject().AddComponent<GlobalData>();
        gd._cnps_selected_channel = new DBCNPSChannel { game_id = "G" };
        DBCNPSShot[] Shots(params int[] nos) => nos.Select(i => new DBCNPSShot { shot_no = i }).ToArray();
        DBCNPSShot[] h1 = Shots(1, 2), h2 = Shots(3), h1b = Shots(4, 5), p2 = Shots(6), far = Shots(7);

        gd.AddShot("p1", "G", 1, 2, h2);     // a new player builds the chain
        gd.AddShot("p1", "G", 1, 1, h1);     // a new hole of a known round is added
        gd.AddShot("p2", "G", 1, 1, p2);
        gd.AddShot("p1", "G", 1, 19, far);
        Assert.Same(h1, gd.GetShots("p1", "G", 1, 1));
        gd.AddShot("p1", "G", 1, 1, h1b);    // the same hole again replaces
        Assert.Same(h1b, gd.GetShots("p1", "G", 1, 1));
        Assert.Same(p2, gd.GetShots("p2", "G", 1, 1));

        // A known player with another round or game: kept apart from round 1 of game G.
        DBCNPSShot[] r2 = Shots(8), gh = Shots(9);
        gd.AddShot("p1", "G", 2, 1, r2);
        gd.AddShot("p1", "H", 1, 1, gh);
        Assert.Same(r2, gd.GetShots("p1", "G", 2, 1));
        Assert.Same(gh, gd.GetShots("p1", "H", 1, 1));
        Assert.Same(h1b, gd.GetShots("p1", "G", 1, 1));
        Assert.Empty(gd.GetShots("p3", "G", 1, 1));

        // Lookups by the current round and hole: one hole, all of holes 1-18 in hole order, the current player.
        gd._current_round_no = 1;
        gd._current_hole_no = 2;
        Assert.Same(h2, gd.GetPlayerShots("p1"));
        Assert.Empty(gd.GetPlayerShots("p2"));
        Assert.Empty(gd.GetPlayerShots(null));
        Assert.Equal(new[] { 4, 5, 3 }, gd.GetPlayerAllShots("p1").Select(s => s.shot_no));
        gd._current_round_no = 2;
        Assert.Equal(new[] { 8 }, gd.GetPlayerAllShots("p1").Select(s => s.shot_no));
        gd._current_round_no = 1;
        gd._current_hole_no = 1;
        gd._current_player_id = "p2";
        Assert.Same(p2, gd.GetCurrentShots());
        gd._current_player_id = string.Empty;
        Assert.Empty(gd.GetCurrentShots());
        gd._current_player_id = "p2";
        gd.ResetAll(); // no channel either
        Assert.Empty(gd.GetCurrentShots());
    }

    [Fact]
    public void GeoTrans_KnownOriginAndDistance_RoundTrip()
    {
        Fresh();
        var geo = new GameObject().AddComponent<GeoTrans>();
        var origin = geo.LatLngToTm(38, 127);
        Assert.Equal(200000, origin[0], 3);
        Assert.Equal(500000, origin[1], 3);
        // On the central meridian (scale 1) northing follows the GRS80 meridian arc: 37N to 38N is 110987.044 m.
        var south = geo.LatLngToTm(37, 127);
        Assert.Equal(200000, south[0], 3);
        Assert.Equal(110987.044, origin[1] - south[1], 2);
        // East of the meridian: easting grows, and the way back gives the same point.
        var p = geo.LatLngToTm(37.4978818, 126.9945751);
        Assert.InRange(p[0], 199500, 199600);
        var back = geo.TmToLatLng(p[0], p[1]);
        Assert.Equal(37.4978818, back[0], 9);
        Assert.Equal(126.9945751, back[1], 9);
    }

    [Fact]
    public void PalmGolfMath_InversePairs_DistanceStrings()
    {
        Fresh();
        double sx = 196800, sy = 449200, x = 197000.5, y = 449100.25;
        var p3 = PalmGolfMath.TmToPosition3(x, y, sx, sy, 2048, 1024);
        Assert.Equal(200.5 * 1.004 + 1024, p3.x, 0.001);
        Assert.Equal(0f, p3.y);
        var tm3 = PalmGolfMath.Position3ToTm(p3.x, p3.z, sx, sy, 2048, 1024);
        Assert.Equal(x, tm3.x, 0.05);
        Assert.Equal(y, tm3.y, 0.05);

        var p2 = PalmGolfMath.TmToPosition2(x, y, sx, sy, 2048, 1024);
        Assert.Equal(200.5 * 2 * Utils.mapBasicSize / 2048, p2.x, 0.01);
        var tm2 = PalmGolfMath.Position2ToTm(p2.x, p2.y, sx, sy, 2048, 1024);
        Assert.Equal(x, tm2.x, 0.05);
        Assert.Equal(y, tm2.y, 0.05);

        Assert.Equal("123.4m", PalmGolfMath.GetDistanceString(new Vector2(10, 20), new Vector2(10 + 74.04f, 20 + 98.72f)));
        Assert.Equal("109.4y", PalmGolfMath.GetDistanceString(new Vector2(0, 0), new Vector2(100, 0), 1));
        // Scene positions 100.4 apart on the 1.004 scale are 100 m of ground.
        Assert.Equal("100.0m", PalmGolfMath.GetDistanceString(new Vector3(600, 5, 300), new Vector3(600, 9, 400.4f), new Vector2((float)sx, (float)sy), new Vector2(2048, 1024)));
    }

    [Fact]
    public void MessageBox_Stack_AutoHide_BackButton()
    {
        Fresh();
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
        var ui = canvas.AddComponent<UIManager>();
        var log = new List<string>();
        const string Box = "Panel_MessageBox/Wrapper/";
        string Shown() => Game.Active("Panel_MessageBox") ? Game.Text(Box + "Text_Message") : null;

        // Two boxes: the top one shows; OK pops it (callback true) and the one below returns.
        ui.PopupMessage("first", EMessageBoxType.OKCancel, r => log.Add("first " + r), "", "no");
        ui.PopupMessage("second", EMessageBoxType.OK, r => log.Add("second " + r));
        Assert.Equal("second", Shown());
        Assert.True(Game.Active(Box + "Button_OK") && !Game.Active(Box + "Button_Cancel"));
        Game.Tap(Box + "Button_OK");
        Assert.Equal("first", Shown());
        Assert.Equal(("확인", "no"), (Game.Text(Box + "Button_Confirm/Text"), Game.Text(Box + "Button_Cancel/Text")));
        Assert.False(Game.Active(Box + "Button_OK"));
        Game.Tap(Box + "Button_Cancel");
        Assert.Null(Shown());

        // Auto hide: cancelled once the delay has passed, not before.
        ui.PopupMessage("auto", EMessageBoxType.OK, r => log.Add("auto " + r), auto_hide_delay: 2f);
        Game.Run(1.8f);
        Assert.Equal("auto", Shown());
        Game.Run(0.4f);
        Assert.Null(Shown());
        ui.PopupMessage("auto", EMessageBoxType.OK, r => log.Add("auto " + r), auto_hide_delay: 2f);
        Game.Tap(Box + "Button_OK"); // closed before its delay: the next box stays
        ui.PopupMessage("next", EMessageBoxType.OK);
        Game.Run(2.2f);
        Assert.Equal("next", Shown());
        Game.Tap(Box + "Button_OK");

        // Back button: closes the top box (an OK box confirms, an OK-Cancel box cancels); false when none.
        ui.PopupMessage("a", EMessageBoxType.OKCancel, r => log.Add("a " + r));
        ui.PopupMessage("b", EMessageBoxType.OK, r => log.Add("b " + r));
        var box = Phone.Find("Panel_MessageBox").GetComponent<UIMessageBox>();
        Assert.True(box.HideByBackButton());
        Assert.Equal("a", Shown());
        Assert.True(box.HideByBackButton());
        Assert.Null(Shown());
        Assert.False(box.HideByBackButton());
        Assert.Equal(new[] { "second True", "first False", "auto False", "auto True", "b True", "a False" }, log);

        // A panel destroyed elsewhere is made again when asked for.
        UnityEngine.Object.Destroy(box.gameObject);
        Game.Run(0.1f);
        ui.PopupMessage("again");
        Assert.Equal("again", Shown());
    }

    [Fact]
    public void GlobalSettings_SaveWritesPrefs_LoadReadsThem_DefaultsWhenEmpty()
    {
        Fresh();
        string path = Path.Combine(Path.GetTempPath(), "prefs-rules-" + Guid.NewGuid().ToString("N") + ".json");
        PlayerPrefs.Path = path;
        GlobalSettings.Load();
        Assert.Equal(new Vector3(0, 3, 7), GlobalSettings.default_camera_localposition);
        Assert.Equal((1f, 8f, 0.998f), (GlobalSettings.BatchShotDelay, GlobalSettings.PlayTime_OnGreen_OneShot, GlobalSettings.BoundingRolling_Fairway_200[5]));

        GlobalSettings.BatchShotDelay = 2.5f;
        GlobalSettings.PuttingCamera_Smooth = new Vector3(1, 2, 3);
        GlobalSettings.BoundingRolling_Rough[1] = 0.5f;
        GlobalSettings.Save();
        Assert.Equal(2.5f, PlayerPrefs.GetFloat("BatchShotDelay"));

        GlobalSettings.BatchShotDelay = 9;
        GlobalSettings.PuttingCamera_Smooth = Vector3.zero;
        GlobalSettings.BoundingRolling_Rough[1] = 9;
        PlayerPrefs.Path = path;   // read back from the file
        GlobalSettings.Load();
        Assert.Equal((2.5f, new Vector3(1, 2, 3), 0.5f), (GlobalSettings.BatchShotDelay, GlobalSettings.PuttingCamera_Smooth, GlobalSettings.BoundingRolling_Rough[1]));

        PlayerPrefs.Path = path + ".empty";
        GlobalSettings.Load();
        Assert.Equal((1f, new Vector3(5, 4, 6), 0.995f), (GlobalSettings.BatchShotDelay, GlobalSettings.PuttingCamera_Smooth, GlobalSettings.BoundingRolling_Rough[1]));
        File.Delete(path);
    }
}
