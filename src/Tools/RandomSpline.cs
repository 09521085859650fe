/*
 * Builds a randomly wavy Bezier path segment by segment on a BezierSpline placed on a new child
 * object. GenCurvesData plans how many curves span a distance, the offset step, and random
 * control-point offsets. AddCurves then appends those curves, pins the last control point to the
 * destination, and shifts the handles by the planned offsets. Each AddCurves call takes data from
 * a GenCurvesData call. Its CurvesType decides whether the start handle, the end handle, or both
 * are placed explicitly.
 */
using UnityEngine;

namespace Galtenor.Tools
{
    public class RandomSpline
    {
        [System.Serializable]
        public struct SplineParams
        {
            public float ApproxPointStep;
            public float StartOffsetMult;
            public float CurveOffsetMult;
        }

        public struct CurvesData
        {
            public int Curves;
            public float PointOffset;
            public Vector3 OffsetStart;
            public Vector3 OffsetEnd;
            public Vector3[,] OffsetCurves;
        }

        public enum CurvesType
        {
            Begin = 0, BeginNext = 1, Middle = 2, End = 3
        }

        private BezierSpline Spline;
        private SplineParams Params;

        public RandomSpline(Transform container, Vector3 position, SplineParams splineParams)
        {
            Params = splineParams;
            Spline = new GameObject("Spline").AddComponent<BezierSpline>();
            Spline.transform.SetParent(container);
            // The spline object is turned -90 degrees about Y. Offsets given along local X are
            // therefore rotated in world space.
            Spline.transform.localRotation = Quaternion.Euler(0f, -90f, 0f);
            Spline.transform.position = position;
        }

        public void Reset(Vector3 position, bool clear = true)
        {
            if (clear)
            {
                Spline.Clear();
            }
            Spline.transform.position = position;
        }

        public void SetLastPoint(Vector3 point)
        {
            Spline.SetLastPoint(point);
        }

        public Vector3 GetPoint(float t)
        {
            return Spline.GetPoint(t);
        }

        public CurvesData GenCurvesData(Vector3 fromPosition, Vector3 toPosition, bool bwd = false)
        {
            CurvesData data = new CurvesData();

            float distance = Vector3.Distance(fromPosition, toPosition);

            // Each curve covers about three point steps. Example: distance 10 and step 1 give
            // RoundToInt(3.33) = 3 curves, and then PointOffset = 10/9, about 1.11.
            data.Curves = Mathf.RoundToInt(distance / (3f * Params.ApproxPointStep));

            if (data.Curves < 1)
            {
                data.Curves = 1;
            }

            data.PointOffset = distance / (3f * data.Curves);

            int direction = bwd ? -1 : 1;
            data.PointOffset *= direction;

            // Moving forward with PointOffset 1.11 and StartOffsetMult 3, the start handle's X
            // lies between 1.11 and 3.33.
            data.OffsetStart = new Vector3(
                Random.Range(data.PointOffset, data.PointOffset * Params.StartOffsetMult) * direction, 0f, 0f
            );
            data.OffsetEnd = GetRandomOffsetVect(data.PointOffset, bwd);

            // One row for each joint between consecutive new curves, so Curves-1 rows. Each row
            // holds two offsets: one for the joint point and one for the handle before it. A
            // single curve gives zero rows.
            data.OffsetCurves = new Vector3[data.Curves - 1, 2];

            for (int i = 1; i < data.Curves; i++)
            {
                data.OffsetCurves[i - 1, 0] = GetRandomOffsetVect(data.PointOffset, bwd);
                data.OffsetCurves[i - 1, 1] = GetRandomOffsetVect(data.PointOffset, bwd);
            }
            return data;
        }

        public void AddCurves(Vector3 destination, CurvesData data, CurvesType type)
        {
            Spline.AddCurves(data.Curves, BezierControlPointMode.Mirrored, data.PointOffset);

            if (type == CurvesType.Middle || type == CurvesType.BeginNext)
            {
                Spline.ShiftCurves(Spline.CurveCount - data.Curves);
            }

            // CurveCount*3 is the index of the final control point, because the code treats each
            // cubic curve as adding three points. The destination is converted into the spline's
            // local space before it is set.
            int n = Spline.CurveCount * 3;
            Spline.SetControlPoint(n, Spline.transform.InverseTransformPoint(destination));
            Spline.SetControlPointMode(n, BezierControlPointMode.Mirrored);

            // End places the handle before the destination at OffsetStart outright. The other
            // types shift that handle relative to where it already is.
            if (type == CurvesType.End)
            {
                Spline.SetControlPoint(n - 1, data.OffsetStart);
            }
            else
            {
                TranslateControlPoint(Spline, n - 1, data.OffsetEnd);
            }

            // Control point 1 is the first handle of the whole spline. Only the Begin types
            // overwrite it.
            if (type == CurvesType.Begin || type == CurvesType.BeginNext)
            {
                Spline.SetControlPoint(1, data.OffsetStart);
            }

            if (data.Curves < 2)
            {
                return;
            }
            for (int i = 1; i < data.Curves; i++)
            {
                // Counts joints back from the end. Example: CurveCount 3 and Curves 3 give joint 6
                // with handle 5, then joint 3 with handle 2.
                int cpoint = Spline.CurveCount * 3 - 3 * i;
                TranslateControlPoint(Spline, cpoint, data.OffsetCurves[i - 1, 0]);
                TranslateControlPoint(Spline, cpoint - 1, data.OffsetCurves[i - 1, 1]);
            }
        }

        private static void TranslateControlPoint(BezierSpline spline, int index, Vector3 offset)
        {
            Vector3 point = spline.GetControlPoint(index);
            spline.SetControlPoint(index, point + offset);
        }

        private Vector3 GetRandomOffsetVect(float pointOffset, bool bwd = false)
        {
            return new Vector3(
                GetRandomOffset(pointOffset, bwd),
                GetRandomOffset(pointOffset),
                GetRandomOffset(pointOffset));
        }

        /// <summary>
        /// Gives a magnitude between pointOffset and CurveOffsetMult*pointOffset with a random
        /// sign. When bwd is true the first branch is always taken; GetRandomOffsetVect passes bwd
        /// only for X.
        /// </summary>
        private float GetRandomOffset(float pointOffset, bool bwd = false)
        {
            return Random.value < 0.5f || bwd ?
                Random.Range(pointOffset, Params.CurveOffsetMult * pointOffset) :
                Random.Range(-Params.CurveOffsetMult * pointOffset, -pointOffset);
        }

        /// <summary>
        /// Returns a new struct on every read, so changing it does not affect later reads.
        /// </summary>
        public static SplineParams DefaultParams
        {
            get
            {
                return new SplineParams
                {
                    ApproxPointStep = 1.0f,
                    StartOffsetMult = 3.0f,
                    CurveOffsetMult = 2.0f
                };
            }
        }
    }
}
