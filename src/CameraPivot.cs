/*
 * Singleton holder of the camera rig that attaches and configures follow components on the pivot
 * object. Awake caches the pivot and camera transforms, and Start removes leftover follow
 * components. FollowTarget reuses an existing follow component or adds one, then calls its Set
 * with the shot's TargetController.
 */
using UnityEngine;

public class CameraPivot : Singleton<CameraPivot> {
    /// <summary>순서대로CameraFollow.. 1.Smooth_follow 2.Smooth_follow_from_ballposition 3.Smooth_follow_from_target, 4.Stand_On_Target [Component타입에 따른 값지정]</summary>
	public enum CameraFollowType
	{
        Smooth_follow, //1
        Smooth_follow_from_ballposition, //2
        Smooth_follow_from_target, //3
        Stand_On_Target, //4
        Stand_On_Middle,
        Stand_On_Target_AtSky,
        Stand_On_Middle_AtSky,
        Stand_On_Far_AtSky,
        Run_On_Side,
    }

    [SerializeField]
	private GameObject pivot;
	[HideInInspector]
	public Transform transform_pivot;

	[SerializeField]
    private Camera main_camera;
    public Camera MainCamera => main_camera;

	[HideInInspector]
    public Transform transfrom_camera;

	void Awake()
	{
		transfrom_camera = main_camera.transform;
		transform_pivot = pivot.transform;

        if (pivot.GetComponent<FreeCam>())
        {
            pivot.GetComponent<FreeCam>().enabled = false;
        }


        main_camera.farClipPlane = 500;
    }

    void Start()
    {
        this.ResetAll();
    }

    /// <summary>카메라 Component 초기화[카메라 타입전환, 카메라위치 초기화]</summary>
    internal void ResetAll()
	{
		// Only the Smooth and SmoothFromBall components are removed; any other CameraFollowBase
		// subclass on the pivot stays in place.
		if (pivot.GetComponent<CameraFollow_Smooth>()) {
			GameObject.Destroy(pivot.GetComponent<CameraFollow_Smooth>());
		}
		if (pivot.GetComponent<CameraFollow_SmoothFromBall>()) {
			GameObject.Destroy(pivot.GetComponent<CameraFollow_SmoothFromBall>());
		}
    }

    /// <summary>CameraFollow Class 설정[따라갈 대상, onGreen[Green카메라 위치조절]]</summary>
    internal void FollowTarget(TargetController target_controller, float delay = 0, bool onGreen = false)
	{
		if (target_controller == null) {
			Debug.LogWarning("no target controller");
			return;
		}

        // The switch expression is a constant, so only the Smooth_follow branch is ever taken.
        switch (CameraFollowType.Smooth_follow)
        {
            
            case CameraFollowType.Smooth_follow:
                {
                    CameraFollow_Smooth component = pivot.GetComponent<CameraFollow_Smooth>();
                    if (component == null)
                    {
                        // Because an existing component is reused, a second call runs Set on it
                        // again, which resets delay and restarts the countdown to Init.
                        component = pivot.AddComponent<CameraFollow_Smooth>();
                    }
					// Passing duration 0 makes Set substitute 100000000 seconds, so UpdateCam
					// keeps running for the rest of the shot in practice.
					component.Set(transform_pivot, target_controller, delay, 0, onGreen);
				}
                break;

            case CameraFollowType.Smooth_follow_from_ballposition:
                {
                    CameraFollow_SmoothFromBall component = pivot.GetComponent<CameraFollow_SmoothFromBall>();
                    if (component == null)
                    {
                        component = pivot.AddComponent<CameraFollow_SmoothFromBall>();
                    }
                    component.Set(transform_pivot, target_controller, delay, 0, onGreen);
                    // This runs after Set but before Init, because Init waits for a later
                    // FixedUpdate to take delay below zero. The int overload of Random.Range gives
                    // a lift of 10 to 19 units.
                    if (component.dont_move)
                        component.stop_offset = Vector3.up * Random.Range(10, 20);
                }
                break;
        }
    }
    public void UpdateData()
    {

    }
}
