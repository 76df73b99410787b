/*
 * Sends queries to a PHP backend and turns the JSON replies into typed record arrays. Each getter
 * builds a field dictionary. Post serializes it with JsonFx into one form field named p, sends it
 * with BestHTTP to the path named by the command, and calls the success callback with the body
 * text, or the failure callback on any error state. The getters deserialize that text; if that
 * throws, they show a popup and send the same request again once the popup is answered.
 * IsAllTaskDone reports whether BestHTTP has no queued requests and no open connections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using JsonFx.Json;

public class WebController : Singleton<WebController>
{
    /// <summary>
    /// Server root comes from the LIVE_SERVER environment variable, else a built-in default;
    /// commands are added to it by plain concatenation.
    /// </summary>
    static string live_server => Environment.GetEnvironmentVariable("LIVE_SERVER") ?? "http://203.0.113.10/palmgolf/";

    void Awake()
    {
    }

    IEnumerator Post(Dictionary<string, object> data, string cmd, Action<string> callbackSuccess, Action callbackFail = null)
    {
        // Without a success callback the request is skipped and the failure callback is not called
        // either.
        if (callbackSuccess == null)
        {
            Debug.LogError("not defined callbacks.");
            yield break;
        }

        if (data == null || data.Count == 0)
        {
            Debug.LogError("data is null");
            if (callbackFail != null)
            {
                callbackFail();
            }

            yield break;
        }

        string json = JsonWriter.Serialize(data);
        HTTPRequest request = new HTTPRequest(new Uri(live_server + cmd), HTTPMethods.Post);
        request.AddField("p", json);
        request.Send();
        // Yielding the request coroutine waits until BestHTTP reaches a final state.
        yield return StartCoroutine(request);

        switch (request.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
            if (request.Response.IsSuccess)
            {
                // Only the first 256 characters go to the debug output; the callback still gets
                // the full body.
                if (request.Response.DataAsText.Length > 256)
                {
                    Singleton<UIManager>.Instance.InsertDebugMessage(request.Response.DataAsText.Substring(0, 256));
                }
                else
                {
                    Singleton<UIManager>.Instance.InsertDebugMessage(request.Response.DataAsText);
                }
                callbackSuccess(request.Response.DataAsText);
            }
            else    // Something went wrong
            {
                // A non-success status goes to callbackFail with no retry; only deserialize
                // failures in the getters send the request again.
                Debug.LogWarning(string.Format(
                    "Request finished Successfully, but the server sent an error. Status Code: {0}-{1} Message: {2}",
                    request.Response.StatusCode,
                    request.Response.Message,
                    request.Response.DataAsText));
                if (callbackFail != null)
                {
                    callbackFail();
                }
            }
            break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
            Debug.LogError("Request Finished with Error! " + (request.Exception != null ? (request.Exception.Message + "\n" + request.Exception.StackTrace) : "No Exception"));
            if (callbackFail != null)
            {
                callbackFail();
            }
            break;

            // The request aborted, initiated by the user.
            case HTTPRequestStates.Aborted:
            Debug.LogWarning("Request Aborted!");
            if (callbackFail != null)
            {
                callbackFail();
            }
            break;

            // Ceonnecting to the server is timed out.
            case HTTPRequestStates.ConnectionTimedOut:
            Debug.LogError("Connection Timed Out!");
            if (callbackFail != null)
            {
                callbackFail();
            }
            break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
            Debug.LogError("Processing the request Timed Out!");
            if (callbackFail != null)
            {
                callbackFail();
            }
            break;
        }
    }

    internal bool IsAllTaskDone()
    {
        BestHTTP.Statistics.GeneralStatistics stats = BestHTTP.HTTPManager.GetGeneralStatistics(BestHTTP.Statistics.StatisticsQueryFlags.All);
        // Counts all BestHTTP traffic, including asset downloads from AssetBundleMapManager, not
        // just the requests sent by Post.
        return (stats.RequestsInQueue == 0 && stats.ActiveConnections == 0);
    }


    internal void GetPalmGolfHoleData(int course_id, Action<DBPalmGolfHoleData[]> callbackSuccess, Action callbackFail = null)
    {
        Dictionary<string, object> fields = new Dictionary<string, object>();
        fields.Add("course_id", course_id);

        StartCoroutine(Post(fields, "get_hole_data.php", delegate (string data)
       {
           // The try also wraps callbackSuccess, so an exception thrown by the caller's own
           // handler also shows the popup and sends the request again.
           try
           {
               callbackSuccess(JsonReader.Deserialize<DBPalmGolfHoleData[]>(data));
           }
           catch
           {
               Singleton<UIManager>.Instance.PopupMessage("오류가 발생하였습니다.(hole)", resultAction: delegate (bool ok)
               {
                   // Retries whichever button was pressed, since the ok flag is ignored; each
                   // retry also reuses the same callbacks.
                   GetPalmGolfHoleData(course_id, callbackSuccess, callbackFail);
               });
           }
       },
        callbackFail));
    }

    internal void GetPalmCourseData(string game_id, Action<DBPalmGolfCourseData[]> callbackSuccess, Action callbackFail = null)
    {
        Dictionary<string, object> fields = new Dictionary<string, object>();
        fields.Add("game_id", game_id);

        StartCoroutine(Post(fields, "get_course_data_by_game_id.php", delegate (string data)
         {
             try
             {
                 callbackSuccess(JsonReader.Deserialize<DBPalmGolfCourseData[]>(data));
             }
             catch
             {
                 Singleton<UIManager>.Instance.PopupMessage("오류가 발생하였습니다.(course)", resultAction: delegate (bool ok)
                 {
                     GetPalmCourseData(game_id, callbackSuccess, callbackFail);
                 });
             }
         },
        callbackFail));
    }

    internal void GetCNPSChannelData(string game_id, int round, Action<DBCNPSChannel[]> callbackSuccess, Action callbackFail = null)
    {
        Dictionary<string, object> fields = new Dictionary<string, object>();
        fields.Add("game_id", game_id);
        // Round -1 is sent as "f", matching how AppManager parses ROUND, and any other round as
        // decimal text, so 2 gives "2".
        fields.Add("round", (round == -1) ? ("f") : round.ToString());

        StartCoroutine(Post(fields, "LORVALOR/get_channel_data.php", delegate (string data)
      {
          try
          {
              callbackSuccess(JsonReader.Deserialize<DBCNPSChannel[]>(data));
          }
          catch (Exception e)
          {
              // Unlike the other getters, this one logs the raw body and the exception before
              // showing the popup.
              Debug.Log(data);
              Debug.LogException(e);
              Singleton<UIManager>.Instance.PopupMessage("오류가 발생하였습니다.(channel)", resultAction: delegate (bool ok)
              {
                  GetCNPSChannelData(game_id, round, callbackSuccess, callbackFail);
              });
          }
      },
      callbackFail));
    }

    internal void GetCNPSGameData(string year, Action<DBCNPSGame[]> callbackSuccess, Action callbackFail = null)
    {
        Dictionary<string, object> fields = new Dictionary<string, object>();
        fields.Add("year", year);

        StartCoroutine(Post(fields, "LORVALOR/get_game_data.php", delegate (string data)
       {
           try
           {
               callbackSuccess(JsonReader.Deserialize<DBCNPSGame[]>(data));
           }
           catch
           {
               Singleton<UIManager>.Instance.PopupMessage("오류가 발생하였습니다.(game)", resultAction: delegate (bool ok)
               {
                   GetCNPSGameData(year, callbackSuccess, callbackFail);
               });
           }
       },
      callbackFail));
    }

    internal void GetCNPSHoleData(string game, int round, int hole, Action<DBCNPSHole[]> callbackSuccess, Action callbackFail = null)
    {
        Dictionary<string, object> fields = new Dictionary<string, object>();
        fields.Add("game", game);
        // Round and hole are passed as numbers here, with no "f" mapping for -1.
        fields.Add("round", round);
        fields.Add("hole", hole);

        StartCoroutine(Post(fields, "LORVALOR/get_hole_data.php", delegate (string data)
       {
           try
           {
               callbackSuccess(JsonReader.Deserialize<DBCNPSHole[]>(data));
           }
           catch
           {
               Singleton<UIManager>.Instance.PopupMessage("오류가 발생하였습니다.(hole2)", resultAction: delegate (bool ok)
               {
                   GetCNPSHoleData(game, round, hole, callbackSuccess, callbackFail);
               });
           }
       },
      callbackFail));
    }

    internal void GetCNPSPlayerData(string game, Action<DBCNPSPlayer[]> callbackSuccess, Action callbackFail = null)
    {
        Dictionary<string, object> fields = new Dictionary<string, object>();
        fields.Add("game", game);

        StartCoroutine(Post(fields, "LORVALOR/get_player_data.php", delegate (string data)
        {
            try
            {
                callbackSuccess(JsonReader.Deserialize<DBCNPSPlayer[]>(data));
            }
            catch
            {
                Singleton<UIManager>.Instance.PopupMessage("오류가 발생하였습니다.(player)", resultAction: delegate (bool ok)
                {
                    GetCNPSPlayerData(game, callbackSuccess, callbackFail);
                });
            }
        },
      callbackFail));
    }

    internal void GetCNPSShotData(string game, string player, int round, int hole, Action<DBCNPSShot[]> callbackSuccess, Action callbackFail = null)
    {
        Dictionary<string, object> fields = new Dictionary<string, object>();
        fields.Add("game", game);
        fields.Add("player", player);
        fields.Add("round", round);
        fields.Add("hole", hole);

        StartCoroutine(Post(fields, "LORVALOR/get_shot_data.php", delegate (string data)
      {
          try
          {
              callbackSuccess(JsonReader.Deserialize<DBCNPSShot[]>(data));
          }
          catch
          {
              // This popup has no suffix naming the data kind, unlike the other getters.
              Singleton<UIManager>.Instance.PopupMessage("오류가 발생하였습니다.", resultAction: delegate (bool ok)
              {
                  GetCNPSShotData(game, player, round, hole, callbackSuccess, callbackFail);
              });
          }
      },
      callbackFail));
    }
}
