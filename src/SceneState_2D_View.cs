/*
 * Scene state for the 2D course view. On Enter it turns off the camera skybox and falls back to
 * Init when the intent or selected channel is missing. When the 2D texture is missing it goes to
 * LoadingResources with the 2D graphic type. Otherwise it hides every map, terrain and UI panel,
 * shows the 2D course panel, and shows the round-not-started popup once. Exit and OnEvent defer to
 * the base state.
 */
using DG.Tweening;
using JsonFx.Json;
using UnityEngine;

public class SceneState_2D_View : FSMState<SceneState>
{
    public SceneState_2D_View()
    {
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void Enter(params object[] parameters)
    {
        // The skybox is disabled before the guards, so it stays off even when Enter falls back to
        // another state.
        Camera.main.GetComponent<Skybox>().enabled = false;

        if (Singleton<GlobalData>.Instance._intent_data == null)
        {
            pFsm.ChangeState(SceneState.Init, true);
            return;
        }

        if (Singleton<GlobalData>.Instance._cnps_selected_channel == null)
        {
            pFsm.ChangeState(SceneState.Init, true);
            return;
        }

        if (Singleton<GlobalData>.Instance.GetCurrent2DMapTexture() == null)
        {
            // Marks the reload as 2D, the same value SceneMain sets for 2D requests.
            Singleton<GlobalData>.Instance._intent_data.custom_graphic_type = 1;
            pFsm.ChangeState(SceneState.LoadingResources, true);
            return;
        }

        // Everything from other views is hidden first, so only the 2D panel remains visible.
        Singleton<GlobalData>.Instance.HideAllMap();
        Singleton<GlobalData>.Instance.SetActiveTerrains(false);
        Singleton<UIManager>.Instance.HideAll();
        Singleton<UIManager>.Instance.ShowPanel("Panel_CourseView2D_1");
        
        if (Singleton<GlobalData>.Instance._noti_round_init)
        {
            // The flag, set by SceneMain's channel polling, is cleared before the popup so the
            // message appears once per round-not-started detection.
            Singleton<GlobalData>.Instance._noti_round_init = false;
            Singleton<UIManager>.Instance.PopupMessage("라운드 시작 전입니다.", EMessageBoxType.OK, null, string.Empty, string.Empty, TextAnchor.LowerRight, 3f);
        }
    }
    
    public override void OnEvent(ObserverSystem.Msg.Base msg)
    {
        base.OnEvent(msg);
    }
}
