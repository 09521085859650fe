using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A chain of cubic Bezier curves in local space: points 3k are the joints, the two points between
/// them are handles, and each joint keeps its handles Free, Aligned or Mirrored.
/// </summary>
public class BezierSpline : MonoBehaviour
{
    [SerializeField] private List<Vector3> points = new List<Vector3> { Vector3.zero };
    [SerializeField] private List<BezierControlPointMode> modes = new List<BezierControlPointMode> { BezierControlPointMode.Free };

    public int CurveCount
    {
        get { return (points.Count - 1) / 3; }
    }

    /// <summary>
    /// Leaves a single point at the local origin.
    /// </summary>
    public void Clear()
    {
        points = new List<Vector3> { Vector3.zero };
        modes = new List<BezierControlPointMode> { BezierControlPointMode.Free };
    }

    public Vector3 GetControlPoint(int index)
    {
        return points[index];
    }

    /// <summary>
    /// Moving a joint moves its handles with it.
    /// </summary>
    public void SetControlPoint(int index, Vector3 point)
    {
        if (index % 3 == 0)
        {
            Vector3 delta = point - points[index];
            if (index > 0)
                points[index - 1] += delta;
            if (index + 1 < points.Count)
                points[index + 1] += delta;
        }
        points[index] = point;
        EnforceMode(index);
    }

    public void SetControlPointMode(int index, BezierControlPointMode mode)
    {
        modes[(index + 1) / 3] = mode;
        EnforceMode(index);
    }

    /// <summary>
    /// The last point, given in world space.
    /// </summary>
    public void SetLastPoint(Vector3 point)
    {
        SetControlPoint(points.Count - 1, transform.InverseTransformPoint(point));
    }

    /// <summary>
    /// Appends count curves along local x from the last point, pointOffset between points.
    /// </summary>
    public void AddCurves(int count, BezierControlPointMode mode, float pointOffset)
    {
        Vector3 point = points[points.Count - 1];
        for (int i = 0; i < count * 3; i++)
        {
            point.x += pointOffset;
            points.Add(point);
        }
        for (int i = 0; i < count; i++)
            modes.Add(mode);
        EnforceMode(points.Count - 3 * count - 1);
    }

    /// <summary>
    /// Drops the curves before fromCurve, so that curve becomes the first.
    /// </summary>
    public void ShiftCurves(int fromCurve)
    {
        points.RemoveRange(0, fromCurve * 3);
        modes.RemoveRange(0, fromCurve);
    }

    /// <summary>
    /// A point in world space; t runs 0..1 over all curves.
    /// </summary>
    public Vector3 GetPoint(float t)
    {
        int i;
        if (t >= 1f)
        {
            t = 1f;
            i = points.Count - 4;
        }
        else
        {
            t = Mathf.Clamp01(t) * CurveCount;
            i = (int)t;
            t -= i;
            i *= 3;
        }
        return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
    }

    /// <summary>
    /// Sets the handle opposite to the one at index from the mode of their joint; the end joints
    /// have a single handle.
    /// </summary>
    private void EnforceMode(int index)
    {
        int modeIndex = (index + 1) / 3;
        BezierControlPointMode mode = modes[modeIndex];
        if (mode == BezierControlPointMode.Free || modeIndex == 0 || modeIndex == modes.Count - 1)
            return;

        int middleIndex = modeIndex * 3;
        int fixedIndex, enforcedIndex;
        if (index <= middleIndex)
        {
            fixedIndex = middleIndex - 1;
            enforcedIndex = middleIndex + 1;
        }
        else
        {
            fixedIndex = middleIndex + 1;
            enforcedIndex = middleIndex - 1;
        }

        Vector3 middle = points[middleIndex];
        Vector3 enforcedTangent = middle - points[fixedIndex];
        if (mode == BezierControlPointMode.Aligned)
            enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, points[enforcedIndex]);
        points[enforcedIndex] = middle + enforcedTangent;
    }
}
