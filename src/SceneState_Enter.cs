/*
 * Hides the skybox, then passes straight to another state: the 2D course view for non-3D intents,
 * else the 3D player-select view when a last shot exists, otherwise the 3D course view.
 */
using UnityEngine;

public class SceneState_Enter : FSMState<SceneState>
{
    public SceneState_Enter() : base() { }

    public override void Enter(params object[] parameters)
    {
        Camera.main.GetComponent<Skybox>().enabled = false;

        if (!Singleton<GlobalData>.Instance._intent_data.Is3D()) {
            this.InitView2D();
        } else {
            this.InitView3D();
        }
    }

    private void InitView2D() {
        this.pFsm.ChangeState(SceneState._2D_CourseView, true);
    }

    private void InitView3D() {
        // A non-null last shot skips the 3D course view; the return stops the fallback ChangeState
        // from also running.
        if(Singleton<GlobalData>.Instance.GetLastShot() != null) {
            this.pFsm.ChangeState(SceneState._3D_SelectPlayerView, true);

            return;
        }

        this.pFsm.ChangeState(SceneState._3D_CourseView, true);
    }
}
