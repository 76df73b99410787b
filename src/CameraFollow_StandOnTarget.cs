using UnityEngine;

/// <summary>
/// 볼카메라 custom
/// 고정된위치에서 융단시작 위치를 바라보다가 공을 바라본다.
/// </summary>
public class CameraFollow_StandOnTarget : CameraFollowBase {

    Vector3 offset;

    private Vector3[] offsets = new Vector3[]{
        new Vector3(2,5,-2),
        new Vector3(-2,5,-2),
        new Vector3(-2,5,2),
        new Vector3(2,5,2),
        new Vector3(10,10,10),
        new Vector3(10,10,-10),
        new Vector3(-10,10,10),
        new Vector3(-10,10,-10),
    };

    public void SetTargetOffsetPosition(Vector3 offset)
    {
        this.offset = offset;
    }

    public void SetRandomPositionNearTarget(float range =10f, float height=0)
    {
        // This picks a random point in a square of ±range around the target, on the horizontal
        // plane.
        this.offset = new Vector3(Random.Range(-range, range), 0, Random.Range(-range, range));
        
        RaycastHit hit_target;
        // The ray starts 100 units above the candidate point and casts straight down to find the
        // ground under it.
        if (Physics.Raycast(this.to.position + offset + Vector3.up * 100, Vector3.down, out hit_target, Mathf.Infinity))
        {
            // offset.y becomes the hit height above the target plus height. Init adds this to
            // to.position, so the pivot's final Y is hit.y + height.
            this.offset.y = hit_target.point.y - this.to.position.y + height;
        }
        else
        {
            // With no ground below, only the requested height is used.
            this.offset.y+=height;
        }
    }

    public float rotate_speed = 10;

    //for Smooth Look
    public float field_of_view_ratio = 40; //Smooth Fov 클수록 화각이 넓어진다.
    public float fov_speed = 10;

    protected override void Init()
    {
        cam_pivot.position = this.to.position + this.offset;
        cam_pivot.rotation = Quaternion.LookRotation( (ball.position - cam_pivot.position) );

        cam.localPosition = Vector3.zero;
    }

    protected override void UpdateCam()
    {
        SmoothLook();
        SmoothFovByDistance();
	}
	
    /// <summary>공을 바라본다.</summary>
    private void SmoothLook()
    {
        var rotation = Quaternion.LookRotation( (ball.position - cam_pivot.position) );
        cam_pivot.rotation = Quaternion.Slerp(cam_pivot.rotation, rotation, Time.deltaTime * rotate_speed);
    }

    /// <summary>거리가 멀수록 FOV를 좁힌다.</summary>
    private void SmoothFovByDistance()
    {
        float distance = Vector3.Distance(ball.position, cam_pivot.position);
        float total_distance = 300;
        // FOV narrows with distance. At 150 of 300 units it is (1-0.5)*40 = 20 degrees. At 300
        // units or more it reaches the minimum of 1 degree.
        float fov = Mathf.Clamp((1f -Mathf.Clamp(distance/total_distance,0f,1f)) * this.field_of_view_ratio, 1, 60);
        mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, fov, Time.deltaTime*this.fov_speed);
    }
}
