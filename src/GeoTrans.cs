/*
 * Converts between latitude/longitude and a Transverse Mercator grid in metres through ProjNet.
 * Awake builds both directions once from the WKT and publishes the component in the static
 * instance, so neither method works before Awake has run.
 */
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using UnityEngine;

/// <summary>
/// 위경도와 TM(중부원점: GRS80, 38N 127E, 축척 1, 가산 200000 / 500000 m) 사이의 변환.
/// </summary>
public class GeoTrans : MonoBehaviour
{
    public static GeoTrans instance;

    private const string TM_WKT = "PROJCS[\"TM Central\",GEOGCS[\"GRS80\",DATUM[\"GRS80\",SPHEROID[\"GRS 1980\",6378137,298.257222101]],"
        + "PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],"
        + "PARAMETER[\"latitude_of_origin\",38],PARAMETER[\"central_meridian\",127],PARAMETER[\"scale_factor\",1],"
        + "PARAMETER[\"false_easting\",200000],PARAMETER[\"false_northing\",500000],UNIT[\"metre\",1]]";

    private MathTransform _to_tm;
    private MathTransform _to_latlng;

    void Awake()
    {
        instance = this;

        // The WKT is a PROJCS, so the cast to ProjectedCoordinateSystem holds, and its embedded
        // GEOGCS is used as the source system.
        var tm = (ProjectedCoordinateSystem)new CoordinateSystemFactory().CreateFromWkt(TM_WKT);
        var transformation = new CoordinateTransformationFactory().CreateFromCoordinateSystems(tm.GeographicCoordinateSystem, tm);
        _to_tm = transformation.MathTransform;
        // The backward direction is the inverse of the same transform, so both directions share
        // one definition.
        _to_latlng = transformation.MathTransform.Inverse();
    }

    /// <returns>{ x, y }</returns>
    public double[] LatLngToTm(double lat, double lng)
    {
        // ProjNet takes geographic points as (x = longitude, y = latitude), so the arguments go in
        // swapped.
        var xy = _to_tm.Transform(lng, lat);
        return new double[] { xy.x, xy.y };
    }

    /// <returns>{ lat, lng }</returns>
    public double[] TmToLatLng(double x, double y)
    {
        var lnglat = _to_latlng.Transform(x, y);
        // The result comes back as (longitude, latitude) and is swapped to { lat, lng }.
        return new double[] { lnglat.y, lnglat.x };
    }
}
