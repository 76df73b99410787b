using UnityEngine;

/// <summary>
/// 3D 코스 전경: 현재 홀의 지형을 전경 카메라로 보이고, 선수나 샷을 고르면 3D 선수 화면으로 넘긴다.
/// </summary>
public class SceneState_3D_CourseView : SceneState_3DBase
{
    private Panel_CourseView3D_2 _uiPanel = null;

    public override void Enter(params object[] parameters)
    {
        base.StopAllCoroutines();

        base.Enter(parameters);

        Singleton<UIManager>.Instance.HideAll();
        _uiPanel = Singleton<UIManager>.Instance.ShowPanel("Panel_CourseView3D_2").GetComponent<Panel_CourseView3D_2>();
        _uiPanel.SetStep2(true);
        _uiPanel._eventPlayerClicked = OnClick_Player;
        _uiPanel._eventSingleShot = OnClick_Shot;

        StartCoroutine(COPointOverview(0f));
    }

    private void OnClick_Player(int v)
    {
        pFsm.ChangeState(SceneState._3D_SelectPlayerView, true);
    }

    private void OnClick_Shot()
    {
        pFsm.ChangeState(SceneState._3D_SelectPlayerView, true);
    }
}
