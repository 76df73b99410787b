/*
 * Resets the scene: hides the skybox, destroys this object's children, reinitialises global data,
 * then shows only the init panel.
 */
using UnityEngine;

public class SceneState_Init : FSMState<SceneState>
{

    public SceneState_Init() : base() { }

    public override void Enter(params object[] parameters)
    {
        Camera.main.GetComponent<Skybox>().enabled = false;

        this.DestroyAllChild();

        // Data Clear
        Singleton<GlobalData>.Instance.Init();
        
        Singleton<UIManager>.Instance.HideAll();
        Singleton<UIManager>.Instance.ShowPanel("Panel_Init");
    }

    private void DestroyAllChild() {
        // Unity defers Destroy to the end of the frame, so enumerating the transform while
        // destroying does not skip children.
        foreach (Transform item in this.transform) {
            MonoBehaviour.Destroy(item.gameObject);
        }
    }
}
