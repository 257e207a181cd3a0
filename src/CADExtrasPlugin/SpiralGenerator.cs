/*
 * Generates curves that follow a polyline path: a looping spiral whose circle centre moves along
 * the path, or separate arcs spaced along it. Both methods wrap the path in an XPolyline, measure
 * it with Length and locate points and tangent directions with PointAlong. PointAlong walks the
 * segments from the start on every call. Every output point takes its Z from the path's first
 * point.
 */
using System;
using System.Collections.Generic;
using CamBam;
using CamBam.CAD;
using CamBam.Geom;

namespace CADExtras
{
    public class SpiralGenerator
    {
        // Points per full turn of a spiral.
        public const int StepsPerTurn = 36;

        // A circle of radius whose centre travels along the path, stepover further each full turn.
        public static Polyline GenerateSpiralPath(Polyline path, double radius, double stepover, RotationDirection drn)
        {
            XPolyline xp = new XPolyline(path);
            // There is one full turn per stepover of path length. For example, a path of 30 with
            // stepover 5 gives 6 turns, which is 216 steps at 36 per turn.
            double turns = Length(xp) / stepover;
            double sign = (drn == RotationDirection.CW) ? -1.0 : 1.0;
            double z = path.Points[0].Point.Z;
            int steps = Math.Max(1, (int)Math.Ceiling(turns * StepsPerTurn));
            Polyline spiral = new Polyline();
            for (int i = 0; i <= steps; i++)
            {
                // t counts turns, so by this sample the centre has moved t·stepover along the path
                // while the circle angle has advanced t full turns.
                double t = turns * i / steps;
                double direction;
                Point2F c = PointAlong(xp, t * stepover, out direction);
                double a = sign * 2.0 * Math.PI * t;
                spiral.Points.Add(new PolylineItem(new Point3F(c.X + radius * Math.Cos(a), c.Y + radius * Math.Sin(a), z), 0));
            }
            return spiral;
        }

        // One arc of radius at the path's start and every stepover along it, from start_angle to
        // max_angle measured from the path's direction there; CW mirrors the angles.
        public static List<Polyline> GenerateTrochoidalPath2(Polyline path, double radius, double stepover, RotationDirection drn, double start_angle, double max_angle)
        {
            XPolyline xp = new XPolyline(path);
            double length = Length(xp);
            double sign = (drn == RotationDirection.CW) ? -1.0 : 1.0;
            double sweep = sign * (max_angle - start_angle);
            double z = path.Points[0].Point.Z;
            List<Polyline> arcs = new List<Polyline>();
            // Arc centres fall at 0, stepover, 2·stepover and so on up to the length. The
            // tolerance keeps an end that is an exact multiple of stepover, so length 10 with
            // stepover 5 gives three arcs.
            for (int i = 0; i * stepover <= length + CamBamConfig.Defaults.GeneralTolerance; i++)
            {
                double direction;
                Point2F c = PointAlong(xp, i * stepover, out direction);
                double a = direction + sign * start_angle;
                Polyline arc = new Polyline();
                // The bulge is tan of a quarter of the included angle, which makes this two-point
                // polyline a circular arc with the given sweep.
                arc.Points.Add(new PolylineItem(new Point3F(c.X + radius * Math.Cos(a), c.Y + radius * Math.Sin(a), z), Math.Tan(sweep / 4.0)));
                arc.Points.Add(new PolylineItem(new Point3F(c.X + radius * Math.Cos(a + sweep), c.Y + radius * Math.Sin(a + sweep), z), 0));
                arcs.Add(arc);
            }
            return arcs;
        }

        internal static double Length(XPolyline xp)
        {
            double length = 0;
            for (XPolySegment seg = xp.FirstSegment; seg != null; seg = seg.NextSegment)
                length += seg.Length;
            return length;
        }

        // The point at distance s along the path, and the path's direction there (radians).
        internal static Point2F PointAlong(XPolyline xp, double s, out double direction)
        {
            XPolySegment seg = xp.FirstSegment;
            // Whole segments are skipped until s falls inside one. Past the end, the loop stops on
            // the last segment and f is clamped to 1, so the result is the path's end point.
            while (seg.NextSegment != null && s > seg.Length)
            {
                s -= seg.Length;
                seg = seg.NextSegment;
            }
            double f = (seg.Length > 0) ? Math.Min(s / seg.Length, 1.0) : 0.0;
            XPolySegArc arc = seg as XPolySegArc;
            if (arc == null)
            {
                direction = Math.Atan2(seg.P2.Y - seg.P1.Y, seg.P2.X - seg.P1.X);
                return new Point2F(seg.P1.X + (seg.P2.X - seg.P1.X) * f, seg.P1.Y + (seg.P2.Y - seg.P1.Y) * f);
            }
            double a = Math.Atan2(seg.P1.Y - arc.Center.Y, seg.P1.X - arc.Center.X) + arc.Sweep * f;
            // On an arc, the tangent is the radial angle turned a right angle in the direction of
            // the sweep.
            direction = a + Math.Sign(arc.Sweep) * Math.PI / 2.0;
            return new Point2F(arc.Center.X + arc.Radius * Math.Cos(a), arc.Center.Y + arc.Radius * Math.Sin(a));
        }
    }
}
