using UnityEngine;

public partial class BallMover
{
    /// <summary>
    /// Intersections of the line lineStart→linePoint with the circle (cx, cy, radius): 0, 1 or 2.
    /// With two, point is the one nearer lineStart (the ball centre touching the corner); with one,
    /// the tangent point. reflect is the line's direction reflected on (point - centre).normalized.
    /// </summary>
    private int FindLineCircleIntersections(float cx, float cy, float radius, Vector2 lineStart, Vector2 linePoint, out Vector2 point, out Vector2 reflect)
    {
        Vector2 centre = new Vector2(cx, cy);
        Vector2 d = linePoint - lineStart;
        Vector2 f = lineStart - centre;
        float a = Vector2.Dot(d, d);
        float b = 2f * Vector2.Dot(f, d);
        float c = Vector2.Dot(f, f) - radius * radius;
        float det = b * b - 4f * a * c;

        point = Vector2.zero;
        reflect = Vector2.zero;
        if (a < 0.0000001f || det < 0f)
        {
            return 0;
        }

        int count;
        float t;
        if (det == 0f)
        {
            count = 1;
            t = -b / (2f * a);
        }
        else
        {
            count = 2;
            float t1 = (-b - Mathf.Sqrt(det)) / (2f * a);
            float t2 = (-b + Mathf.Sqrt(det)) / (2f * a);
            t = (Mathf.Abs(t1) <= Mathf.Abs(t2)) ? t1 : t2;
        }

        point = lineStart + d * t;
        reflect = Vector2.Reflect(d.normalized, (point - centre).normalized);
        return count;
    }
}
