/*
 * Overview state for a 3D course. Enter runs the base setup, shows only Panel_CourseView3D_2 with
 * the shot counter, binds the panel's player, single-shot and batch-shot events, and starts the
 * overview camera. Each event switches the FSM to _3D_SelectPlayerView.
 */
using UnityEngine;

/// <summary>
/// 3D 코스 전경: 현재 홀의 지형을 전경 카메라로 보이고, 선수나 샷을 고르면 3D 선수 화면으로 넘긴다.
/// </summary>
public class SceneState_3D_CourseView : SceneState_3DBase
{
    private Panel_CourseView3D_2 _uiPanel = null;

    public override void Enter(params object[] parameters)
    {
        // Stops a replay still running from an earlier visit before the base re-places the target
        // and camera.
        base.StopAllCoroutines();

        base.Enter(parameters);

        Singleton<UIManager>.Instance.HideAll();
        _uiPanel = Singleton<UIManager>.Instance.ShowPanel("Panel_CourseView3D_2").GetComponent<Panel_CourseView3D_2>();
        if (Singleton<GlobalData>.Instance._current_shot_no == 0)
        {
            // A shot number of 0 becomes 1 when the player has any segment and stays 0 otherwise:
            // a maximum of 3 gives 1, a maximum of 0 gives 0.
            Singleton<GlobalData>.Instance._current_shot_no = Mathf.Min(1, GetShotMax(Singleton<GlobalData>.Instance._current_player_id));
        }
        _uiPanel.UpdateShotText(Singleton<GlobalData>.Instance._current_shot_no, GetShotMax(Singleton<GlobalData>.Instance._current_player_id));
        _uiPanel.SetStep2(true);
        _uiPanel._eventPlayerClicked = OnClick_Player;
        _uiPanel._eventSingleShot = OnClick_Shot;
        _uiPanel._eventBatchShot = OnClick_BatchShot;

        StartCoroutine(COPointOverview(0f));
    }

    private void OnClick_Player(int v)
    {
        pFsm.ChangeState(SceneState._3D_SelectPlayerView, true);
    }

    // 샷 선택은 선수 화면이 패널에 다시 묶은 같은 이벤트로 그 화면에서 재생한다.
    private void OnClick_Shot()
    {
        pFsm.ChangeState(SceneState._3D_SelectPlayerView, true);
        // The handler is read from the panel again after the state change, so whatever the new
        // state has bound there is what runs.
        if (_uiPanel._eventSingleShot != null)
        {
            _uiPanel._eventSingleShot();
        }
    }

    private void OnClick_BatchShot()
    {
        pFsm.ChangeState(SceneState._3D_SelectPlayerView, true);
        if (_uiPanel._eventBatchShot != null)
        {
            _uiPanel._eventBatchShot();
        }
    }
}
