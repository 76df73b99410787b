/*
 * Debug panel that edits launch parameters, saves them in PlayerPrefs and broadcasts them as
 * intent data. It also queries player and shot rows from the web layer and logs each result as a
 * new line in a scroll view. Start restores the field values and every run saves them again; the
 * preset buttons overwrite the fields and then run. The game and player strings carry state
 * between the two query buttons, so the shot query does nothing until a player query has filled
 * player.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using VectorLine = Vectrosity.VectorLine;

public class Panel_Debug : MonoBehaviour
{
    //---------------------------------------------------------
    // Fields
    //---------------------------------------------------------
    [SerializeField] Text _text_message;
    [SerializeField] ScrollRect _scrollrect;
    [SerializeField] InputField _input_ch_code;
    [SerializeField] InputField _input_game_id;
    [SerializeField] InputField _input_graphic_type;
    [SerializeField] InputField _input_replay_type;
    [SerializeField] InputField _input_round;

    /// <summary>
    /// Game id used by the web queries; it starts as the restored field value and is replaced by
    /// each run and by the first row of a player query.
    /// </summary>
    String game;
    /// <summary>
    /// Player id taken from the first row of a player query; nothing here clears it, so once set,
    /// later player queries leave game and player unchanged.
    /// </summary>
    String player;

    //---------------------------------------------------------
    // Unity Methods
    //---------------------------------------------------------
    void Awake()
    {
        // The text component is the template cloned for each log line, so it is cleared here to
        // keep the template itself blank.
        _text_message.text = String.Empty;
    }

    void Start()
    {
        // Each key is the field name plus .text; the second argument is used when nothing has been
        // saved yet, as on first launch.
        _input_ch_code.text = PlayerPrefs.GetString("_input_ch_code.text", "");
        _input_replay_type.text = PlayerPrefs.GetString("_input_replay_type.text", "1");
        _input_graphic_type.text = PlayerPrefs.GetString("_input_graphic_type.text", "0");
        _input_game_id.text = PlayerPrefs.GetString("_input_game_id.text", "2018040005");
        _input_round.text = PlayerPrefs.GetString("_input_round.text", "1");
        game = _input_game_id.text;
    }

    //---------------------------------------------------------
    // Public Methods
    //---------------------------------------------------------
    public void InsertMessage(String text)
    {
        // Clones the template rather than writing into it, so each message becomes its own line in
        // the scroll content.
        GameObject t = GameObject.Instantiate(_text_message.gameObject);
        t.transform.SetParent(_scrollrect.content);
        // Reparenting keeps the clone's world scale by default, which under a scaled canvas is not
        // one, so the local scale is reset.
        t.transform.localScale = Vector3.one;

        t.GetComponent<Text>().text = text;

        // Rebuilding the layout and canvases now makes the content height include the new line
        // before scrolling; otherwise the position below would apply to the old height.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollrect.content);
        Canvas.ForceUpdateCanvases();

        // Zero is the bottom of the vertical range, so the newest line is in view.
        _scrollrect.verticalNormalizedPosition = 0.0f;
    }

    public void OnClick_Run()
    {
        var data = new CustomIntentData();
        data.ch_code = _input_ch_code.text;
        // Convert.ToInt32 throws on empty or non-numeric text, which ends the run before anything
        // is saved or broadcast.
        data.replay_type = Convert.ToInt32(_input_replay_type.text);
        data.graphic_type = Convert.ToInt32(_input_graphic_type.text);
        // The one graphic type field feeds both graphic_type and custom_graphic_type.
        data.custom_graphic_type = Convert.ToInt32(_input_graphic_type.text);
        data.game_id = _input_game_id.text;
        game = data.game_id;
        // The letter f selects round -1; any other text must parse as an integer, so "3" gives
        // round 3 and custom_round 3.
        if (_input_round.text == "f")
        {
            data.round = -1;
        }
        else
        {
            data.round = Convert.ToInt32(_input_round.text);
        }
        data.custom_round = data.round;

        // Values are saved only after every field has parsed, so the next Start restores the last
        // run that reached this point.
        PlayerPrefs.SetString("_input_ch_code.text", _input_ch_code.text);
        PlayerPrefs.SetString("_input_replay_type.text", _input_replay_type.text);
        PlayerPrefs.SetString("_input_graphic_type.text", _input_graphic_type.text);
        PlayerPrefs.SetString("_input_game_id.text", _input_game_id.text);
        PlayerPrefs.SetString("_input_round.text", _input_round.text);
        PlayerPrefs.Save();

        ObserverSystem.Handler.Broadcast(new ObserverSystem.Msg.OnReceivedIntentData(data, SceneState.None));
    }

    /// <summary>
    /// Preset that writes fixed values into the fields and runs them, so they also become the saved
    /// defaults for the next start; Button2 differs only in graphic type 0.
    /// </summary>
    public void OnClick_Button1()
    {
        _input_replay_type.text = "1";
        _input_graphic_type.text = "1";
        _input_game_id.text = "2018040005";
        _input_round.text = "1";
        _input_ch_code.text = "";

        OnClick_Run();
    }

    public void OnClick_Button2()
    {
        _input_replay_type.text = "1";
        _input_graphic_type.text = "0";
        _input_game_id.text = "2018040005";
        _input_round.text = "1";
        _input_ch_code.text = "";

        OnClick_Run();
    }

    public void OnClick_Button3()
    {
        // Closes the app with code 100; the home button in Panel_HUD uses ErrorCode.UserExit (1).
        AppManager.Instance.AppClose(100);
    }

    public void OnClick_Button4()
    {
        InsertMessage("Button4");
        // Uses the game id field's value, set at start and by OnClick_Run.
        if (!String.IsNullOrEmpty(game))
        {
            // The lambda runs when the web call reports back; null rows are logged as "0 row.".
            WebController.Instance.GetCNPSPlayerData(game, (DBCNPSPlayer[] rows) =>
            {
                if (rows != null)
                {
                    foreach (var row in rows)
                    {
                        // Only the first row seen while player is empty takes effect, setting both
                        // game and player; the same check skips every later row.
                        if (String.IsNullOrEmpty(player))
                        {
                            game = row.game_id;
                            player = row.player_id;
                        }
                    }
                }
                if (rows != null)
                {
                    InsertMessage(rows.Length + " rows.");
                }
                else
                {
                    InsertMessage("0 row.");
                }
            }, null);
        }
    }

    public void OnClick_Button5()
    {
        InsertMessage("Button5");
        if (!String.IsNullOrEmpty(game) && !String.IsNullOrEmpty(player))
        {
            // Needs a player from an earlier Button4 query; without one the click only logs
            // "Button5". The two 1 arguments are passed as they stand.
            WebController.Instance.GetCNPSShotData(game, player, 1, 1, (DBCNPSShot[] rows) =>
            {
                if (rows != null)
                {
                    InsertMessage(rows.Length + " rows.");
                }
                else
                {
                    InsertMessage("0 row.");
                }
            }, null);
        }
    }

    public void OnClick_Close()
    {
        // Hides the panel without destroying it, so logged lines and field values are still there
        // when it is shown again.
        gameObject.SetActive(false);
    }
}
