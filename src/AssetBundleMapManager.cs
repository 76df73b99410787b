/*
 * Downloads Unity asset bundles over HTTP with BestHTTP and loads terrain prefabs, skybox
 * materials and 2D hole-map textures from them. Bundles are kept in two dictionaries, one for 3D
 * terrain and one for 2D maps, keyed by the id used in their URL, so a later request for the same
 * id reuses the loaded bundle. UnLoadAssets unloads and clears them all. Every load runs as a
 * coroutine and reports through a callback, which gets null when a bundle or asset cannot be had.
 * The bulk methods only fetch bundles or map images, without loading them.
 */
using BestHTTP;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleMapManager : Singleton<AssetBundleMapManager>
{
    bool _loaded_base;
    /// <summary>
    /// Empty as initialized, so CoInit's loop runs zero times and goes straight to the callback.
    /// </summary>
    Uri[] BaseURIs = new Uri[] { };

    /// <summary>
    /// Server root comes from the DATA_SERVER environment variable, else a built-in default; it
    /// must end in a slash, because paths are added by plain string concatenation.
    /// </summary>
    static string data_server => Environment.GetEnvironmentVariable("DATA_SERVER") ?? "http://203.0.113.20/palmgolfdata/";
    /// <summary>
    /// A 3D bundle URL is base_url plus the id, so id "12" gives base_url + "12"; the 2D bundle for
    /// the same id adds "_map".
    /// </summary>
    string base_url => data_server + "lanberix/terrain/Android/";
    List<AssetBundle> _list_base_assets = new List<AssetBundle>();
    Dictionary<string, AssetBundle> _3dmap_bundle = new Dictionary<string, AssetBundle>();
    Dictionary<string, AssetBundle> _2dmap_bundle = new Dictionary<string, AssetBundle>();

    internal void Init(Action callback)
    {
        StartCoroutine(CoInit(callback));
    }

    IEnumerator CoInit(Action callback)
    {
        if (!_loaded_base)
        {
            foreach (Uri uri in BaseURIs)
            {
                yield return DownloadAssetBundle(uri, ProcessAssetBundle);
            }
            // Set only after every download finishes, so a second Init skips the downloads but
            // still runs its callback.
            _loaded_base = true;
        }
        callback();
    }

    /// <summary>
    /// On success it hands the callback either the raw response (downloadOnly) or the AssetBundle
    /// loaded from it. A server error response gives null. An error, abort or timeout starts the
    /// whole request again with the same arguments, and this repeats for as long as those states
    /// recur.
    /// </summary>
    IEnumerator DownloadAssetBundle(Uri url, Action<object> callbackProcess, bool downloadOnly = false)
    {
        bool retry = false;
        HTTPRequest request = (new HTTPRequest(url)).Send();

        // BestHTTP requests can be yielded, so this coroutine resumes only after the request has
        // reached a final state.
        yield return StartCoroutine(request);

        switch (request.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
            if (request.Response.IsSuccess)
            {
                Debug.Log(string.Format("AssetBundle downloaded! Loaded from local cache: {0}",
                                         request.Response.IsFromCache.ToString()));
                if (downloadOnly)
                {
                    callbackProcess(request.Response);
                }
                else
                {
                    bool async_loading = true;
                    if (async_loading)
                    {
                        // The download event is logged only for data fetched over the network, not
                        // for cache hits.
                        if (!request.Response.IsFromCache)
                        {
                            CustomLog.CustomLog_DownLoad_3DMap();
                        }
                        AssetBundleCreateRequest async = AssetBundle.LoadFromMemoryAsync(request.Response.Data);
                        yield return async;

                        // assetBundle is null when the bytes are not a valid bundle, so callers
                        // must handle a null result.
                        callbackProcess(async.assetBundle);
                    }
                    else
                    {
                        AssetBundle bundle = AssetBundle.LoadFromMemory(request.Response.Data);
                        callbackProcess(bundle);
                    }
                }
            }
            else    // Something went wrong
            {
                Debug.LogWarning(string.Format(
                    "Request finished Successfully, but the server sent an error. Status Code: {0}-{1} Message: {2}\nURL : {3}",
                    request.Response.StatusCode,
                    request.Response.Message,
                    request.Response.DataAsText,
                    url));
                // 서버의 오류 응답은 다시 요청하지 않고 번들 없이 넘긴다.
                callbackProcess(null);
            }
            break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
            Debug.LogError("Request Finished with Error! " + (request.Exception != null ? (request.Exception.Message + "\n" + request.Exception.StackTrace) : "No Exception"));
            retry = true;
            break;

            // The request aborted, initiated by the user.
            case HTTPRequestStates.Aborted:
            Debug.LogWarning("Request Aborted!");
            retry = true;
            break;

            // Ceonnecting to the server is timed out.
            case HTTPRequestStates.ConnectionTimedOut:
            Debug.LogError("Connection Timed Out!");
            retry = true;
            break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
            Debug.LogError("Processing the request Timed Out!");
            retry = true;
            break;
        }

        if (retry)
        {
            // Yielded as a nested coroutine, so the outer caller keeps waiting until a retry
            // finally ends in Finished.
            yield return DownloadAssetBundle(url, callbackProcess, downloadOnly);
        }
    }

    void ProcessAssetBundle(object bundle)
    {
        // Null and non-bundle results are dropped, so the base list holds only loaded bundles.
        if (bundle == null) return;

        if (!(bundle is AssetBundle)) return;

        _list_base_assets.Add(bundle as AssetBundle);
    }

    /// <summary>
    /// Unload(true) also destroys objects already loaded from each bundle; the collections are then
    /// cleared, so later requests download again.
    /// </summary>
    void UnLoadAssets()
    {
        foreach (AssetBundle a in _list_base_assets)
        {
            a.Unload(true);
        }
        _list_base_assets.Clear();

        foreach (KeyValuePair<string, AssetBundle> a in _3dmap_bundle)
        {
            a.Value.Unload(true);
        }
        _3dmap_bundle.Clear();

        foreach (KeyValuePair<string, AssetBundle> a in _2dmap_bundle)
        {
            a.Value.Unload(true);
        }
        _2dmap_bundle.Clear();
    }

    internal void LoadTerrain(string cc_id, string course_id, Action<GameObject, Material> callback)
    {
        // The download result is stored even when it is null, so a later call for the same id
        // finds the key and reports null without downloading again.
        if (_3dmap_bundle != null && _3dmap_bundle.ContainsKey(cc_id))
        {
            StartCoroutine(LoadAsyncMap(_3dmap_bundle[cc_id], cc_id, course_id, callback));
        }
        else
        {
            StartCoroutine(
                DownloadAssetBundle(new Uri(base_url + cc_id), (object bundle) =>
                {
                    _3dmap_bundle[cc_id] = bundle as AssetBundle;
                    StartCoroutine(LoadAsyncMap(_3dmap_bundle[cc_id], cc_id, course_id, callback));
                })
            );
        }
    }

    /// <summary>
    /// Loads the prefab named by mapID, instantiates it and renames it "terrain", then loads
    /// "{ccid}_skybox.mat", so ccid "12" gives "12_skybox.mat". A missing terrain reports (null,
    /// null) at once, while a missing skybox still returns the terrain with a null material.
    /// </summary>
    IEnumerator LoadAsyncMap(AssetBundle bundle, string ccid, string mapID, Action<GameObject, Material> callback)
    {
        if (bundle == null)
        {
            callback(null, null);
            yield break;
        }

        GameObject goMap;
        {
            AssetBundleRequest asyncAsset = bundle.LoadAssetAsync<GameObject>(mapID);

            yield return asyncAsset;

            if (asyncAsset.asset == null)
            {
                Debug.LogError("asyncAsset.asset is null");
                callback(null, null);
                yield break;
            }
            goMap = Instantiate(asyncAsset.asset as GameObject);

            goMap.name = "terrain";
        }

        Material matSkybox;
        {
            string asset_name = string.Format("{0}_skybox.mat", ccid);
            AssetBundleRequest asyncAsset = bundle.LoadAssetAsync<Material>(asset_name);

            yield return asyncAsset;

            if (asyncAsset.asset == null)
            {
                Debug.LogError("asyncAsset.asset is null");
            }
            // Instantiate gives a copy, so edits to the skybox leave the bundle's own material
            // untouched.
            matSkybox = asyncAsset.asset == null ? null : Instantiate(asyncAsset.asset) as Material;
        }

        if (callback != null)
        {
            callback(goMap, matSkybox);
        }
    }

    internal void Load2DMapAssetBundle(string cc_id, string course_id, string hole_no, bool downloading, Action<Texture2D> callback)
    {
        // When the bundle is not cached and downloading is false, nothing is started and the
        // callback is never called.
        if (_2dmap_bundle != null && _2dmap_bundle.ContainsKey(cc_id))
        {
            StartCoroutine(LoadAsyncMap2D(_2dmap_bundle[cc_id], cc_id, course_id, hole_no, callback));
        }
        else if (downloading)
        {
            StartCoroutine(
                DownloadAssetBundle(new Uri(base_url + cc_id + "_map"), (object bundle) =>
                {
                    _2dmap_bundle[cc_id] = bundle as AssetBundle;
                    StartCoroutine(LoadAsyncMap2D(_2dmap_bundle[cc_id], cc_id, course_id, hole_no, callback));
                })
            );
        }
    }

    IEnumerator LoadAsyncMap2D(AssetBundle bundle, string cc_id, string course_id, string hole_no, Action<Texture2D> callback)
    {
        // Example: cc_id "12", course "3", hole "5" gives "assets/12_map/3/5.jpg"; the Contains
        // check reports null without starting a load.
        string asset_name = string.Format("assets/{0}_map/{1}/{2}.jpg", cc_id, course_id, hole_no);

        if (bundle == null || !bundle.Contains(asset_name))
        {
            Debug.LogError(asset_name + " not exist");
            if (callback != null)
            {
                callback(null);
            }
        }
        else
        {
            AssetBundleRequest asyncAsset = bundle.LoadAssetAsync<Texture2D>(asset_name);
            yield return asyncAsset;

            if (asyncAsset.asset == null)
            {
                Debug.LogError("asyncAsset.asset is null");
            }

            // Null when the asset failed to load, and the callback is still called with it.
            var texture = asyncAsset.asset as Texture2D;
            if (callback != null)
            {
                callback(texture);
            }
        }
    }

    #region 3Dmap


    internal void DownloadAll3DMap(List<DBPalmGolfCourseData> data, Action callbackFinish)
    {
        StartCoroutine(CODownloadingAll3DMap(data, callbackFinish));
    }

    /// <summary>
    /// Downloads each course bundle one after another with downloadOnly set and an empty callback,
    /// so nothing is loaded or stored in _3dmap_bundle; callbackFinish runs only after every
    /// download, including retries.
    /// </summary>
    IEnumerator CODownloadingAll3DMap(List<DBPalmGolfCourseData> data, Action callbackFinish)
    {

        foreach (DBPalmGolfCourseData cc in data)
        {
            string cc_id = cc.id_cc_data.ToString();
            yield return DownloadAssetBundle(new Uri(base_url + cc_id), (object bundle) => {  }, true);
        }

        callbackFinish();
    }

    #endregion


    #region 2dmap

    internal void DownloadAll2DMap(string courseID, Action callbackFinish)
    {
        StartCoroutine(CODownloadingAll2DMap(courseID, callbackFinish));
    }

    IEnumerator CODownloadingAll2DMap(string courseID, Action callbackFinish)
    {
        // Holes "1" to "9" are fetched in order with no texture and no callback.
        const int max_holes = 9;
        for (int hole = 1; hole <= max_holes; ++hole)
        {
            yield return LoadMap2D(courseID, hole.ToString(), false, null);
        }

        callbackFinish();
    }

    /// <summary>
    /// Fetches a hole image straight from "lanberix/map/{course}/{hole}.jpg" instead of a bundle;
    /// the request callback sets the done and retry flags that the coroutine waits on.
    /// </summary>
    internal IEnumerator LoadMap2D(string courseID, string holeID, bool make_texture, Action<Texture2D> callback)
    {
        bool retry = false;
        bool done = false;
        Texture2D texture = null;
        string url = string.Format(data_server + "lanberix/map/{0}/{1}.jpg", courseID, holeID);
        HTTPRequest req = new HTTPRequest(new System.Uri(url), ((request, response) =>
         {
             // The 2D download event is logged only for a real network response, not for a missing
             // or cached one.
             if (response == null || response.IsFromCache) { }
             else { CustomLog.CustomLog_DownLoad_2DMap(); }

             if (response != null && response.IsSuccess)
             {
                 if (make_texture)
                 {
                     // A 0x0 texture is created first; LoadImage then resizes it to the decoded
                     // image.
                     texture = new Texture2D(0, 0);
                     texture.LoadImage(response.Data);
                 }
             }
             else
             {
                 // 연결 오류(응답 없음)만 다시 요청한다. 서버의 오류 응답은 텍스쳐 없이 끝난다.
                 retry = response == null;
             }
             done = true;
         }));

        req.Send();

        // WaitUntil checks the flag once per frame until the response callback has run.
        yield return new WaitUntil(() => done == true);
        if (retry)
        {
            yield return LoadMap2D(courseID, holeID, make_texture, callback);
        }
        else if (callback != null)
        {
            // The texture is null when make_texture is false or when the server answered with an
            // error.
            callback(texture);
        }
    }

    /// <summary>
    /// Makes one attempt with no retry, and the callback always runs after the response. A failed
    /// decode gives null, and a missing or error response leaves the empty 0x0 texture created
    /// here.
    /// </summary>
    internal IEnumerator LoadPlayerPic(string player_id, string url, Action<Texture2D> callback)
    {
        bool done = false;
        Texture2D texture = new Texture2D(0, 0);
        bool loaded = false;
        if (!loaded)
        {
            new HTTPRequest(new Uri(url), (request, response) =>
            {
                if (response != null && response.IsSuccess)
                {
                    loaded = texture.LoadImage(response.Data);
                    if (!loaded)
                    {
                        Debug.LogError("player texture load fail");
                        texture = null;
                    }

                    // A decoded image of exactly 8x8 is also treated as a failed load.
                    if (texture != null && texture.width == 8 && texture.height == 8)
                    {
                        texture = null;
                        Debug.LogError("player texture load fail");
                    }
                }

                done = true;
            }).Send();

        }

        yield return new WaitUntil(() => done == true);
        callback(texture);
    }
    #endregion
}
