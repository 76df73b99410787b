/*
 * Groups the transforms of one shot (tee, shot position, target, ball and hole) and derives
 * distances, height differences and directions from them. The constructor creates empty
 * GameObjects for every transform except the ball. The ball stays null until assigned, so methods
 * that check for it fall back to the shot position.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetController {

    public Transform tee, from, to, ball, hole;
    private static Queue<Transform> mQueueTargetPosition = new Queue<Transform>();
    public TargetController()
    {
        Init();
    }
    public float GetTotalDistance()
    {
        return Vector3.Distance(from.position, to.position);
    }

    public float GetDistanceFromBallToHole()
    {
        // Transform checks use Unity's null test, so a destroyed ball also counts as missing and
        // the from position is used instead.
        if (ball && hole) {
            return Vector3.Distance(ball.position, hole.position);
        }
        if (from && hole){
            return Vector3.Distance(from.position, hole.position);
        }
        return 0;
    }
    public float GetDistanceFromBallToTarget()
    {
        if (ball && to)
        {
            return Vector3.Distance(ball.position, to.position);
        }
        if (from && to)
        {
            return Vector3.Distance(from.position, to.position);
        }

        return 0;
    }
    public float GetAltitudeFromBallToHole()
    {
        if (ball == null) 
        {
            // The result is positive when the ball, or the from position when there is no ball, is
            // higher than the hole.
            return from.position.y - hole.position.y;
        }
        return ball.position.y - hole.position.y;
    }
    public float GetAltitudeFromBallToTarget()
    {
        if (ball == null)
        {
            return from.position.y - to.position.y;
        }
        return ball.position.y - to.position.y;
    }

    public float GetDistanceFromBallToShotPos(bool is_lineal_distance = true)
    {
        if (!is_lineal_distance)
            return Vector3.Distance(ball.position, from.position);//단순히 뜬공과 치는 곳 간의 거리

        //Vector3에 y값을 제외한 2d 좌표 거리
        Vector3 vecTemp1 = ball.position;
        Vector3 vecTemp2 = from.position;
        // Zeroing Y measures ground distance. For example, a ball at (3,10,4) and from at the
        // origin give 5 here, while the straight-line branch gives about 11.18.
        vecTemp1.y = 0;
        vecTemp2.y= 0;
        return Vector3.Distance(vecTemp1,vecTemp2);
    }


	public Vector3 StartPosition{
		get{
			return from.position;
		}
	}

	public Vector3 Ball_Current_Position{
		get{
			return ball.position;
		}
	}

	public Vector3 TargetPosition{
		get{
			return to.position;
		}
	}

	public Vector3 forward_real{
		get{
			if (ball&&to) {
				Vector3 vec = (to.position - ball.position);
				return vec.normalized;
			}
			Vector3 vec2 = to.position - from.position;
			return vec2.normalized;
		}

	}

	public Vector3 forward{
		get{
			// 공과 타켓이 있는 경우.
			if (ball&&to) {
				Vector3 vec = (to.position - ball.position);
				// Dropping Y keeps the direction level, whereas forward_real keeps the vertical
				// component.
				vec.y = 0;
				return vec.normalized;
			}
			//기본. from과 to를 이용한 타켓 vector를 구한다.
			Vector3 vec2 = to.position - from.position;
			vec2.y = 0;
			return vec2.normalized;
		}

	}

    private void Init() {
        if (tee == null) { tee = new GameObject("_TC_TEE").transform; }
        if (from == null) { from = new GameObject("_TC_FROM").transform; }
        if (to == null) { to = new GameObject("_TC_TO").transform; }
        if (hole == null) { hole = new GameObject("_TC_HOLE").transform; }
        ball = null;
    }

}
