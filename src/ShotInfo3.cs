/*
 * Holds one shot's start and end states and the list of points along its path.
 */
using UnityEngine;
using System.Collections.Generic;


public class ShotInfo3
{
    public DBCNPSShot.ShotState start_state = DBCNPSShot.ShotState.None;
    public DBCNPSShot.ShotState end_state = DBCNPSShot.ShotState.None;
    public List<Vector3> points = new List<Vector3>();
}
