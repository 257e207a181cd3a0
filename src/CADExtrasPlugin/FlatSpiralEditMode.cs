/*
 * Builds an Archimedean spiral polyline. The base class collects the clicks and calls
 * PointsPicked, which samples the spiral so that its radius grows linearly from zero at the centre
 * to the outer point's distance.
 */
using System;
using CamBam;
using CamBam.CAD;
using CamBam.Geom;
using CamBam.UI;

namespace CADExtras
{
    // First click the centre (unless DefaultValue holds it), second click the outer point: returns an
    // Archimedean spiral from the centre out to the outer point, StepOver further out each turn.
    public class FlatSpiralEditMode : PointPickEditMode
    {
        public double StepOver;
        public RotationDirection SpiralDirection;
        public object DefaultValue;

        public FlatSpiralEditMode(ICADView iv) : base(iv)
        {
        }

        /// <summary>
        /// When DefaultValue holds a Point3F, only the outer point is clicked, and PointsPicked
        /// reads the centre from DefaultValue instead of _points[0].
        /// </summary>
        protected override int PointCount => DefaultValue is Point3F ? 1 : 2;

        protected override void PointsPicked()
        {
            Point3F centre = DefaultValue is Point3F ? (Point3F)DefaultValue : _points[0];
            Point3F outer = _points[_points.Count - 1];
            double radius = Point2F.Distance((Point2F)centre, (Point2F)outer);
            double turns = radius / StepOver;
            double end_angle = Math.Atan2(outer.Y - centre.Y, outer.X - centre.X);
            double sign = (SpiralDirection == RotationDirection.CW) ? -1.0 : 1.0;
            int steps = Math.Max(1, (int)Math.Ceiling(turns * SpiralGenerator.StepsPerTurn));
            Polyline spiral = new Polyline();
            for (int i = 0; i <= steps; i++)
            {
                double f = (double)i / steps;
                // The angle is counted back from end_angle, so the last sample (f = 1) lands
                // exactly on the outer point. The first sample is turns full turns earlier, and
                // sign mirrors this for CW.
                double a = end_angle - sign * 2.0 * Math.PI * turns * (1.0 - f);
                spiral.Points.Add(new PolylineItem(new Point3F(centre.X + radius * f * Math.Cos(a), centre.Y + radius * f * Math.Sin(a), centre.Z), 0));
            }
            ReturnValue = spiral;
            ReturnOK();
        }
    }
}
