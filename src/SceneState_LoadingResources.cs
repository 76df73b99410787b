/*
 * Runs the loading step of the scene state machine. Enter checks that course, hole, CNPS hole and
 * player data exist; on the first gap it returns to Init and closes the app with a matching error
 * code, and otherwise starts COLoading. The coroutine loads, in order, the 2D hole texture (2D
 * mode only), the selected channel's player pictures, and the 3D terrain and skybox (3D mode
 * only), with the 2D and 3D loads each behind a one-time download notice remembered in
 * PlayerPrefs. Loaded maps and textures are cached in GlobalData for reuse. Once WebController
 * reports all tasks done and the mode's flags are set, it moves to SceneState.Enter.
 */
using DG.Tweening;
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

public class SceneState_LoadingResources : FSMState<SceneState>
{
    public SceneState_LoadingResources()
    {
    }

    public override void Enter(params object[] parameters)
    {
        // Hides every UI panel and destroys this state's child objects before validating, so
        // nothing from a previous run stays visible.
        UIManager.Instance.HideAll();
        DestroyAllChild();

        // Each check changes to Init before asking AppManager to close with its own error code,
        // then returns so COLoading never starts with missing data.
        if (GlobalData.Instance.GetCurrentPalmCourseData() == null)
        {
            pFsm.ChangeState(SceneState.Init, true);
            AppManager.Instance.AppClose(ErrorCode.PALM_NoCourseData);
            return;
        }

        if (GlobalData.Instance.GetCurrentPalmHoleData() == null)
        {
            pFsm.ChangeState(SceneState.Init, true);
            AppManager.Instance.AppClose(ErrorCode.PALM_NoHoleData);
            return;
        }

        if (GlobalData.Instance.GetCNPSHoleCount() == 0)
        {
            pFsm.ChangeState(SceneState.Init, true);
            AppManager.Instance.AppClose(ErrorCode.CNPS_NoHoleData);
            return;
        }

        if (GlobalData.Instance.GetCurrentCNPSHoles() == null)
        {
            // Unlike the other checks, this one also resets the round number to 1 before closing.
            GlobalData.Instance._current_round_no = 1;
            pFsm.ChangeState(SceneState.Init, true);
            AppManager.Instance.AppClose(ErrorCode.CNPS_NoHoleData);
            return;
        }

        if (GlobalData.Instance.GetCurrentCNPSPlayers() == null)
        {
            pFsm.ChangeState(SceneState.Init, true);
            AppManager.Instance.AppClose(ErrorCode.CNPS_NoPlayerData);
            return;
        }

        // Counts the UI root's active children. If HideAll left none showing, Panel_Init is shown
        // while loading runs.
        int active = 0;
        foreach(Transform t in UIManager.Instance.RectTransform)
        {
            if (t.gameObject.activeInHierarchy)
            {
                active++;
            }
        }
        if (active == 0)
        {
            UIManager.Instance.ShowPanel("Panel_Init");
        }

        StartCoroutine(COLoading());
    }

    private void DestroyAllChild()
    {
        // Unity defers Destroy to the end of the frame, so removing children while enumerating
        // them does not disturb the loop.
        foreach (Transform t in transform)
        {
            UnityEngine.Object.Destroy(t.gameObject);
        }
    }

    private IEnumerator COLoading()
    {
        CustomIntentData request = GlobalData.Instance._intent_data;
        DBPalmGolfCourseData current_course_data = GlobalData.Instance.GetCurrentPalmCourseData();

        int course_id = current_course_data.id_course_data;
        int cc_id = current_course_data.id_cc_data;

        // Each flag is set once its part is ready or not needed; the final wait checks the pair
        // for the current mode.
        bool finish_loading_2d = false;
        bool finish_loading_player = false;
        bool finish_loading_3d = false;
        
        if(request.Is3D())
        {
            // 3D mode skips the 2D map entirely.
            finish_loading_2d = true;
        }

        Panel_Map2D panel = UIManager.Instance.GetPanel("Panel_MapLoading2D").GetComponent<Panel_Map2D>();
        panel.SetTitle("이미지 데이터를 체크하고 있습니다.");

        if (request.Is3D())
        {
            // A 3D map already cached is shown at once instead of the loading panel.
            if (GlobalData.Instance.GetCurrent3DMap() != null)
            {
                panel.gameObject.SetActive(false);
                GlobalData.Instance.GetCurrent3DMap().SetActive(true);
            }
            else
            {
                panel.gameObject.SetActive(true);
            }
        }
        else
        {
            panel.gameObject.SetActive(false);
            UIManager.Instance.ShowPanel("Panel_Init");
        }


        List<DBPalmGolfCourseData> course_data_all = GlobalData.Instance.GetPalmCourseData(request.game_id);

        if (!request.Is3D())
        {
            // The notice appears only until the user dismisses it once, after which the key is
            // saved as 1. The callback ignores isYes, so any answer continues.
            if(PlayerPrefs.GetInt("DOWNLOAD_2D", 0) == 0)
            {
                bool popup_check = false;
                UIManager.Instance.PopupMessage(
                            "코스입체중계 서비스를 위해 2D맵 코스 데이터 다운로드 및 설치가 진행됩니다.",
                            EMessageBoxType.OK,
                            new Action<bool>((isYes) =>
                            {
                                PlayerPrefs.SetInt("DOWNLOAD_2D", 1);
                                PlayerPrefs.Save();
                                popup_check = true;
                            })
                );

                yield return new WaitUntil(() => popup_check == true);
            }
            panel.SetTitle("2D 지도를 불러오고 있습니다.");

            int hole_no = GlobalData.Instance._current_hole_no;
            // Holes 10 to 18 map to bundle names 1 to 9, so hole 12 loads hole 3. The texture
            // cache key still uses the unmapped hole number.
            if (hole_no > 9)
            {
                hole_no -= 9;
            }

            if (request.Is3D() && GlobalData.Instance.GetMap(course_id) != null)
            {
                finish_loading_2d = true;
            }
            else if (GlobalData.Instance.Get2DMapTexture(GlobalData.Instance._intent_data.game_id, GlobalData.Instance._current_hole_no) == null)
            {
                // Loads the hole texture and stores it under game id and hole number; the second
                // lookup avoids adding a duplicate if one appeared during the load. A null texture
                // returns to Init and closes the app, but the flag is still set so the wait below
                // ends.
                yield return AssetBundleMapManager.Instance.LoadMap2D(course_id.ToString(), hole_no.ToString(), request.Is3D() ? false : true, (texture) =>
                {
                if (texture != null)
                {
                    if (GlobalData.Instance.Get2DMapTexture(GlobalData.Instance._intent_data.game_id, GlobalData.Instance._current_hole_no) == null)
                    {
                        GlobalData.Instance.Add2DMapTexture(GlobalData.Instance._intent_data.game_id, GlobalData.Instance._current_hole_no, texture);
                    }
                }
                else
                {
                    pFsm.ChangeState(SceneState.Init, true);
                    AppManager.Instance.AppClose(ErrorCode.PALM_No2DMap);
                }
                finish_loading_2d = true;
                });
            }
            else
            {
                finish_loading_2d = true;
            }
            
            if (!request.Is3D())
            {
                yield return new WaitUntil(() => finish_loading_2d == true);
            }
        }

        if (true)
        {
            // Player pictures are loaded in both modes.
            panel.SetTitle("선수 이미지를 불러오고 있습니다.");
            int player_count = 0;
            if (GlobalData.Instance._cnps_selected_channel != null)
            {
                if (!string.IsNullOrEmpty(GlobalData.Instance._cnps_selected_channel.player_id1))
                    player_count++;

                if (!string.IsNullOrEmpty(GlobalData.Instance._cnps_selected_channel.player_id2))
                    player_count++;

                if (!string.IsNullOrEmpty(GlobalData.Instance._cnps_selected_channel.player_id3))
                    player_count++;
            }

            int done_count = 0;
            // With no selected channel the array is empty and nothing loads. With one, three
            // player lookups are made and null results are skipped.
            DBCNPSPlayer[] players = GlobalData.Instance._cnps_selected_channel == null ? new DBCNPSPlayer[0] : new DBCNPSPlayer[] {
                GlobalData.Instance.GetCNPSPlayerData(GlobalData.Instance._cnps_selected_channel.player_id1),
                GlobalData.Instance.GetCNPSPlayerData(GlobalData.Instance._cnps_selected_channel.player_id2),
                GlobalData.Instance.GetCNPSPlayerData(GlobalData.Instance._cnps_selected_channel.player_id3)
            };

            foreach (DBCNPSPlayer player in players)
            {
                if(player != null && player.texture == null)
                {
                    // Each picture load is yielded in turn, so pictures download one after
                    // another. Players that already have a texture are not reloaded.
                    yield return AssetBundleMapManager.Instance.LoadPlayerPic(player.player_id, player.player_pic, (texture) =>
                    {
                        player.texture = texture;
                        done_count++;
                    });
                }
                else
                {
                    done_count++;
                }
            }
        }

        // Set after the loop, since every picture load above has been yielded on before this
        // point.
        finish_loading_player = true;

        if (request.Is3D())
        {
            if (PlayerPrefs.GetInt("DOWNLOAD_3D", 0) == 0)
            {
                bool popup_check = false;
                UIManager.Instance.PopupMessage(
                            "코스입체중계 서비스를 위해 3D맵 코스 데이터 다운로드 및 설치가 진행됩니다.",
                            EMessageBoxType.OK,
                            new Action<bool>((isYes) =>
                            {
                                PlayerPrefs.SetInt("DOWNLOAD_3D", 1);
                                PlayerPrefs.Save();
                                popup_check = true;
                            })
                );

                yield return new WaitUntil(() => popup_check == true);
            }

            panel.SetTitle("3D 지도를 불러오고 있습니다.");

            // Initialises the asset bundle manager with an empty callback and does not wait for
            // it.
            AssetBundleMapManager.Instance.Init(()=> { });

            GameObject mapGo = GlobalData.Instance.GetMap(course_id);
            // A cached map only needs its stored skybox reapplied to the main camera.
            if(mapGo)
            {
                Camera.main.GetComponent<Skybox>().material = GlobalData.Instance.GetSkybox(course_id);

                finish_loading_3d = true;
            }
            else
            {
                AssetBundleMapManager.Instance.LoadTerrain(cc_id.ToString(), course_id.ToString(), (map, mat_skybox) =>
                {
                    if (map == null)
                    {
                        pFsm.ChangeState(SceneState.Init, true);
                        AppManager.Instance.AppClose(ErrorCode.PALM_No3DMap);
                    }
                    else
                    {
                        // Other cached maps are hidden before this one is cached, reset to an
                        // identity transform and shown.
                        GlobalData.Instance.HideAllMap();

                        GlobalData.Instance.AddMap(course_id, map, mat_skybox);

                        map.transform.ResetTransform();
                        map.SetActive(true);
                        // Only the root object moves to layer 10; children keep their own layers.
                        map.layer = 10;

                        MeshRenderer[] arrMesh = map.GetComponentsInChildren<MeshRenderer>();
                        // Adds a MeshCollider built from each rendered child mesh, so the terrain
                        // takes part in physics queries.
                        foreach (MeshRenderer mesh in arrMesh)
                        {
                            mesh.gameObject.AddComponent<MeshCollider>();
                        }

                        Camera.main.GetComponent<Skybox>().material = mat_skybox;
                    }
                    // Set in both branches, so a failed load still ends the wait that follows.
                    finish_loading_3d = true;
                });

                yield return new WaitUntil(() => finish_loading_3d == true);
            }
        }
        else
            finish_loading_3d = true;



        // Waits for every WebController request to finish, whichever mode is active.
        yield return new WaitUntil(() => WebController.Instance.IsAllTaskDone() == true);



        // Each mode checks its own map flag; the other mode's flag was already forced true
        // earlier.
        if (request.Is3D())
        {
            yield return new WaitUntil(() => finish_loading_3d == true && finish_loading_player == true);
        }
        else
        {
            yield return new WaitUntil(() => finish_loading_2d == true && finish_loading_player == true);
        }

        pFsm.ChangeState(SceneState.Enter, true);
    }

}

/// <summary>
/// Moves the second point of a UILineRenderer on the same object to the screen position of target.
/// The line is hidden when target leaves the main camera's view.
/// </summary>
public class FollowBallLine : MonoBehaviour
{
    public Transform target;

    private RectTransform rect_transform;
    private UnityEngine.UI.Extensions.UILineRenderer line_renderer;
    /// <summary>
    /// Last viewport position seen; an unchanged value skips the rest of Update.
    /// </summary>
    Vector3 _viewpos;
    void Start()
    {
        rect_transform = GetComponent<RectTransform>();
        line_renderer = GetComponent<UnityEngine.UI.Extensions.UILineRenderer>();
    }
    void Update()
    {
        if (target)
        {
            Vector3 viewportPosition = Camera.main.WorldToViewportPoint(target.position);
            // If nothing moved, the line keeps the state it had after the last change, including
            // being hidden.
            if (_viewpos != viewportPosition)
            {
                _viewpos = viewportPosition;
            }
            else
            {
                return;
            }
            // The line is hidden when target falls outside the 0 to 1 viewport range or behind the
            // camera (z below 0).
            if (viewportPosition.x > 1 || viewportPosition.x < 0 || viewportPosition.y > 1 || viewportPosition.y < 0 || viewportPosition.z < 0)
            {
                line_renderer.enabled = false;
            }
            else
            {
                Vector3 screenpos = Camera.main.WorldToScreenPoint(target.position);
                Vector2 anchoredPosition;
                // A null camera treats screenpos as overlay screen space; the result is local to
                // this RectTransform, which is the space the line points use.
                if(RectTransformUtility.ScreenPointToLocalPointInRectangle(rect_transform, screenpos, null, out anchoredPosition))
                {
                    line_renderer.Points[1] = anchoredPosition;
                    // Marks the graphic dirty so the changed point is rebuilt into the mesh.
                    line_renderer.SetAllDirty();
                    line_renderer.enabled = true;
                }
                else
                {
                    line_renderer.enabled = false;
                }
            }
        }
        else
        {
            // When target is missing or destroyed, both points collapse to the origin and the
            // component disables itself. It stays off until something re-enables it.
            line_renderer.Points[0] = Vector3.zero;
            line_renderer.Points[1] = Vector3.zero;
            this.enabled = false;
        }
    }
}
