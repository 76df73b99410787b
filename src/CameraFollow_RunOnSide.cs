/*
 * Follows the ball from an offset picked at random once per shot, keeping the pivot's world X
 * fixed to that offset's X while Y and Z trail the ball. The base class calls Init once after its
 * delay runs out, then calls UpdateCam on each physics step until the duration ends. Each
 * UpdateCam eases the pivot toward its goal and turns it toward the ball.
 */
using UnityEngine;

/// <summary>
/// 공만 추적X축으로 고정된 상태로 공을 따라간다.
/// 공이 움직이는 방향에 따라 카메라도 따라간다.
/// </summary>
public class CameraFollow_RunOnSide : CameraFollowBase
{

    //Vector3
    private Vector3 offset;
    /// <summary>
    /// The entry (-3,3,-3) is listed twice, so Random.Range over the six entries picks it with a
    /// chance of 2/6.
    /// </summary>
    private Vector3[] offsets = new Vector3[]{
        new Vector3(0,3,-3),
        new Vector3(-3,3,-3),
        new Vector3(-3,3,-3),
        new Vector3(3,3,-3),
        new Vector3(3,3,0),
        new Vector3(-3,3,0),
    };
    
    
    //for Smooth Look
    /// <summary>Smooth Fov 클수록 화각이 넓어진다.</summary>
    public float field_of_view_ratio = 20;
    /// <summary>카메라 회전 속도</summary>
    public float rotation_speed = 20;
    public float fov_speed = 1;
    public float duration = 10f;

    protected override void Init()
    {
        this.offset = offsets[Random.Range(0, offsets.Length)];

        cam.localPosition = Vector3.zero;
        cam_pivot.position = this.ball.position + this.offset;
        cam_pivot.rotation = Quaternion.LookRotation((
            this.ball.position - cam_pivot.position));
    }

    protected override void UpdateCam()
    {
        SmoothMove();
        SmoothLook();
    }

    private void SmoothMove()
    {
        Vector3 position = this.ball.position + offset;
        // X is overwritten with the offset alone, not ball X plus offset: with offset (3,3,0) and
        // the ball at (12,0,40), the goal is (3,3,40).
        position.x = this.offset.x;
        cam_pivot.position = Vector3.Lerp(
            cam_pivot.position,
            position,
            Time.deltaTime);
    }

    /// <summary>공을 바라본다.</summary>
    private void SmoothLook()
    {
        var rotation = Quaternion.LookRotation((
            this.ball.position - cam_pivot.position));

        // Inside FixedUpdate, Time.deltaTime is the fixed step. At 0.02 s with rotation_speed 20,
        // the pivot closes 40% of the remaining angle each step.
        cam_pivot.rotation = Quaternion.Slerp(
            cam_pivot.rotation,
            rotation,
            Time.deltaTime * this.rotation_speed);
    }

    /// <summary>
    /// 거리가 멀수록 FOV를 넓힌다. 
    /// 카메라 위치에 따라 화각 설정
    /// </summary>
    private void SmoothFovByDistance()
    {
        float distance = Vector3.Distance(
            this.ball.position, 
            cam_pivot.position);

        float fov = distance / 300.0f * this.field_of_view_ratio;
        this.mainCamera.fieldOfView = Mathf.Lerp(
            this.mainCamera.fieldOfView, 
            Mathf.Clamp(fov, 2, 60), 
            Time.deltaTime * this.fov_speed);
    }
}
