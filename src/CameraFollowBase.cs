using UnityEngine;

public class CameraFollowBase : MonoBehaviour {

	protected Transform cam_pivot;
	protected Transform cam;

	protected Transform ball;
	protected Transform to;
	protected Transform from;
	
	protected Camera mainCamera;
	
	protected float delay;
	protected float remaining_time;

	public bool isOnGreen;
	
	protected virtual void UpdateCam(){}

    /// <summary>목표지점을 검사해보고 존재하지 않는 가능성이 있다면, to부터 from 방향으로 나가면서 임시로 검사한 다음 존재할대의 position을 다시 지정한다.</summary>
    protected void AdjustCameraPivotPositionToValidPosition()
    {
        Vector3 position = cam_pivot.position;
        RaycastHit hit_target;
        // If no collider lies below the pivot, it is walked toward from until ground is found.
        if (!Physics.Raycast(position + Vector3.up * 100, Vector3.down, out hit_target, Mathf.Infinity))
        {
            Vector3 dir = (from.position - to.position).normalized;


            float total_distance = (from.position - to.position).magnitude;
            // The walk moves 1 unit per step, up to the from–to distance. If nothing is hit, the
            // pivot is left at the last step.
            for (float i = 0; i < total_distance; i++)
            {
                cam_pivot.position = position + dir * i;

                if (Physics.Raycast(cam_pivot.position + Vector3.up * 100, Vector3.down, out hit_target, Mathf.Infinity))
                {

                    break;//이 position은 space가 아니다.
                }
            }
        }
    }


    private void FixedUpdate()
    {
        // Nothing runs until Set has supplied the pivot and all three targets.
        if (cam_pivot == null || ball == null || from == null || to == null){ return; }

        // During the delay phase the camera does nothing. Init runs exactly once, on the step
        // where delay drops below zero. After that UpdateCam runs until remaining_time runs out.
        if (delay < 0)
        {
            remaining_time -= Time.deltaTime;

            if (remaining_time > 0)
            {
                UpdateCam();
            }
        }else{
            delay -= Time.deltaTime;

            if (delay < 0)
            {
                Init();
            }
        }
    }


    public void Set(Transform cam_pivot, TargetController target_controller, float delay = 3, float duration = 0, bool isOnGreen = false)
    {
        if (target_controller == null)
        {
            // The component removes itself when it has no target, so it never runs FixedUpdate
            // with missing references.
            Destroy(this);
            Debug.LogError("target_controller is null");
            return;
        }

        this.cam_pivot = cam_pivot;
        this.cam = cam_pivot.Find("Main Camera");

        ball = target_controller.ball;
        to = target_controller.to;
        from = target_controller.from;

        this.delay = delay;
        // A duration of 0 means effectively unlimited: 1e8 seconds.
        if (duration == 0) duration = 100000000f;
        this.remaining_time = duration;

        this.isOnGreen = isOnGreen;
        mainCamera = cam.GetComponent<Camera>();
    }

    protected virtual void Init(){}
}
