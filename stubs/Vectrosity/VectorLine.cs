// Stand-in for the Vectrosity plug-in: VectorLine as a point list holder (src/ only uses it to sample curves).
// MakeCurve samples the cubic Bezier of each (anchor, control, anchor, control) group into points2, using as
// many points as the list holds (its Count, or its Capacity when it was made empty with a capacity).
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete, Points }

    public class VectorLine
    {
        public string name;
        public List<Vector2> points2;
        public float lineWidth;
        public LineType lineType;
        public bool active = true;

        public VectorLine(string name, List<Vector2> points, float width, LineType lineType)
        {
            this.name = name; points2 = points ?? new List<Vector2>(); lineWidth = width; this.lineType = lineType;
        }

        public void MakeCurve(Vector2[] curvePoints) => MakeCurve(curvePoints, -1);

        // Discrete lines get a (start, end) pair per segment; continuous ones share the points between segments.
        public void MakeCurve(Vector2[] curvePoints, int segments)
        {
            if (curvePoints == null || curvePoints.Length < 4 || curvePoints.Length % 4 != 0)
            {
                Debug.LogError("VectorLine.MakeCurve: the curve points must be groups of 4 (anchor, control, anchor, control)");
                return;
            }
            int curves = curvePoints.Length / 4;
            int budget = points2.Count > 0 ? points2.Count : points2.Capacity;
            bool discrete = lineType == LineType.Discrete;
            if (segments <= 0) segments = discrete ? budget / 2 / curves : (budget - curves) / curves;
            if (segments < 1)
            {
                Debug.LogError("VectorLine.MakeCurve: the line has too few points for " + curves + " curve(s)");
                return;
            }
            points2.Clear();
            for (int c = 0; c < curves; c++)
            {
                Vector2 p0 = curvePoints[c * 4], p1 = curvePoints[c * 4 + 1], p3 = curvePoints[c * 4 + 2], p2 = curvePoints[c * 4 + 3];
                for (int s = 0; s < segments; s++)
                {
                    var a = Bezier(p0, p1, p2, p3, (float)s / segments);
                    var b = Bezier(p0, p1, p2, p3, (float)(s + 1) / segments);
                    if (discrete || s == 0) points2.Add(a);
                    points2.Add(b);
                }
            }
        }

        static Vector2 Bezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
        {
            float u = 1f - t;
            float a = u * u * u, b = 3f * u * u * t, c = 3f * u * t * t, d = t * t * t;
            return new Vector2(a * p0.x + b * p1.x + c * p2.x + d * p3.x, a * p0.y + b * p1.y + c * p2.y + d * p3.y);
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line != null) line.active = false;
            line = null;
        }
    }
}
