// Stand-in for CamBam: the geometry types of CamBam.Geom and CamBam.Geom.BSP that the plug-in calls.
using System;
using System.Collections.Generic;

namespace CamBam.Geom
{
    public struct Point2F
    {
        public double X, Y;
        public Point2F(double x, double y) { X = x; Y = y; }
        public static Point2F Undefined => new Point2F(double.NaN, double.NaN);
        public bool IsUndefined => double.IsNaN(X) || double.IsNaN(Y);
        public static double Distance(Point2F a, Point2F b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        public static Point2F operator +(Point2F a, Point2F b) => new Point2F(a.X + b.X, a.Y + b.Y);
        public static explicit operator Point2F(Point3F p) => new Point2F(p.X, p.Y);
        public static explicit operator Point3F(Point2F p) => new Point3F(p.X, p.Y, 0);
    }

    public struct Point3F
    {
        public double X, Y, Z;
        public Point3F(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Point3F Undefined => new Point3F(double.NaN, double.NaN, double.NaN);
        public bool IsUndefined => double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z);
        public static double Distance(Point3F a, Point3F b) =>
            Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));
        public static Point3F operator *(Point3F p, Matrix4x4F t)
        {
            double[,] m = t.m;
            return new Point3F(p.X * m[0, 0] + p.Y * m[1, 0] + p.Z * m[2, 0] + m[3, 0],
                p.X * m[0, 1] + p.Y * m[1, 1] + p.Z * m[2, 1] + m[3, 1],
                p.X * m[0, 2] + p.Y * m[1, 2] + p.Z * m[2, 2] + m[3, 2]);
        }
    }

    public struct Vector2F
    {
        public double X, Y;
        public Vector2F(Point2F from, Point2F to) { X = to.X - from.X; Y = to.Y - from.Y; }
        public Vector2F Unit()
        {
            double l = Math.Sqrt(X * X + Y * Y);
            return new Vector2F { X = X / l, Y = Y / l };
        }
        public static double DotProduct(Vector2F a, Vector2F b) => a.X * b.X + a.Y * b.Y;
        public static double Determinant(Vector2F a, Vector2F b) => a.X * b.Y - a.Y * b.X;
        public static Vector2F operator *(Vector2F v, Matrix3x3F m) =>
            new Vector2F { X = v.X * m.m11 + v.Y * m.m21, Y = v.X * m.m12 + v.Y * m.m22 };
    }

    // Row-vector convention: v' = v * M.
    public class Matrix3x3F
    {
        public double m11, m12, m13, m21, m22, m23, m31, m32, m33;
        public Matrix3x3F(double a11, double a12, double a13, double a21, double a22, double a23, double a31, double a32, double a33)
        {
            m11 = a11; m12 = a12; m13 = a13; m21 = a21; m22 = a22; m23 = a23; m31 = a31; m32 = a32; m33 = a33;
        }
    }

    // Row-vector convention: p' = [x y z 1] * m, the translation in row 3.
    public class Matrix4x4F
    {
        public double[,] m = new double[4, 4];

        public static Matrix4x4F Identity
        {
            get
            {
                Matrix4x4F r = new Matrix4x4F();
                for (int i = 0; i < 4; i++)
                    r.m[i, i] = 1;
                return r;
            }
        }

        public bool IsIdentity()
        {
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    if (m[i, j] != (i == j ? 1 : 0))
                        return false;
            return true;
        }

        public static Matrix4x4F operator *(Matrix4x4F a, Matrix4x4F b)
        {
            Matrix4x4F r = new Matrix4x4F();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r.m[i, j] += a.m[i, k] * b.m[k, j];
            return r;
        }
    }

    public struct Arc2F
    {
        Point2F _p1, _center;
        double _sweep;

        public Arc2F(Point2F p1, Point2F p2, double sweepDegrees)
        {
            _p1 = p1;
            _sweep = sweepDegrees * Math.PI / 180.0;
            _center = Center(p1, p2, _sweep);
        }

        // Centre of the arc from p1 to p2 turning sweep radians (positive = CCW).
        internal static Point2F Center(Point2F p1, Point2F p2, double sweep)
        {
            double h = 0.5 / Math.Tan(sweep / 2);
            return new Point2F((p1.X + p2.X) / 2 - (p2.Y - p1.Y) * h, (p1.Y + p2.Y) / 2 + (p2.X - p1.X) * h);
        }

        public bool VectorInsideArc(Vector2F v)
        {
            double a = Math.Atan2(v.Y, v.X) - Math.Atan2(_p1.Y - _center.Y, _p1.X - _center.X);
            if (_sweep < 0)
                a = -a;
            a %= 2 * Math.PI;
            if (a < 0)
                a += 2 * Math.PI;
            return a <= Math.Abs(_sweep) + 1e-9;
        }
    }

    public struct Rect2F
    {
        public Point2F Min, Max;
        public Rect2F(Point2F min, Point2F max) { Min = min; Max = max; }
        public bool PointInside(Point3F p, double tolerance) =>
            p.X >= Min.X - tolerance && p.X <= Max.X + tolerance && p.Y >= Min.Y - tolerance && p.Y <= Max.Y + tolerance;
        internal bool Overlaps(Rect2F r, double tolerance) =>
            r.Max.X >= Min.X - tolerance && r.Min.X <= Max.X + tolerance && r.Max.Y >= Min.Y - tolerance && r.Min.Y <= Max.Y + tolerance;
    }
}

namespace CamBam.Geom.BSP
{
    public interface IBSPItem
    {
        bool IsInside(Rect2F box);
        bool RegionInside(Rect2F box);
    }

    public class BSPTaggedItem<T> : IBSPItem
    {
        IBSPItem _item;
        public T Tag;
        public BSPTaggedItem(IBSPItem item, T tag) { _item = item; Tag = tag; }
        public bool IsInside(Rect2F box) => _item.IsInside(box);
        public bool RegionInside(Rect2F box) => _item.RegionInside(box);
    }

    // A node splits its box in two halves once it holds more than MaxItems; an item that fits in
    // neither half alone stays in the node.
    public class BSPNode
    {
        public static double Tolerance = 1e-6;
        const int MaxItems = 8;
        Rect2F _box;
        List<IBSPItem> _items = new List<IBSPItem>();
        BSPNode _low, _high;

        public BSPNode(Point2F min, Point2F max) { _box = new Rect2F(min, max); }

        public void AddItem(IBSPItem item)
        {
            if (_low != null)
            {
                bool inLow = item.IsInside(_low._box), inHigh = item.IsInside(_high._box);
                if (inLow != inHigh)
                {
                    (inLow ? _low : _high).AddItem(item);
                    return;
                }
            }
            _items.Add(item);
            if (_low == null && _items.Count > MaxItems)
                Split();
        }

        void Split()
        {
            Point2F lowMax = _box.Max, highMin = _box.Min;
            if (_box.Max.X - _box.Min.X > _box.Max.Y - _box.Min.Y)
                lowMax.X = highMin.X = (_box.Min.X + _box.Max.X) / 2;
            else
                lowMax.Y = highMin.Y = (_box.Min.Y + _box.Max.Y) / 2;
            _low = new BSPNode(_box.Min, lowMax);
            _high = new BSPNode(highMin, _box.Max);
            List<IBSPItem> items = _items;
            _items = new List<IBSPItem>();
            foreach (IBSPItem item in items)
                AddItem(item);
        }

        public List<IBSPItem> GetNearItems(Point3F p, double tolerance)
        {
            List<IBSPItem> found = new List<IBSPItem>();
            Collect(new Rect2F(new Point2F(p.X - tolerance, p.Y - tolerance), new Point2F(p.X + tolerance, p.Y + tolerance)), found);
            return found;
        }

        void Collect(Rect2F box, List<IBSPItem> found)
        {
            foreach (IBSPItem item in _items)
                if (item.IsInside(box))
                    found.Add(item);
            if (_low == null)
                return;
            if (_low._box.Overlaps(box, Tolerance))
                _low.Collect(box, found);
            if (_high._box.Overlaps(box, Tolerance))
                _high.Collect(box, found);
        }
    }
}
