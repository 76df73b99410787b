/*
 * Defines plain record classes for games, holes, players, shots, channels and course data, and a
 * GlobalData singleton that caches them in dictionaries keyed by game id, course id, round and
 * hole number. Callers fill the caches through the Add methods, then set the selected channel,
 * intent data and the current player, round and hole fields. The Get methods use that position to
 * read back matching records, maps and textures. Many getters read _intent_data.game_id or
 * _cnps_selected_channel without a null check, so those must be set before they are called.
 * ResetAll hides the maps and empties most caches and position fields.
 */
using DG.Tweening;
using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;



#region Class declaration

/// <summary>
/// Plain data holder with public fields and no behavior; the other record classes below follow the
/// same shape, with a few conversion helpers added.
/// </summary>
public class DBCNPSGame
{
    public string game_id;
    public int round;
    public string game_name;
    public string game_year;
    public string cc_name;
    public string game_data;
}

public class DBCNPSHole
{
    public string game_id;
    public int round;
    public int hole_no;
    public int par;
    public float tee_lat;
    public float tee_lng;
    public float pin_lat;
    public float pin_lng;

    /// <summary>
    /// Passes the tee coordinates through Utils.LatLngToTM and packs elements [0] and [1] of its
    /// result into a Vector2, so the float precision of the stored fields carries through.
    /// </summary>
    public Vector2 GetTeeTM()
    {
        var tm = Utils.LatLngToTM(tee_lat, tee_lng);
        return new Vector2(tm[0], tm[1]);
    }

    public Vector2 GetFlagTM()
    {
        var tm = Utils.LatLngToTM(pin_lat, pin_lng);
        return new Vector2(tm[0], tm[1]);
    }
}

public class DBCNPSPlayer
{
    public string game_id;
    public string player_id;
    public string player_name;
    public string player_pic;
    public Texture2D texture;
}

public class DBCNPSShot
{
    public string game_id;
    public string player_id;
    public int round;
    public int hole_cur;
    public int shot_no;
    public string jo;

    public float shot_lat_end;
    public float shot_lan_end;
    /// <summary>
    /// Raw integer that GetShotState casts to ShotState; it is stored as an int, so any value can
    /// arrive, including ones the enum does not name.
    /// </summary>
    public int shot_con_end;

    /// <summary>
    /// Members after Tee take consecutive implicit values: Fairway is 1, Rough 2, Green 3, and so
    /// on up to HoleIn at 10, while None is -1.
    /// </summary>
    public enum ShotState : int
    {
        None = -1,
        Tee = 0,
        Fairway,
        Rough,
        Green,
        OB,
        Hazard,
        Bunker,
        Lost,
        PenaltyStroke,
        BunkerNearGreen,
        HoleIn,
    };


    public DBCNPSShot()
    {
    }

    public DBCNPSShot(float lat, float lng)
    {
        shot_lat_end = lat;
        shot_lan_end = lng;
    }

    /// <summary>
    /// The cast does no range check; a shot_con_end of 42 yields an unnamed ShotState value that
    /// matches none of the members.
    /// </summary>
    public ShotState GetShotState()
    {
        return (ShotState)shot_con_end;
    }

    /// <summary>
    /// Lost counts as a penalty shot along with PenaltyStroke; every other state, None included,
    /// returns false.
    /// </summary>
    public bool IsPaneltyShot()
    {
        return GetShotState() == ShotState.PenaltyStroke || GetShotState() == ShotState.Lost;
    }
}

public class DBCNPSChannel
{
    public string game_id;
    public int round;
    public string ch_code;
    public string jo;
    public string player_id1;
    public string player_id2;
    public string player_id3;
    public string regdate;
    public int hole;
    public int startHole;

    /// <summary>
    /// Expects a three-letter month name, two-digit day, four-digit year and a 12-hour time whose
    /// seconds and milliseconds are colon-separated, followed directly by AM or PM.
    /// AllowWhiteSpaces tolerates extra spaces. A non-matching string throws FormatException, and a
    /// null regdate throws ArgumentNullException.
    /// </summary>
    public DateTime GetDateTime()
    {
        return DateTime.ParseExact(regdate, "MMM dd yyyy hh:mm:ss:ffftt", CultureInfo.InvariantCulture,
            DateTimeStyles.AllowWhiteSpaces);
    }
}

/// <summary>
/// Holds up to five tee points plus two hole, flag, IP and green front/back points; unset slots are
/// stored as 0, which the properties and IP getters below treat as absent.
/// </summary>
public class DBPalmGolfHoleData
{
    public int id_hole_data;
    public int id_course_data;
    public int hole_num;
    public int hole_max_num;
    public int par_num;
    public int hcp_num;

    public double t1_lat;
    public double t1_lng;
    public double t2_lat;
    public double t2_lng;
    public double t3_lat;
    public double t3_lng;
    public double t4_lat;
    public double t4_lng;
    public double t5_lat;
    public double t5_lng;

    public double hole_1_lat;
    public double hole_1_lng;
    public double hole_2_lat;
    public double hole_2_lng;

    public double flag_1_lat;
    public double flag_1_lng;
    public double flag_2_lat;
    public double flag_2_lng;

    public double ip_1_lat;
    public double ip_1_lng;
    public double ip_2_lat;
    public double ip_2_lng;

    public double g_1_front_lat;
    public double g_1_front_lng;
    public double g_1_back_lat;
    public double g_1_back_lng;

    public double g_2_front_lat;
    public double g_2_front_lng;
    public double g_2_back_lat;
    public double g_2_back_lng;

    public double std_lat;
    public double std_lng;
    public double std_t1_lat;
    public double std_t1_lng;
    public double std_3d_lat;
    public double std_3d_lng;
    public int id_golf_round;
    
    /// <summary>
    /// Returns the first nonzero of t1 to t5, falling back to t5 even when it is 0. For example,
    /// with t1_lat 0 and t2_lat 37.5 the result is 37.5. Latitude and longitude are chosen
    /// independently, so the two values can come from different slots if only one coordinate of a
    /// slot is zero.
    /// </summary>
    public double TeeBoxLat => t1_lat != 0 ? t1_lat : t2_lat != 0 ? t2_lat : t3_lat != 0 ? t3_lat : t4_lat != 0 ? t4_lat : t5_lat;
    public double TeeBoxLng => t1_lng != 0 ? t1_lng : t2_lng != 0 ? t2_lng : t3_lng != 0 ? t3_lng : t4_lng != 0 ? t4_lng : t5_lng;
    /// <summary>
    /// Same first-nonzero rule as the tee properties, with slot 1 preferred and slot 2 returned
    /// otherwise, even when it is also 0.
    /// </summary>
    public double HoleLat => hole_1_lat != 0 ? hole_1_lat : hole_2_lat;
    public double HoleLng => hole_1_lng != 0 ? hole_1_lng : hole_2_lng;
    public double FlagLat => flag_1_lat != 0 ? flag_1_lat : flag_2_lat;
    public double FlagLng => flag_1_lng != 0 ? flag_1_lng : flag_2_lng;

    /// <summary>
    /// Unlike the IP getters, this converts the standard point with no zero check, so an unset
    /// point is still passed to LatLngToTM.
    /// </summary>
    public Vector2 GetStandardTM()
    {
        var tm = Utils.LatLngToTM(std_lat, std_lng);
        return new Vector2(tm[0], tm[1]);
    }

    /// <summary>
    /// Returns Vector2.zero only when both coordinates are 0, so callers can test for zero to mean
    /// no IP point. If just one coordinate is 0, the pair is still converted.
    /// </summary>
    public Vector2 GetIP1TM()
    {
        if (ip_1_lat == 0 && ip_1_lng == 0)
        {
            return Vector2.zero;
        }
        var tm = Utils.LatLngToTM(ip_1_lat, ip_1_lng);
        return new Vector2(tm[0], tm[1]);
    }

    public Vector2 GetIP2TM()
    {
        if (ip_2_lat == 0 && ip_2_lng == 0)
        {
            return Vector2.zero;
        }
        var tm = Utils.LatLngToTM(ip_2_lat, ip_2_lng);
        return new Vector2(tm[0], tm[1]);
    }

    public Vector2 GetHoleTM()
    {
        var tm = Utils.LatLngToTM(HoleLat, HoleLng);
        return new Vector2(tm[0], tm[1]);
    }

    public Vector2 GetTeeTM()
    {
        var tm = Utils.LatLngToTM(TeeBoxLat, TeeBoxLng);
        return new Vector2(tm[0], tm[1]);
    }
}

public class DBPalmGolfCourseData
{
    public string game_id;
    public int id_cc_data;
    public string cc_name;
    public int id_course_data;
    public float standard_lat;
    public float standard_lng;
    public int map_version;

    /// <summary>
    /// Only game_id is checked; a course with an empty name or zero ids still counts as valid.
    /// </summary>
    internal bool IsValid()
    {
        return !string.IsNullOrEmpty(game_id);
    }
}
#endregion

/// <summary>
/// Unity singleton that acts as the shared cache and position state for the game. Awake creates the
/// TargetController, while Init and ResetAll clear the stored data between sessions.
/// </summary>
public class GlobalData : Singleton<GlobalData>
{
    internal CustomIntentData _intent_data;
    internal float _last_interaction;
    /// <summary>
    /// Game id to course list. GetCurrentPalmCourseData uses entry 0 for holes 1 to 9 and entry 1
    /// for holes 10 and above.
    /// </summary>
    private Dictionary<string, List<DBPalmGolfCourseData>> _palm_course_data = new Dictionary<string, List<DBPalmGolfCourseData>>();
    /// <summary>
    /// Keyed by id_course_data. Hole numbers inside each list run 1 to 9 per course, which is why
    /// GetCurrentPalmHoleData folds hole numbers above 9.
    /// </summary>
    private Dictionary<int, List<DBPalmGolfHoleData>> _palm_hole_data = new Dictionary<int, List<DBPalmGolfHoleData>>();
    /// <summary>
    /// Loaded 3D maps keyed by course id. AddMap fills this and _palm_mat_skybox together, so both
    /// share the same keys.
    /// </summary>
    private Dictionary<int, GameObject> _palm_map = new Dictionary<int, GameObject>();
    private Dictionary<int, Material> _palm_mat_skybox = new Dictionary<int, Material>();
    /// <summary>
    /// Game id to hole number to 2D texture. Hole numbers are stored as given, without folding to 1
    /// to 9.
    /// </summary>
    private Dictionary<string, Dictionary<int, Texture2D>> _palm_map_texture = new Dictionary<string, Dictionary<int, Texture2D>>();
    /// <summary>
    /// Replaced as a whole by AddChannels. The channel, jo and next-jo lookups below all read this
    /// list.
    /// </summary>
    private List<DBCNPSChannel> _talreto_channels = new List<DBCNPSChannel>();
    internal DBCNPSChannel _cnps_selected_channel;
    private Dictionary<string, List<DBCNPSPlayer>> _talreto_all_playerList = new Dictionary<string, List<DBCNPSPlayer>>();
    /// <summary>
    /// Keys are game_id + "_" + round. For example, game "G1" round 2 is stored under "G1_2".
    /// </summary>
    internal Dictionary<string, List<DBCNPSHole>> _talreto_hole = new Dictionary<string, List<DBCNPSHole>>();
    /// <summary>
    /// Nested as player_id, then game_id, then round, then hole number, with the shot array for
    /// that hole at the innermost level.
    /// </summary>
    internal Dictionary<string, Dictionary<string, Dictionary<int, Dictionary<int, DBCNPSShot[]>>>> _cnps_shots = new Dictionary<string, Dictionary<string, Dictionary<int, Dictionary<int, DBCNPSShot[]>>>>();
    internal TargetController _target_controller;
    internal string _current_player_id;
    internal int _current_hole_no;
    internal int _current_round_no;
    internal int _current_shot_no;
    internal int _current_shot_max;
    internal bool _noti_round_init;
    /// <summary>
    /// Map object to its shadow terrain object. HideAllMap and DestroyAllMap act on these values
    /// alongside the maps.
    /// </summary>
    private Dictionary<GameObject, GameObject> _map_shadow_terrain = new Dictionary<GameObject, GameObject>();
    public DBCNPSShot _last_shot;
    internal int test_hole_max = 18;

    /// <summary>
    /// Returns each distinct ch_code once, in order of first appearance, because GroupBy keeps
    /// source order. Codes A, B, A give [A, B].
    /// </summary>
    internal string[] GetChannelCodes()
    {
        return _talreto_channels.GroupBy(x => x.ch_code).Select(x => x.First()).Select(x => x.ch_code).ToArray();
    }

    /// <summary>
    /// Returns every jo for the code in list order, duplicates included; an unknown code gives an
    /// empty array.
    /// </summary>
    internal string[] GetJo_InChannel(string ch_code)
    {
        return _talreto_channels.Where(x => x.ch_code == ch_code).Select(x => x.jo).ToArray();
    }

    internal int GetChannelCount()
    {
        return _talreto_channels.Count;
    }

    /// <summary>
    /// Indexes the raw channel list, so repeated codes appear at several indices; a v outside 0 to
    /// Count-1 throws ArgumentOutOfRangeException.
    /// </summary>
    internal string GetChannelCode(int v)
    {
        return _talreto_channels[v].ch_code;
    }

    private void Awake()
    {
        _target_controller = new TargetController();
    }

    /// <summary>
    /// After this, _intent_data is null, so GetCurrentPalmCourseData and the other
    /// _intent_data.game_id readers throw until it is set again.
    /// </summary>
    internal void Init()
    {
        _intent_data = null;
        ResetAll();
    }

    /// <summary>
    /// Hides the maps before clearing the dictionaries, because once cleared the objects can no
    /// longer be reached and would stay active. Objects are dropped, not destroyed. The channel
    /// list, _last_shot, _current_shot_max and the shadow terrain entries are left unchanged.
    /// </summary>
    internal void ResetAll()
    {
        HideAllMap();
        _palm_course_data.Clear();
        _palm_hole_data.Clear();
        _palm_map.Clear();
        _palm_mat_skybox.Clear();
        _palm_map_texture.Clear();
        _cnps_selected_channel = null;
        _talreto_all_playerList.Clear();
        _talreto_hole.Clear();
        _cnps_shots.Clear();
        _current_player_id = string.Empty;
        _current_hole_no = 0;
        _current_round_no = 0;
        _current_shot_no = 0;
    }

    /// <summary>
    /// Destroys every stored map, skybox material and shadow object, then clears those three
    /// dictionaries. The Unity null check skips objects that have already been destroyed.
    /// </summary>
    private void DestroyAllMap()
    {
        foreach (var item in _palm_map)
        {
            if (item.Value)
            {
                Destroy(item.Value);
            }
        }

        foreach (var item in _palm_mat_skybox)
        {
            if (item.Value)
            {
                Destroy(item.Value);
            }
        }

        foreach (var item in _map_shadow_terrain)
        {
            if (item.Value)
            {
                Destroy(item.Value);
            }
        }

        _palm_map.Clear();
        _palm_mat_skybox.Clear();
        _map_shadow_terrain.Clear();
    }

    /// <summary>
    /// Copies the array into a new list, so later changes to the array do not reach the cache; a
    /// null array throws ArgumentNullException.
    /// </summary>
    internal void AddChannels(DBCNPSChannel[] channels)
    {
        this._talreto_channels = new List<DBCNPSChannel>(channels);
    }

    /// <summary>
    /// Only deactivates objects and keeps them cached, so they can be shown again with
    /// SetActiveTerrains; entries already destroyed are skipped.
    /// </summary>
    internal void HideAllMap()
    {
        foreach (var item in _palm_map)
        {
            if (item.Value)
            {
                item.Value.SetActive(false);
            }
        }

        foreach (var item in _map_shadow_terrain)
        {
            if (item.Value)
            {
                item.Value.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Toggles the stored maps only; shadow terrain objects are not touched here.
    /// </summary>
    internal void SetActiveTerrains(bool v)
    {
        foreach (var item in _palm_map)
        {
            item.Value.SetActive(v);
        }
    }

    /// <summary>
    /// The current course is chosen by hole number, and holes 10 and up are shifted into that
    /// course's 1 to 9 numbering. For example, hole 12 reads course entry 1 and looks up hole_num
    /// 3. The current course data must exist, and more than one matching hole throws
    /// InvalidOperationException from SingleOrDefault.
    /// </summary>
    internal DBPalmGolfHoleData GetCurrentPalmHoleData()
    {
        var courseData = GetCurrentPalmCourseData();
        if (_palm_hole_data.ContainsKey(courseData.id_course_data))
        {
            var hole_no = _current_hole_no;
            if (hole_no > 9)
            {
                hole_no -= 9;
            }
            return _palm_hole_data[courseData.id_course_data].Where(x => x.hole_num == hole_no).SingleOrDefault();
        }

        return null;
    }

    /// <summary>
    /// Sums the current hole's shot counts for the three channel players and returns true if any
    /// player has at least one shot. A channel must be selected.
    /// </summary>
    internal bool HasCurrentHoleAllShotData()
    {
        var cnt = GetPlayerShots(_cnps_selected_channel.player_id1).Length
            + GetPlayerShots(_cnps_selected_channel.player_id2).Length
            + GetPlayerShots(_cnps_selected_channel.player_id3).Length;
        return !(cnt == 0);
    }

    /// <summary>
    /// Existing arrays for the same player, game, round and hole are replaced, not merged. A player
    /// not yet seen gets the whole nested chain built for this one hole.
    /// </summary>
    internal void AddShot(string player_id, string game_id, int round, int hole_no, DBCNPSShot[] shots)
    {
        // A known player gets the missing game and round keys, so another round's shots are kept.
        if (this._cnps_shots.ContainsKey(player_id))
        {
            if (!this._cnps_shots[player_id].ContainsKey(game_id))
            {
                this._cnps_shots[player_id].Add(game_id, new Dictionary<int, Dictionary<int, DBCNPSShot[]>>());
            }
            if (!this._cnps_shots[player_id][game_id].ContainsKey(round))
            {
                this._cnps_shots[player_id][game_id].Add(round, new Dictionary<int, DBCNPSShot[]>());
            }
            if (this._cnps_shots[player_id].ContainsKey(game_id) && this._cnps_shots[player_id][game_id].ContainsKey(round))
            {
                if (this._cnps_shots[player_id][game_id][round].ContainsKey(hole_no))
                {
                    this._cnps_shots[player_id][game_id][round][hole_no] = shots;
                }
                else
                {
                    this._cnps_shots[player_id][game_id][round].Add(hole_no, shots);
                }
            }
        }
        else
        {
            var holes = new Dictionary<int, DBCNPSShot[]>();
            holes.Add(hole_no, shots);
            var rounds = new Dictionary<int, Dictionary<int, DBCNPSShot[]>>();
            rounds.Add(round, holes);
            var games = new Dictionary<string, Dictionary<int, Dictionary<int, DBCNPSShot[]>>>();
            games.Add(game_id, rounds);
            this._cnps_shots.Add(player_id, games);
        }
    }

    /// <summary>
    /// Follows the same course choice as GetCurrentPalmCourseData, so holes 10 and above return the
    /// second course's map; null when that course has no map.
    /// </summary>
    internal GameObject GetCurrent3DMap()
    {
        var courseData = GetCurrentPalmCourseData();
        if (courseData != null && _palm_map.ContainsKey(courseData.id_course_data))
        {
            return _palm_map[courseData.id_course_data];
        }

        return null;
    }

    /// <summary>
    /// A second call for the same game and hole overwrites the earlier texture.
    /// </summary>
    internal void Add2DMapTexture(string game_id, int hole_no, Texture2D texture)
    {
        if (!_palm_map_texture.ContainsKey(game_id))
        {
            _palm_map_texture.Add(game_id, new Dictionary<int, Texture2D>());
        }

        if (_palm_map_texture[game_id].ContainsKey(hole_no))
        {
            _palm_map_texture[game_id][hole_no] = texture;
        }
        else
        {
            _palm_map_texture[game_id].Add(hole_no, texture);
        }
    }

    /// <summary>
    /// Every failing check returns a new empty array, never null. On a hit, the cached array itself
    /// is returned, so changes a caller makes to it show up in later reads.
    /// </summary>
    internal DBCNPSShot[] GetCurrentShots()
    {
        var player_id = this._current_player_id;
        // With no channel selected the game id is null, and the empty-id check below returns.
        var game_id = this._cnps_selected_channel?.game_id;
        var round = this._current_round_no;
        var hole_no = this._current_hole_no;

        if (string.IsNullOrEmpty(player_id))
        {
            return new DBCNPSShot[0];
        }

        if (string.IsNullOrEmpty(game_id))
        {
            return new DBCNPSShot[0];
        }

        if (this._cnps_shots.ContainsKey(player_id) && this._cnps_shots[player_id].ContainsKey(game_id) && this._cnps_shots[player_id][game_id].ContainsKey(round) && this._cnps_shots[player_id][game_id][round].ContainsKey(hole_no))
        {
            return this._cnps_shots[player_id][game_id][round][hole_no];
        }

        return new DBCNPSShot[0];
    }

    /// <summary>
    /// Uses the selected channel's game and the current round and hole; a null player_id returns an
    /// empty array. A channel must be selected, and a null game_id makes ContainsKey throw
    /// ArgumentNullException.
    /// </summary>
    internal DBCNPSShot[] GetPlayerShots(string player_id)
    {
        if (player_id != null)
        {
            var game_id = this._cnps_selected_channel.game_id;
            var round = this._current_round_no;
            var hole_no = this._current_hole_no;

            if (this._cnps_shots.ContainsKey(player_id) && this._cnps_shots[player_id].ContainsKey(game_id) && this._cnps_shots[player_id][game_id].ContainsKey(round) && this._cnps_shots[player_id][game_id][round].ContainsKey(hole_no))
            {
                return this._cnps_shots[player_id][game_id][round][hole_no];
            }
        }

        return new DBCNPSShot[0];
    }

    /// <summary>
    /// Concatenates holes 1 to 18 in hole order, and shots stored under other hole numbers are left
    /// out. For example, 4 shots on hole 1 and 5 on hole 2 give 9 shots, hole 1 first.
    /// </summary>
    internal DBCNPSShot[] GetPlayerAllShots(string player_id)
    {
        List<DBCNPSShot> ret = new List<DBCNPSShot>();
        if (player_id != null)
        {
            var game_id = this._cnps_selected_channel.game_id;
            var round = this._current_round_no;

            if (this._cnps_shots.ContainsKey(player_id) && this._cnps_shots[player_id].ContainsKey(game_id) && this._cnps_shots[player_id][game_id].ContainsKey(round))
            {
                for (int hole_no = 1; hole_no <= 18; hole_no++)
                {
                    if (this._cnps_shots[player_id][game_id][round].ContainsKey(hole_no))
                    {
                        ret.AddRange(this._cnps_shots[player_id][game_id][round][hole_no]);
                    }
                }
            }
        }

        return ret.ToArray();
    }

    /// <summary>
    /// Returns null rather than throwing when the game or hole is missing.
    /// </summary>
    internal Texture Get2DMapTexture(string game_id, int hole_no)
    {
        if (this._palm_map_texture.ContainsKey(game_id) && _palm_map_texture[game_id].ContainsKey(hole_no))
        {
            return this._palm_map_texture[game_id][hole_no];
        }

        return null;
    }

    /// <summary>
    /// Uses the intent data's game id rather than the selected channel's, together with the raw
    /// current hole number; returns null when no intent data is set.
    /// </summary>
    internal Texture GetCurrent2DMapTexture()
    {
        if (_palm_map_texture != null && _intent_data != null && _palm_map_texture.ContainsKey(_intent_data.game_id) && _palm_map_texture[_intent_data.game_id].ContainsKey(_current_hole_no))
        {
            return _palm_map_texture[_intent_data.game_id][_current_hole_no];
        }

        return null;
    }

    /// <summary>
    /// Takes every key explicitly and does not read the current-position fields; a missing key at
    /// any level gives an empty array.
    /// </summary>
    internal DBCNPSShot[] GetShots(string player_id, string game_id, int round, int hole_no)
    {
        if (_cnps_shots.ContainsKey(player_id) && _cnps_shots[player_id].ContainsKey(game_id)
            && _cnps_shots[player_id][game_id].ContainsKey(round) && _cnps_shots[player_id][game_id][round].ContainsKey(hole_no))
        {
            return _cnps_shots[player_id][game_id][round][hole_no];
        }

        return new DBCNPSShot[0];
    }

    /// <summary>
    /// The first map stored for a course wins, and later calls for that course are ignored. The
    /// skybox is stored with the map and may be null.
    /// </summary>
    internal void AddMap(int course_id, GameObject map, Material mat_skybox)
    {
        if (map == null)
        {
            return;
        }

        if (_palm_map.ContainsKey(course_id))
        {
            return;
        }

        _palm_map.Add(course_id, map);
        _palm_mat_skybox.Add(course_id, mat_skybox);
    }

    /// <summary>
    /// Takes round as a string, so readers must build the same key. GetCurrentCNPSHoles does this
    /// with _current_round_no.ToString().
    /// </summary>
    internal void AddCNPSHole(string game_id, string round, DBCNPSHole data)
    {
        var round_game_id = game_id + "_" + round;
        if (!_talreto_hole.ContainsKey(round_game_id))
        {
            _talreto_hole.Add(round_game_id, new List<DBCNPSHole>());
        }

        // The first hole record for a hole number is kept. Later ones are ignored, which keeps
        // SingleOrDefault in GetTALRETOHoleData from throwing.
        var cnt = _talreto_hole[round_game_id].Where(x => x.hole_no == data.hole_no).Count();
        if (cnt == 0)
        {
            _talreto_hole[round_game_id].Add(data);
        }
    }

    /// <summary>
    /// Looks up hole_no as given, with no folding of numbers above 9; more than one match throws
    /// InvalidOperationException.
    /// </summary>
    internal DBPalmGolfHoleData GetPalmHoleData(int id_course_data, int hole_no)
    {
        if (_palm_hole_data.ContainsKey(id_course_data))
        {
            return _palm_hole_data[id_course_data].Where(x => x.hole_num == hole_no && x.id_course_data == id_course_data).SingleOrDefault();
        }

        return null; ;
    }

    /// <summary>
    /// Replaces any shadow object already linked to the map without destroying it.
    /// </summary>
    internal void SetShadowTerrain(GameObject map, GameObject go)
    {
        if (_map_shadow_terrain.ContainsKey(map))
        {
            _map_shadow_terrain[map] = go;
        }
        else
        {
            _map_shadow_terrain.Add(map, go);
        }
    }

    internal GameObject GetShadowTerrain(GameObject map)
    {
        if (_map_shadow_terrain.ContainsKey(map))
        {
            return _map_shadow_terrain[map];
        }

        return null;
    }

    /// <summary>
    /// Appends without removing duplicates, so adding the same holes twice makes the
    /// SingleOrDefault lookups above throw.
    /// </summary>
    internal void AddPalmHoleData(int course_id, DBPalmGolfHoleData[] holes)
    {
        if (!_palm_hole_data.ContainsKey(course_id))
        {
            _palm_hole_data.Add(course_id, new List<DBPalmGolfHoleData>());
        }

        _palm_hole_data[course_id].AddRange(holes);
    }

    /// <summary>
    /// Returns a new filtered array for the course, or an empty array when the course is unknown.
    /// </summary>
    internal DBPalmGolfHoleData[] GetPalmHoleData(int id_course_data)
    {
        if (_palm_hole_data.ContainsKey(id_course_data))
        {
            return _palm_hole_data[id_course_data].Where(x => x.id_course_data == id_course_data).ToArray();
        }

        return new DBPalmGolfHoleData[0];
    }

    /// <summary>
    /// Always three entries in slot order; empty slots come through as null or empty. A channel
    /// must be selected.
    /// </summary>
    internal string[] GetCurrentPlayerIDs()
    {
        return new string[] { _cnps_selected_channel.player_id1, _cnps_selected_channel.player_id2, _cnps_selected_channel.player_id3 };
    }

    /// <summary>
    /// True only when the game_id + "_" + round key exists and holds at least one hole.
    /// </summary>
    internal bool HasCNPSHole(string game_id, string round)
    {
        var round_game_id = game_id + "_" + round;
        if (_talreto_hole.ContainsKey(round_game_id))
        {
            return (_talreto_hole[round_game_id].Count != 0);
        }

        return false;
    }

    /// <summary>
    /// Returns a 0-based slot index, or -1 when no channel is selected or the player is not in it;
    /// GetPlayerNo below is 1-based and uses 0 for not found.
    /// </summary>
    internal int GetCurrentPlayerNo()
    {
        if (_cnps_selected_channel != null)
        {
            var playerNo = -1;
            if (_cnps_selected_channel.player_id1 == _current_player_id)
            {
                playerNo = 0;
            }
            else if (_cnps_selected_channel.player_id2 == _current_player_id)
            {
                playerNo = 1;
            }
            else if (_cnps_selected_channel.player_id3 == _current_player_id)
            {
                playerNo = 2;
            }
            return playerNo;
        }

        return -1;
    }

    /// <summary>
    /// Falls back to the first non-empty player slot of the selected channel without storing it in
    /// _current_player_id. Logs an error and returns null when nothing is found.
    /// </summary>
    internal string GetCurrentPlayerId()
    {
        if (!string.IsNullOrEmpty(_current_player_id))
        {
            return _current_player_id;
        }

        if (_cnps_selected_channel != null)
        {
            if (!string.IsNullOrEmpty(_cnps_selected_channel.player_id1))
            {
                return _cnps_selected_channel.player_id1;
            }
            else if (!string.IsNullOrEmpty(_cnps_selected_channel.player_id2))
            {
                return _cnps_selected_channel.player_id2;
            }
            else if (!string.IsNullOrEmpty(_cnps_selected_channel.player_id3))
            {
                return _cnps_selected_channel.player_id3;
            }
        }

        Debug.LogError("Player ID is NULL");
        return null;
    }


    /// <summary>
    /// Replaces any earlier list for the game; a null list is stored as given.
    /// </summary>
    internal void AddCNPSPlayers(string game_id, List<DBCNPSPlayer> list)
    {
        if (!_talreto_all_playerList.ContainsKey(game_id))
        {
            _talreto_all_playerList.Add(game_id, null);
        }
        _talreto_all_playerList[game_id] = list;
    }

    /// <summary>
    /// Throws NullReferenceException when _intent_data is unset, and returns null for a game with
    /// no player list.
    /// </summary>
    internal List<DBCNPSPlayer> GetCurrentCNPSPlayers()
    {
        return GetCNPSPlayers(_intent_data.game_id);
    }

    internal List<DBCNPSPlayer> GetCNPSPlayers(string game_id)
    {
        if (!_talreto_all_playerList.ContainsKey(game_id))
        {
            return null;
        }
        return _talreto_all_playerList[game_id];
    }

    internal GameObject GetMap(int course_id)
    {
        if (_palm_map.ContainsKey(course_id))
        {
            return _palm_map[course_id];
        }
        return null;
    }

    internal Material GetSkybox(int course_id)
    {
        if (_palm_mat_skybox.ContainsKey(course_id))
        {
            return _palm_mat_skybox[course_id];
        }
        return null;
    }

    /// <summary>
    /// The round is turned into a string to match the key built by AddCNPSHole. The hole number is
    /// used as stored, with no folding.
    /// </summary>
    internal DBCNPSHole GetCurrentCNPSHoles()
    {
        return GetTALRETOHoleData(_intent_data.game_id, _current_round_no.ToString(), _current_hole_no);
    }

    /// <summary>
    /// SingleOrDefault throws only on duplicate hole numbers, which AddCNPSHole prevents.
    /// </summary>
    internal DBCNPSHole GetTALRETOHoleData(string game_id, string round, int hole_no)
    {
        DBCNPSHole ret = null;
        var round_game_id = game_id + "_" + round;
        if (_talreto_hole.ContainsKey(round_game_id))
        {
            ret = _talreto_hole[round_game_id].Where(x => x.hole_no == hole_no).SingleOrDefault();
        }
        return ret;
    }

    internal DBCNPSShot GetLastShot()
    {
        return _last_shot;
    }

    internal void ClearLastShot()
    {
        _last_shot = null;
    }

    /// <summary>
    /// Counts holes across every game and round key, not only the current one.
    /// </summary>
    internal int GetCNPSHoleCount()
    {
        var ret = 0;
        foreach (var item in _talreto_hole)
        {
            ret += item.Value.Count;
        }
        return ret;
    }

    /// <summary>
    /// Searches only the intent data's game and returns the first player whose id matches.
    /// </summary>
    internal DBCNPSPlayer GetCNPSPlayerData(string player_id)
    {
        if (!string.IsNullOrEmpty(player_id) && _talreto_all_playerList.ContainsKey(_intent_data.game_id))
        {
            var list = _talreto_all_playerList[_intent_data.game_id];
            // Throws if the stored list is null, which AddCNPSPlayers allows.
            foreach (var player in list)
            {
                if (player.player_id == player_id)
                {
                    return player;
                }
            }
        }

        return null;
    }

    internal bool HasPalmCourseData(string game_id)
    {
        return _palm_course_data.ContainsKey(game_id);
    }

    /// <summary>
    /// The first course array stored for a game wins, and later calls for that game are ignored.
    /// </summary>
    internal void AddPalmCourseData(string game_id, DBPalmGolfCourseData[] courses)
    {
        if (_palm_course_data.ContainsKey(game_id))
        {
            return;
        }

        _palm_course_data.Add(game_id, new List<DBPalmGolfCourseData>(courses));
    }

    internal List<DBPalmGolfCourseData> GetPalmCourseData(string game_id)
    {
        if (_palm_course_data.ContainsKey(game_id))
        {
            return _palm_course_data[game_id];
        }
        return null;
    }

    /// <summary>
    /// Returns entry 0 for hole numbers up to 9, including 0, and entry 1 otherwise. Entry 1
    /// requires at least two courses, or ArgumentOutOfRangeException is thrown.
    /// </summary>
    internal DBPalmGolfCourseData GetCurrentPalmCourseData()
    {
        if (_palm_course_data.ContainsKey(_intent_data.game_id))
        {
            return _current_hole_no <= 9 ? _palm_course_data[_intent_data.game_id][0] : _palm_course_data[_intent_data.game_id][1];
        }
        return null;
    }

    /// <summary>
    /// Returns a 1-based slot number, or 0 when the id matches no slot; a null player_id matches
    /// any null slot.
    /// </summary>
    internal int GetPlayerNo(string player_id)
    {
        if (_cnps_selected_channel.player_id1 == player_id)
        {
            return 1;
        }
        if (_cnps_selected_channel.player_id2 == player_id)
        {
            return 2;
        }
        if (_cnps_selected_channel.player_id3 == player_id)
        {
            return 3;
        }
        return 0;
    }

    /// <summary>
    /// Counts distinct players in the shot cache, whatever games, rounds or holes they have.
    /// </summary>
    internal int GetShotPlayerCount()
    {
        return _cnps_shots.Count;
    }

    /// <summary>
    /// Walks the jos of the selected channel's code in list order and returns the one after the
    /// current jo, wrapping to the first. With jos 1, 2, 3 and current 3, the result is 1. If the
    /// current jo is not found, the result is the empty string.
    /// </summary>
    internal string GetNextJo()
    {
        var ret = string.Empty;
        var curJo = _cnps_selected_channel.jo;
        var jos = _talreto_channels.Where(x => x.ch_code == _cnps_selected_channel.ch_code).ToArray();
        for (int i = 0; i < jos.Length; i++)
        {
            if (curJo == jos[i].jo)
            {
                ret = jos.Length > (i + 1) ? jos[i + 1].jo : jos[0].jo;
                break;
            }
        }
        return ret;
    }
}
