/*
 * Converts latitude/longitude to TM coordinates through the shared GeoTrans instance, then to map
 * positions scaled by static map-size fields, and converts between meters and yards. mapSize or
 * mapSizeMove must be set before the matching position method is called.
 */
using UnityEngine;

public class Utils
{
    public static float mapBasicSize = 5430;
    public static float mapSize;
    public static float mapRatio;
    public static float mapSizeMove;
    public static float mapRatioMove;

    public static float[] LatLngToTM(double lat, double lng)
    {
        double[] xy = GeoTrans.instance.LatLngToTm(lat, lng);

        return new float[2] {
            (float)xy[0],
            (float)xy[1]
        };
    }
    /// <summary>
    /// Input is a flat array of lat,lng pairs; a pair whose latitude is 0 is skipped and left as
    /// 0,0 in the result.
    /// </summary>
    public static float[] LatLngToTm(double[] latlng)
    {
        float[] tm = new float[latlng.Length];

        for (int i = 0; i < latlng.Length; i += 2)
        {
            if (latlng[i] == 0)
                continue;

            double[] xy = GeoTrans.instance.LatLngToTm(latlng[i], latlng[i + 1]);
            tm[i] = (float)xy[0];
            tm[i + 1] = (float)xy[1];
        }

        return tm;
    }

    public static float[] LatLngToPosMove(float tmStandardX, float tmStandardY, double[] latlng)
    {
        float[] tmlist = new float[latlng.Length];
        for (int i = 0; i < latlng.Length; i += 2)
        {
            if (latlng[i] == 0)
                continue;

            double[] xy = GeoTrans.instance.LatLngToTm(latlng[i], latlng[i + 1]);

            // Offset from the reference TM point times 2 (100/50) times this ratio; e.g. offset 10
            // with mapSizeMove 2715 gives ratio 2 and position 40.
            float ratio = mapBasicSize / mapSizeMove;

            float posX = (float)((xy[0] - tmStandardX) * 100f / 50f * ratio);
            float posY = (float)((xy[1] - tmStandardY) * 100f / 50f * ratio);

            tmlist[i] = posX;
            tmlist[i + 1] = posY;
        }

        return tmlist;
    }

    public static float[] LatLngToPos(float tmStandardX, float tmStandardY, double[] latlng)
    {
        float[] tmlist = new float[latlng.Length];
        for (int i = 0; i < latlng.Length; i += 2)
        {
            if (latlng[i] == 0)
                continue;

            double[] xy = GeoTrans.instance.LatLngToTm(latlng[i], latlng[i + 1]);

            // Unlike the Move variant, this also stores the ratio in the shared mapRatio field.
            mapRatio = mapBasicSize / mapSize;

            float posX = (float)((xy[0] - tmStandardX) * 100f / 50f * mapRatio);
            float posY = (float)((xy[1] - tmStandardY) * 100f / 50f * mapRatio);

            tmlist[i] = posX;
            tmlist[i + 1] = posY;
        }

        return tmlist;
    }
    /// <summary>
    /// TM으로 위도 경도값 배열을 반환함
    /// </summary>
    public static double[] TmToLatLngReplay(float[] tm)
    {
        // Only the first two elements are read; each result is narrowed to float before being
        // returned as double.
        double[] latlng = GeoTrans.instance.TmToLatLng(tm[0], tm[1]);
        double lat = (float)latlng[0];
        double lng = (float)latlng[1];
        return new double[] {
            lat,
            lng,
        };
    }
    public static int MeterToYard(int meter)
    {
        // The cast truncates toward zero, so 100 meters yields 109.
        return (int)(meter * 1.093613f);
    }
    public static float MeterToYard(float meter)
    {
        return meter * 1.093613f;
    }
    public static int YardToMeter(int yard)
    {
        return (int)(yard * 0.9144f);
    }
    public static float YardToMeter(float yard)
    {
        return yard * 0.9144f;
    }
}

/// <summary>
/// Holds a plain x,y pair of doubles.
/// </summary>
public class DaumCroodOutput
{
    public double x;
    public double y;
}
