/*
 * Starts the pivot at the target and lets it drift slowly toward a large random offset from the
 * ball. Meanwhile it turns quickly to face the ball and widens the field of view as the ball gets
 * farther away.
 */
using UnityEngine;

/// <summary>
/// 타겟에서 멀어지는 카메라.
/// 부드럽게 추적한다.
/// </summary>
public class CameraFollow_SmoothFromTarget : CameraFollowBase
{
    Vector3 offset;

    private Vector3[] offsets = new Vector3[]{
        new Vector3(0,5,-5),
        new Vector3(-5,5,-5),
        new Vector3(-5,5,-5),
        new Vector3(5,5,-5),
        new Vector3(5,5,0),
        new Vector3(-5,5,0),
    };

    //for Smooth Look
    public float field_of_view_ratio = 60; //Smooth Fov 클수록 화각이 넓어진다.
    public float fov_speed = 5;

    protected override void Init()
    {
        // Scaling by 10 turns (0,5,-5) into (0,50,-50), which is fifty units up and fifty back
        // from the ball.
        offset = offsets[UnityEngine.Random.Range(0, offsets.Length)] * 10;
        cam_pivot.position = this.to.position;
        cam_pivot.rotation = Quaternion.LookRotation((ball.position - cam_pivot.position));

        cam.localPosition = Vector3.zero;
    }

    protected override void UpdateCam()
    {
        SmoothMove();
        SmoothLook();
        SmoothFovByDistance();
    }


    private void SmoothMove()
    {
        Vector3 position = ball.position + offset;
        // A factor of Time.deltaTime*0.1 is 0.002 at a 0.02 s step, so the pivot leaves the target
        // very slowly.
        cam_pivot.position = Vector3.Lerp(cam_pivot.position, position, Time.deltaTime * 0.1f);
    }

    /// <summary>공을 바라본다.</summary>
    private void SmoothLook()
    {
        var rotation = Quaternion.LookRotation((ball.position - cam_pivot.position));
        cam_pivot.rotation = Quaternion.Slerp(cam_pivot.rotation, rotation, Time.deltaTime * 20);
    }

    /// <summary>거리가 멀수록 FOV를 넓힌다.</summary>
    private void SmoothFovByDistance()
    {
        float distance = Vector3.Distance(ball.position, cam_pivot.position);
        // With a ratio of 60, fov equals distance/5: 150 units give 30 degrees, 300 or more reach
        // the 60 clamp, and under 10 units the 2-degree floor applies.
        float fov = distance /300.0f * this.field_of_view_ratio;//카메라 위치에 따라 화각 설정
        mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, Mathf.Clamp(fov,2,60), Time.deltaTime* this.fov_speed);
    }
}
