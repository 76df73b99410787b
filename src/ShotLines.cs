/*
 * Pairs a line's points (2D in ShotLines2, 3D in ShotLines3) with its start and end shot records
 * and their TM points. The parameterless constructors leave every field at its default.
 */
using UnityEngine;

public class ShotLines2
{
    public Vector2[] pos;
    public DBCNPSShot raw0;
    public DBCNPSShot raw1;

    public Vector2 tm0;       // 디버그용
    public Vector2 tm1;       // 디버그용

    // for debug
    public ShotLines2()
    {}

    public ShotLines2( Vector2[] pos, DBCNPSShot raw0, DBCNPSShot raw1, Vector2 tm0, Vector2 tm1 )
    {
        this.pos = pos; this.raw0 = raw0; this.raw1 = raw1;
        this.tm0 = tm0; this.tm1 = tm1;
    }

    /// <summary>
    /// True only when the end shot is a penalty and the start shot is not. A null raw0 or raw1
    /// throws.
    /// </summary>
    internal bool IsPaneltyShot()
    {
        return !raw0.IsPaneltyShot() && raw1.IsPaneltyShot();
    }
}

public class ShotLines3
{
    public Vector3[] pos;
    public DBCNPSShot raw0;     // Start
    public DBCNPSShot raw1;     // End

    public Vector2 tm0;     // 디버그용
    public Vector2 tm1;     // 디버그용

    public ShotLines3()
    { }

    public ShotLines3( Vector3[] pos, DBCNPSShot raw0, DBCNPSShot raw1, Vector2 tm0, Vector2 tm1 )
    {
        this.pos = pos; this.raw0 = raw0; this.raw1 = raw1;
        this.tm0 = tm0; this.tm1 = tm1;
    }

    internal bool IsPaneltyShot()
    {
        return !raw0.IsPaneltyShot() && raw1.IsPaneltyShot();
    }
}
