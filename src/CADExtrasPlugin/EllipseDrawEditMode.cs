using System;
using CamBam.CAD;
using CamBam.Geom;
using CamBam.UI;

namespace CADExtras
{
    // First click the centre, second the end of the first axis, third a point at the second radius
    // from that axis: returns a closed polyline whose vertices lie on the ellipse.
    public class EllipseDrawEditMode : PointPickEditMode
    {
        const int Segments = 72;

        public EllipseDrawEditMode(ICADView iv) : base(iv)
        {
        }

        protected override int PointCount => 3;

        protected override void PointsPicked()
        {
            Point3F centre = _points[0];
            Vector2F axis = new Vector2F((Point2F)centre, (Point2F)_points[1]);
            double a = Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y);
            Vector2F u = axis.Unit();
            double b = Math.Abs(Vector2F.Determinant(u, new Vector2F((Point2F)centre, (Point2F)_points[2])));
            Polyline ellipse = new Polyline();
            ellipse.Closed = true;
            for (int i = 0; i < Segments; i++)
            {
                double t = 2.0 * Math.PI * i / Segments;
                double x = a * Math.Cos(t), y = b * Math.Sin(t);
                ellipse.Points.Add(new PolylineItem(new Point3F(centre.X + x * u.X - y * u.Y, centre.Y + x * u.Y + y * u.X, centre.Z), 0));
            }
            ReturnValue = ellipse;
            ReturnOK();
        }
    }
}
