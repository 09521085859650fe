// Stand-in for Settworks.Hexagons.HexCoord (an axial hex-grid coordinate): pointy-top hexes with corner radius 1, x to the right and y up.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Settworks.Hexagons
{
    // q steps to the right, r steps up and half a hex to the right. Scale may leave the grid, so
    // the coordinates are kept as floats; every hex made from whole numbers stays whole.
    public struct HexCoord
    {
        private static readonly float Sqrt3 = (float)Math.Sqrt(3.0);

        // The axial steps to the six neighbours, counter-clockwise from the right.
        private static readonly int[,] Directions = { { 1, 0 }, { 0, 1 }, { -1, 1 }, { -1, 0 }, { 0, -1 }, { 1, -1 } };

        public static readonly HexCoord origin = new HexCoord(0, 0);

        private float q;
        private float r;

        public HexCoord(int q, int r)
        {
            this.q = q;
            this.r = r;
        }

        private HexCoord(float q, float r)
        {
            this.q = q;
            this.r = r;
        }

        // The centre of the hex in the plane.
        public Vector2 Position()
        {
            return new Vector2(Sqrt3 * (q + r * 0.5f), 1.5f * r);
        }

        // The same hex with both coordinates multiplied, so its centre moves factor times further from the origin.
        public HexCoord Scale(float factor)
        {
            return new HexCoord(q * factor, r * factor);
        }

        // The index-th hex of the ring of that radius round the origin: index 0 is radius steps to the
        // right, and the ring runs counter-clockwise through 6 * radius hexes (the index wraps round).
        public static HexCoord AtPolar(int radius, int index)
        {
            if (radius == 0)
            {
                return origin;
            }
            int count = 6 * Math.Abs(radius);
            int i = ((index % count) + count) % count;
            int side = i / Math.Abs(radius);
            int step = i % Math.Abs(radius);
            int next = (side + 2) % 6;
            return new HexCoord(
                radius * Directions[side, 0] + step * Math.Sign(radius) * Directions[next, 0],
                radius * Directions[side, 1] + step * Math.Sign(radius) * Directions[next, 1]);
        }

        // The six corners of the hex in the plane, counter-clockwise, starting from corner first
        // (corner 0 is up and to the right of the centre, at 30 degrees).
        public IEnumerable<Vector2> Corners(int first = 0)
        {
            Vector2 centre = Position();
            List<Vector2> corners = new List<Vector2>(6);
            for (int k = 0; k < 6; k++)
            {
                double angle = (30.0 + 60.0 * (first + k)) * Math.PI / 180.0;
                corners.Add(new Vector2(centre.x + (float)Math.Cos(angle), centre.y + (float)Math.Sin(angle)));
            }
            return corners;
        }

        // The fractional (q, r) of a point in the plane: the inverse of Position.
        public static Vector2 VectorXYtoQR(Vector2 xy)
        {
            float r = xy.y / 1.5f;
            float q = xy.x / Sqrt3 - r * 0.5f;
            return new Vector2(q, r);
        }

        // The hex whose centre is nearest to fractional (q, r), by rounding the three cube coordinates.
        public static HexCoord FromQRVector(Vector2 qr)
        {
            float s = -qr.x - qr.y;
            double rq = Math.Round(qr.x);
            double rr = Math.Round(qr.y);
            double rs = Math.Round(s);
            double dq = Math.Abs(rq - qr.x);
            double dr = Math.Abs(rr - qr.y);
            double ds = Math.Abs(rs - s);
            if (dq > dr && dq > ds)
            {
                rq = -rr - rs;
            }
            else if (dr > ds)
            {
                rr = -rq - rs;
            }
            return new HexCoord((int)rq, (int)rr);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", q, r);
        }
    }
}
