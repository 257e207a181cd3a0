/*
 * Provides two commands on the surfaces in the current selection; each adds its results to the
 * active layer under one undo point via AddToDrawing. FeatureExtract keeps every triangle edge
 * that belongs to one triangle, to three or more, or to two whose normals are more than
 * FeatureAngleDegrees apart. It then joins these two-point pieces with PolylineJoiner3D.
 * SurfaceProject samples each selected line or polyline at a fixed pitch and lifts each sample to
 * the highest triangle above or below it in XY, which HeightAt finds with barycentric weights.
 */
using System;
using System.Collections.Generic;
using CamBam;
using CamBam.CAD;
using CamBam.Geom;
using CamBam.UI;

namespace CADExtras
{
    public class SurfaceCAD
    {
        // Two triangles whose normals differ by more than this share a feature edge.
        public const double FeatureAngleDegrees = 20.0;

        // The feature edges of the selected surfaces (border edges and sharp edges), joined end to end.
        public static void FeatureExtract(ICADView view)
        {
            List<Polyline> pieces = new List<Polyline>();
            foreach (Entity ent in view.Selection)
            {
                Surface surface = ent as Surface;
                if (surface == null)
                    continue;
                // The vertices are placed through the surface's Transform before use, so the
                // normals and output points are in drawing coordinates.
                List<Point3F> pts = surface.Points.ConvertAll(p => p * surface.Transform);
                // edge key (lower index, higher index) -> the normals of the triangles that use it
                Dictionary<Tuple<int, int>, List<double[]>> edges = new Dictionary<Tuple<int, int>, List<double[]>>();
                foreach (TriangleFace f in surface.Faces)
                {
                    double[] n = Normal(pts[f.A], pts[f.B], pts[f.C]);
                    AddEdge(edges, f.A, f.B, n);
                    AddEdge(edges, f.B, f.C, n);
                    AddEdge(edges, f.C, f.A, n);
                }
                double min_cos = Math.Cos(FeatureAngleDegrees * Math.PI / 180.0);
                foreach (KeyValuePair<Tuple<int, int>, List<double[]>> edge in edges)
                {
                    List<double[]> ns = edge.Value;
                    // An edge is skipped only when exactly two triangles share it and their
                    // normals are close. The dot product of unit normals is the cosine of their
                    // angle, and 20 degrees gives min_cos ≈ 0.94. Border edges and edges shared by
                    // three or more triangles are kept.
                    if (ns.Count == 2 && ns[0][0] * ns[1][0] + ns[0][1] * ns[1][1] + ns[0][2] * ns[1][2] >= min_cos)
                        continue;
                    Polyline piece = new Polyline();
                    piece.Points.Add(new PolylineItem(pts[edge.Key.Item1], 0));
                    piece.Points.Add(new PolylineItem(pts[edge.Key.Item2], 0));
                    pieces.Add(piece);
                }
            }
            PolylineJoiner3D joiner = new PolylineJoiner3D(pieces);
            joiner.JoinPolylines(CamBamConfig.Defaults.GeneralTolerance);
            // The result holds the joined chains first, then each original piece whose index is
            // not in UsedPolylinesIndex.
            List<Entity> result = new List<Entity>(joiner.JoinedPolylines);
            for (int i = 0; i < joiner.Polylines.Count; i++)
                if (!joiner.UsedPolylinesIndex.ContainsKey(i))
                    result.Add(joiner.Polylines[i]);
            AddToDrawing(view, result);
        }

        // For each selected line or polyline, a 3D polyline along it, a point every pitch, each at the
        // height of the highest selected surface above or below it.
        public static void SurfaceProject(ICADView view, double pitch)
        {
            // Triangles from all selected surfaces are pooled, so a path can take its height from
            // any of them.
            List<Point3F[]> triangles = new List<Point3F[]>();
            foreach (Entity ent in view.Selection)
            {
                Surface surface = ent as Surface;
                if (surface == null)
                    continue;
                List<Point3F> pts = surface.Points.ConvertAll(p => p * surface.Transform);
                foreach (TriangleFace f in surface.Faces)
                    triangles.Add(new Point3F[] { pts[f.A], pts[f.B], pts[f.C] });
            }
            List<Entity> result = new List<Entity>();
            foreach (Entity ent in view.Selection)
            {
                Polyline path;
                if (ent is Line)
                {
                    Line line = (Line)ent;
                    path = new Polyline();
                    path.Points.Add(new PolylineItem(line.Points[0] * line.Transform, 0));
                    path.Points.Add(new PolylineItem(line.Points[1] * line.Transform, 0));
                }
                else if (ent is Polyline)
                {
                    // The transformation is applied to a new Polyline built from the selected one,
                    // and the copy is what gets sampled.
                    path = new Polyline((Polyline)ent);
                    path.ApplyTransformation();
                }
                else
                    continue;
                XPolyline xp = new XPolyline(path);
                double length = SpiralGenerator.Length(xp);
                double z0 = path.Points[0].Point.Z, z1 = path.Points[path.Points.Count - 1].Point.Z;
                Polyline projected = new Polyline();
                // Samples fall at 0, pitch, 2·pitch and so on, plus the exact end. For example,
                // length 10 with pitch 3 gives steps = 4 and s = 0, 3, 6, 9, 10.
                int steps = Math.Max(1, (int)Math.Ceiling(length / pitch));
                for (int i = 0; i <= steps; i++)
                {
                    double s = (i < steps) ? i * pitch : length;
                    double direction;
                    Point2F p = SpiralGenerator.PointAlong(xp, s, out direction);
                    // A sample with no triangle under or over it keeps this height, interpolated
                    // by distance between the path's end Zs.
                    double z = (length > 0) ? z0 + (z1 - z0) * s / length : z0;
                    bool found = false;
                    foreach (Point3F[] t in triangles)
                    {
                        double h;
                        // The first triangle hit sets z outright, and later hits only raise it.
                        // The highest surface therefore wins, even where it is below the path.
                        if (HeightAt(t, p, out h) && (!found || h > z))
                        {
                            z = h;
                            found = true;
                        }
                    }
                    projected.Points.Add(new PolylineItem(new Point3F(p.X, p.Y, z), 0));
                }
                result.Add(projected);
            }
            AddToDrawing(view, result);
        }

        static void AddToDrawing(ICADView view, List<Entity> entities)
        {
            // With nothing to add, no undo point is made.
            if (entities.Count == 0)
                return;
            CamBamUI.MainUI.UndoBuffer.AddUndoPoint("");
            view.CADFile.Add(entities, view.CADFile.EnsureActiveLayer(true));
            view.RefreshView();
        }

        static void AddEdge(Dictionary<Tuple<int, int>, List<double[]>> edges, int a, int b, double[] normal)
        {
            // The key is ordered so that the A-B and B-A sides of neighbouring triangles land in
            // one entry.
            Tuple<int, int> key = Tuple.Create(Math.Min(a, b), Math.Max(a, b));
            List<double[]> normals;
            if (!edges.TryGetValue(key, out normals))
                edges.Add(key, normals = new List<double[]>());
            normals.Add(normal);
        }

        static double[] Normal(Point3F a, Point3F b, Point3F c)
        {
            double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
            double vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
            double[] n = { uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx };
            double l = Math.Sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
            // A zero-area triangle gives l = 0 and NaN components. Any dot product with NaN fails
            // the >= test, so that triangle's edges are kept.
            return new double[] { n[0] / l, n[1] / l, n[2] / l };
        }

        // The height of triangle t straight above or below p, when p lies inside it in XY.
        static bool HeightAt(Point3F[] t, Point2F p, out double z)
        {
            Point3F a = t[0], b = t[1], c = t[2];
            // d is twice the signed XY area of the triangle. u, v and w are p's barycentric
            // weights for a, b and c, and all three lie between 0 and 1 when p is inside.
            double d = (b.Y - c.Y) * (a.X - c.X) + (c.X - b.X) * (a.Y - c.Y);
            double u = ((b.Y - c.Y) * (p.X - c.X) + (c.X - b.X) * (p.Y - c.Y)) / d;
            double v = ((c.Y - a.Y) * (p.X - c.X) + (a.X - c.X) * (p.Y - c.Y)) / d;
            double w = 1.0 - u - v;
            z = u * a.Z + v * b.Z + w * c.Z;
            const double eps = 1e-9;
            // eps lets points on an edge or a vertex count as inside despite rounding. A triangle
            // that is edge-on from above has d = 0 and is rejected.
            return d != 0 && u >= -eps && v >= -eps && w >= -eps;
        }
    }
}
