/*
 * Converts between TM coordinates (offsets from a standard point) and scene positions, snaps
 * positions onto the ground with a downward raycast, converts metres and yards, and formats
 * distances. TmToPosition3/Position3ToTm form one inverse pair, and TmToPosition2/Position2ToTm
 * form another. The scene-position distance string goes through Position3ToTm before measuring.
 */
using UnityEngine;

public class PalmGolfMath
{
    /// <summary>
    /// Every raycast in this class uses this mask, so only colliders matching it can supply a
    /// height.
    /// </summary>
    static int mask_layer = LayerMaskExtensions.Create(new string[]{"Terrain","Water"});
    
    /// <summary>
    /// Casts from height 5000 straight down at the same x and z. On a miss pos is left unchanged
    /// and, unlike the overload below, nothing is logged.
    /// </summary>
    static public void GetPositionOnTerrain( ref Vector3 pos )
    {
        var ray = new Ray(new Vector3( pos.x, 5000, pos.z ), Vector3.down );
        RaycastHit hit;
        if ( Physics.Raycast(ray, out hit, Mathf.Infinity, mask_layer ) )
        {
            pos.y = hit.point.y;
            return;
        }
    }
    static public Vector3 GetPositionOnTerrain(Vector3 pos )
    {
        var ray = new Ray(new Vector3( pos.x, 5000, pos.z ), Vector3.down );
        RaycastHit hit;
        if ( Physics.Raycast(ray, out hit, Mathf.Infinity, mask_layer ) )
        {
            pos.y = hit.point.y;
        }
        else
        {
            Debug.LogError( "ERROR HIT ");
        }
        return pos;
    }
    
    /// <summary>
    /// Puts the standard point at the map centre. For example, x = standard + 100 with mapWidth
    /// 1000 gives 100 × 1.004 + 500 = 600.4. The height is the ground there, or 0 if the ray
    /// misses.
    /// </summary>
    static public Vector3 TmToPosition3( double x, double z, double tmStandardX, double tmStandardY, float mapWidth, float mapLength )
    {
        var cx = (float)(( x - tmStandardX ) *  1.004f) + mapWidth * 0.5f;
        var cz = (float)(( z - tmStandardY ) *  1.004f) + mapLength * 0.5f;
        var cy = 0.0f;
        
        var ray = new Ray(new Vector3( cx, 5000, cz ), Vector3.down );
        RaycastHit hit;
        if ( Physics.Raycast(ray, out hit, Mathf.Infinity, mask_layer ) )
        {
            cy = hit.point.y;
        }
        return new Vector3(cx, cy, cz);
    }
    static public Vector2 Position3ToTm( double x, double y, double tmStandardX, double tmStandardY, float mapWidth, float mapLength )
    {
        // Undoes TmToPosition3 on the horizontal axes, so y here is the scene z. For example,
        // (600.4 − 500) / 1.004 + standard = standard + 100.
        var cx = ( ( x - mapWidth * 0.5f ) / 1.004f ) + tmStandardX;
        var cy = ( ( y - mapLength * 0.5f ) / 1.004f ) + tmStandardY;

        return new Vector2( (float)cx, (float)cy );
    }

    static public Vector2 TmToPosition2( double x, double y, double tmStandardX, double tmStandardY, float mapWidth, float mapLength )
    {
        // Scales the offset by 2 × Utils.mapBasicSize / mapWidth, with no centring, and
        // Position2ToTm reverses it. When mapBasicSize equals mapWidth, an offset of 10 becomes 20
        // and converts back to 10.
        var cx = (float)( x - tmStandardX ) *  2 * Utils.mapBasicSize / mapWidth;
        var cy = (float)( y - tmStandardY ) *  2 * Utils.mapBasicSize / mapLength;
        return new Vector2(cx, cy);
    }
    static public Vector2 Position2ToTm( double x, double y, double tmStandardX, double tmStandardY, float mapWidth, float mapLength )
    {
        var cx = (float)( ( x / 2 ) / ( Utils.mapBasicSize / mapWidth  ) + tmStandardX );
        var cy = (float)( ( y / 2 ) / ( Utils.mapBasicSize / mapLength ) + tmStandardY );
        return new Vector2( cx, cy );
    }

    static public int MeterToYard( int meter )
    {
        // The int overloads truncate toward zero: 100 m gives 109 yards, and 100 yards gives 91 m.
        return (int)( meter  * 1.093613F );
    }
    static public float MeterToYard( float meter )
    {
        return meter * 1.093613F;
    }
    static public int YardToMeter( int yard )
    {
        return (int)( yard  * 0.9144F );
    }

    static public float YardToMeter( float yard )
    {
        return yard * 0.9144F;
    }
    static private string GetDistanceString( float tm_x1, float tm_y1, float tm_x2, float tm_y2, int ext = 0 )
    {
        if ( 0 != ext )
        {
            // Non-zero ext prints yards and zero prints metres, both with one decimal. For
            // example, 100 m with ext 1 gives "109.4y".
            return string.Format("{0:0.0}y", MeterToYard(Vector2.Distance( new Vector2(tm_x1, tm_y1), new Vector2(tm_x2, tm_y2))));
        }
        else
        {
            return string.Format("{0:0.0}m", Vector2.Distance( new Vector2(tm_x1, tm_y1), new Vector2(tm_x2, tm_y2)));
        }
    }
    static public string GetDistanceString( Vector2 tm1, Vector2 tm2, int ext = 0 )
    {
        return GetDistanceString( tm1.x, tm1.y, tm2.x, tm2.y, ext );
    }

    static internal string GetDistanceString(Vector3 first_pos, Vector3 last_pos, Vector2 tm_std, Vector2 terrain_size)
    {
        //tm_std와 terrain_size는 OnBallSetup 이벤트로부터 가져올것.
        var beginTm = PalmGolfMath.Position3ToTm(first_pos.x, first_pos.z,tm_std.x, tm_std.y,terrain_size.x, terrain_size.y );
        var lastTm = PalmGolfMath.Position3ToTm(last_pos.x, last_pos.z,tm_std.x, tm_std.y,terrain_size.x, terrain_size.y );
        // Height is dropped, and the result is always in metres.
        return GetDistanceString(beginTm, lastTm, 0);

        
    }

    /// <summary>
    /// Rotates counter-clockwise by angle degrees: (1,0) at 90 gives about (0,1).
    /// </summary>
    static public Vector2 RotateVector2(Vector2 v, float angle )
    {
        var ang = angle * Mathf.Deg2Rad;
        var x = v.x * Mathf.Cos( ang ) - v.y * Mathf.Sin( ang );
        var y = v.x * Mathf.Sin( ang ) + v.y * Mathf.Cos( ang );
        return new Vector2(x,y);
    }

}
