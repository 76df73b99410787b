/*
 * Once the base delay ends, places the pivot at a random offset from the ball, raised by
 * stop_offset, facing the ball. After that it eases toward ball plus offset and turns to face the
 * ball. When dont_move is set, the pivot stays where Init put it and only rotates.
 */
using UnityEngine;

/// <summary>
/// 공이 날아가는 동안 공을 따라간다. (볼카메라)
/// 부드럽게 추적한다.
/// </summary>
public class CameraFollow_SmoothFromBall : CameraFollowBase {

    Vector3 offset;

    private Vector3[] offsets = new Vector3[]{
        new Vector3(0,4,-4),
        new Vector3(-4,4,-4),
        new Vector3(-4,4,-4),
        new Vector3(4,4,-4),
        new Vector3(4,4,0),
        new Vector3(-4,4,0),
    };

    public bool dont_move;

    /// <summary>Bounce Pos, 폭에서 공이 멈출때는 멈춘 위치에서 Y축으로 높이를 조절해서 카메라 위치로 지정</summary>
    public Vector3 stop_offset = Vector3.zero;


    protected override void Init()
    {
        offset = offsets[UnityEngine.Random.Range(0, offsets.Length)];
        
        // stop_offset is added only here, so a moving pivot gradually drifts back down to ball
        // plus offset.
        cam_pivot.position = ball.position + offset + stop_offset;
        cam_pivot.rotation = Quaternion.LookRotation((ball.position - cam_pivot.position));

        cam.localPosition = Vector3.zero;
    }

    protected override void UpdateCam()
    {
        if (this.dont_move == false) { SmoothMove(); }
        SmoothLook();
    }

    private void SmoothMove()
    {
        Vector3 position = ball.position + offset;
        cam_pivot.position = Vector3.Lerp(cam_pivot.position, position, Time.deltaTime);
    }

    /// <summary>공을 바라본다.</summary>
    private void SmoothLook()
    {
        var rotation = Quaternion.LookRotation((ball.position - cam_pivot.position));
        cam_pivot.rotation = Quaternion.Slerp(cam_pivot.rotation, rotation, Time.deltaTime);
    }
}
