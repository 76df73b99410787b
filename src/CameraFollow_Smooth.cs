/*
 * Keeps the pivot behind the ball, on the side away from the target, and turns it toward the ball.
 * Init fixes a horizontal direction and its sideways perpendicular once, at shot start. On each
 * step, SmoothMove rebuilds the goal from GlobalSettings offsets along those axes, using the
 * putting set or the following set depending on isOnGreen.
 */
using UnityEngine;
/// <summary>
/// 공을 상대적으로 추적한다.
/// 카메라 움직임이 부드럽다.
/// </summary>
public class CameraFollow_Smooth : CameraFollowBase {

    
    private const float default_dist = 10f;
    private const float default_height = 5f;

    private Vector3 offset;
    private Vector3 dir;

    private Vector3 cross;
    private const float speed = 1f;

    protected override void Init() {
        Vector3 ball = this.ball.position;
        Vector3 to = this.to.position;
        // Flattening both points keeps dir horizontal, so all of the camera's height comes from
        // the up term.
        ball.y = 0; to.y = 0;
        this.dir = (ball - to).normalized;

        // The cross product of dir with up gives the horizontal sideways axis that the X component
        // of the GlobalSettings offsets is laid along.
        this.cross = Vector3.Cross(new Vector3(this.dir.x, 0, this.dir.z), Vector3.up).normalized;

        if (!this.isOnGreen) {
            //dir * default_dist : 공에서 일정한 거리만큼 떨어뜨리기.
            //(+)Vector3.up * default_height : 원하는 높이만큼 조절
            this.offset = this.dir * default_dist + Vector3.up * default_height;
        } else {
            // The GlobalSettings vector is read as sideways (x), height (y) and distance along dir
            // (z), not as a world position.
            this.offset = GlobalSettings.PuttingCamera_Smooth.z * this.dir
                + Vector3.up * GlobalSettings.PuttingCamera_Smooth.y
                + this.cross * GlobalSettings.PuttingCamera_Smooth.x;
        }

        cam.localPosition = Vector3.zero;
        cam_pivot.position = this.ball.position + offset;
        cam_pivot.LookAt(this.ball);
    }

    protected override void UpdateCam()
    {
        SmoothMove();
        SmoothLook();
    }


    private void SmoothMove()
    {
        Vector3 position = this.ball.position + offset;

        if (this.isOnGreen)
        {
            position = this.ball.position + GlobalSettings.PuttingCamera_Smooth.z * this.dir
                + Vector3.up * GlobalSettings.PuttingCamera_Smooth.y
                + this.cross * GlobalSettings.PuttingCamera_Smooth.x;
        }
        else
        {
            position = this.ball.position + GlobalSettings.FollowingCamera_Smooth.z * this.dir
                + Vector3.up * GlobalSettings.FollowingCamera_Smooth.y
                + this.cross * GlobalSettings.FollowingCamera_Smooth.x;
        }


        // With speed 1, the pivot covers a Time.deltaTime fraction of the remaining gap per step,
        // for example 2% at a 0.02 s fixed step.
        cam_pivot.position = Vector3.Lerp(cam_pivot.position, position, Time.deltaTime * speed);
    }

    /// <summary>공을 바라본다.</summary>
    private void SmoothLook()
    {
        var rotation = Quaternion.LookRotation(
            this.ball.position - cam_pivot.position);

        cam_pivot.rotation = Quaternion.Slerp(
            cam_pivot.rotation, rotation, Time.deltaTime * speed);
    }
}
