/*
 * Exercises the plug-in's drawing tools the way a user would, through Host. Each test starts a
 * fresh host holding the five-entity sample drawing, selects shapes by clicking drawing points,
 * clicks menu items by submenu and item position, and answers or cancels the dialogs they open.
 * Whatever a tool makes is read from the drawing's entity list at index 5 onward, or 6 once a
 * surface has been added. Expected positions come from the sample rectangle traced by
 * AlongRectangle, the pyramid's height profile, or hand-worked numbers compared to fixed decimal
 * places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CamBam;
using CamBam.CAD;
using CamBam.Geom;
using Xunit;

namespace CADExtras.Tests
{
    public class DrawTests
    {
        // The point at distance s along the sample rectangle (10, 10)-(50, 40), from its first corner.
        static Point2F AlongRectangle(double s)
        {
            // The closing corner repeats the first, so segment i always runs from c[i] to c[i +
            // 1]; the sides are 40, 30, 40 and 30, 140 in all.
            Point2F[] c = { new Point2F(10, 10), new Point2F(50, 10), new Point2F(50, 40), new Point2F(10, 40), new Point2F(10, 10) };
            for (int i = 0; ; i++)
            {
                double l = Point2F.Distance(c[i], c[i + 1]);
                // The i == 3 test keeps any s beyond 140 on the last side's line instead of
                // reading past the array; e.g. s = 50 passes the 40 long first side and lands 10
                // up the second, at (50, 20).
                if (s <= l || i == 3)
                    return new Point2F(c[i].X + (c[i + 1].X - c[i].X) * s / l, c[i].Y + (c[i + 1].Y - c[i].Y) * s / l);
                s -= l;
            }
        }

        /// <summary>
        /// Compares in plan only: the cast drops the Z of p.
        /// </summary>
        static double Distance(Point3F p, Point2F q) => Point2F.Distance((Point2F)p, q);

        [Fact]
        public void FlatSpiralGrowsByTheStepoverEachTurn()
        {
            Host host = new Host();
            // Item (0, 1) must open exactly one dialog, answered with stepover 2, radius 1,
            // clockwise; the two clicks then give the centre and the end point.
            Assert.Equal(1, Host.Dialogs(() => host.Item(0, 1).PerformClick(), Host.Spiral(2, 1, RotationDirection.CW)));
            host.Click(120, 85);
            host.Click(130, 85);
            // Six entities: the spiral is the only one added to the sample's five.
            Assert.Equal(6, host.Entities.Count);
            List<Point3F> p = ((Polyline)host.Entities[5]).Points.Select(i => i.Point).ToList();
            Point2F c = new Point2F(120, 85);
            Assert.Equal(0, Distance(p[0], c), 9);
            Assert.Equal(0, Distance(p.Last(), new Point2F(130, 85)), 9);
            double turned = 0;
            // Starts at 2 because p[0] is the centre itself, where the vector from c would be zero
            // and give no angle.
            for (int i = 2; i < p.Count; i++)
            {
                Vector2F a = new Vector2F(c, (Point2F)p[i - 1]), b = new Vector2F(c, (Point2F)p[i]);
                // Atan2 of the determinant and dot product gives the signed turn between
                // neighbouring vertices, negative for clockwise, so the sum tracks the total
                // rotation.
                turned += Math.Atan2(Vector2F.Determinant(a, b), Vector2F.DotProduct(a, b));
                // The radius must grow by the stepover 2 per full turn: a vertex 2 farther out
                // than p[1] must come after exactly -2π of turning.
                Assert.Equal(-2 * Math.PI * (Distance(p[i], c) - Distance(p[1], c)) / 2, turned, 6);
            }
        }

        [Fact]
        public void SpiralPathCirclesAlongTheSelectedShape()
        {
            Host host = new Host();
            host.Click(30, 10);
            // Click (30, 10) lands on the rectangle's bottom side; the path tool then runs with
            // stepover 2, radius 3, anticlockwise.
            Assert.Equal(1, Host.Dialogs(() => host.Item(0, 2).PerformClick(), Host.Spiral(2, 3, RotationDirection.CCW)));
            Assert.Equal(6, host.Entities.Count);
            List<PolylineItem> spiral = ((Polyline)host.Entities[5]).Points;
            int perTurn = SpiralGenerator.StepsPerTurn;
            // The 140 perimeter at 2 per turn gives 70 turns of perTurn vertices each, plus one
            // final vertex.
            Assert.Equal(140 / 2 * perTurn + 1, spiral.Count);
            for (int k = 0; k < spiral.Count; k++)
                Assert.Equal(3, Distance(spiral[k].Point, AlongRectangle(2.0 * k / perTurn)), 6);
        }

        [Fact]
        public void TrochoidalPathPutsAnArcEveryStepover()
        {
            Host host = new Host();
            host.Click(30, 10);
            Host.Dialogs(() => host.Item(0, 3).PerformClick(), Host.Spiral(5, 2, RotationDirection.CW));
            List<Polyline> arcs = host.Entities.Skip(5).Cast<Polyline>().ToList();
            // One arc at every 5 along the 140 perimeter, from 0 to 140 inclusive: 29 arcs.
            Assert.Equal(140 / 5 + 1, arcs.Count);
            for (int k = 0; k < arcs.Count; k++)
            {
                Point2F c = AlongRectangle(5.0 * k);
                Assert.Equal(2, Distance(arcs[k].Points[0].Point, c), 6);
                Assert.Equal(2, Distance(arcs[k].Points[1].Point, c), 6);
                // A bulge is the tangent of a quarter of the included angle, so each arc sweeps
                // 210 degrees clockwise.
                Assert.Equal(Math.Tan(-210 * Math.PI / 180 / 4), arcs[k].Points[0].Bulge, 9);
            }
            // CW: the first arc starts 15 degrees left of the path's direction (+X)
            Assert.Equal(10 + 2 * Math.Sin(15 * Math.PI / 180), arcs[0].Points[0].Point.Y, 9);
        }

        [Fact]
        public void EllipseVerticesLieOnTheClickedEllipse()
        {
            Host host = new Host();
            // The ellipse tool opens no dialog; its three clicks are the centre, one end of the
            // major axis, and a point fixing the minor semi-axis.
            host.Item(0, 4).PerformClick();
            host.Click(40, 90);
            host.Click(52, 99);
            host.Click(40, 95);
            Polyline ellipse = (Polyline)host.Entities.Last();
            Assert.Equal(6, host.Entities.Count);
            Assert.True(ellipse.Closed);
            // axis (12, 9): a = 15 along (0.8, 0.6); (40, 95) lies 4 from that axis
            foreach (PolylineItem v in ellipse.Points)
            {
                double dx = v.Point.X - 40, dy = v.Point.Y - 90;
                // Rotates the offset from the centre into the axis frame, x along (0.8, 0.6) and y
                // across it, so each vertex must satisfy x²/15² + y²/4² = 1.
                double x = dx * 0.8 + dy * 0.6, y = dy * 0.8 - dx * 0.6;
                Assert.Equal(1, x * x / 225 + y * y / 16, 9);
            }
        }

        [Fact]
        public void MirrorReflectsTheSelectionOnly()
        {
            Host host = new Host();
            Polyline path = (Polyline)host.Entities[2];
            // Snapshot of the vertices, taken before selecting and mirroring.
            List<PolylineItem> before = new List<PolylineItem>(path.Points);
            host.Click(25, 66);
            // Mirror tool; the two clicks fix the mirror line through (0, 80) and (10, 90).
            host.Item(2, 0).PerformClick();
            host.Click(0, 80);
            host.Click(10, 90);
            // across y = x + 80, (x, y) goes to (y - 80, x + 80) and arcs turn the other way
            Polyline placed = new Polyline(path);
            // The mirror is held in path's Transform; applying it to a copy bakes it into the
            // copy's points for comparison.
            placed.ApplyTransformation();
            for (int i = 0; i < before.Count; i++)
            {
                Assert.Equal(before[i].Point.Y - 80, placed.Points[i].Point.X, 9);
                Assert.Equal(before[i].Point.X + 80, placed.Points[i].Point.Y, 9);
                Assert.Equal(-before[i].Bulge, placed.Points[i].Bulge);
            }
            // Only the selected path gets a transform, and the whole mirror is one undo step.
            Assert.All(host.Entities.Where(e => e != path), e => Assert.True(e.Transform.IsIdentity()));
            Assert.Single(host.UI.UndoBuffer.UndoPoints);
        }

        [Fact]
        public void FeatureExtractGivesBordersAndRidgesOnly()
        {
            Host host = new Host();
            Surface flat = new Surface();
            // A flat 20 x 20 square at Z 5, split into two triangles along the diagonal from
            // vertex 0 to vertex 2.
            flat.Points.AddRange(new[] { new Point3F(20, 80, 5), new Point3F(40, 80, 5), new Point3F(40, 100, 5), new Point3F(20, 100, 5) });
            flat.Faces.Add(new TriangleFace(0, 1, 2));
            flat.Faces.Add(new TriangleFace(0, 2, 3));
            host.UI.ActiveView.CADFile.Add(new List<Entity> { flat }, host.UI.ActiveView.CADFile.ActiveLayer);
            host.Click(140, 10);
            // Clicks add to the selection: the pyramid at (140, 10), then the square's bottom edge
            // at (30, 80).
            host.Click(30, 80);
            host.Item(3, 0).PerformClick();
            List<Polyline> features = host.Entities.Skip(6).Cast<Polyline>().ToList();
            // pyramid: 4 sides of 40 and 4 ridges to the apex 20 up; flat square: its border of 4 x 20
            Assert.Equal(4 * 40 + 4 * Math.Sqrt(3 * 20 * 20) + 4 * 20, features.Sum(p => p.GetPerimeter()), 6);
            // The square yields one closed four-vertex border at Z 5; the diagonal shared by its
            // two coplanar triangles gives no feature, as the perimeter sum also requires.
            Assert.Single(features, p => p.Closed && p.Points.Count == 4 && p.Points.All(q => q.Point.Z == 5));
            Assert.Single(host.UI.UndoBuffer.UndoPoints);
        }

        [Fact]
        public void SurfaceProjectionLiftsTheLineOverThePyramid()
        {
            Host host = new Host();
            host.Click(140, 10);
            host.Click(113, 30);
            // The prompt is answered with 2, which shows up as the X spacing of the projected
            // vertices.
            Assert.Equal(1, Host.Dialogs(() => host.Item(3, 1).PerformClick(), Host.Enter("2")));
            Assert.Equal(6, host.Entities.Count);
            List<PolylineItem> projected = ((Polyline)host.Entities[5]).Points;
            // 31 vertices 2 apart cover X from 110 to 170.
            Assert.Equal(31, projected.Count);
            for (int i = 0; i < projected.Count; i++)
            {
                Point3F p = projected[i].Point;
                // Rounding to 9 places lets the exact tuple comparison absorb floating-point
                // error.
                Assert.Equal((110.0 + 2 * i, 30.0), (Math.Round(p.X, 9), Math.Round(p.Y, 9)));
                // Height follows the pyramid's profile along Y 30: 20 at X 140, falling 1 per unit
                // of X to 0 at 120 and 160, and 0 beyond.
                Assert.Equal(Math.Max(0, 20 - Math.Abs(p.X - 140)), p.Z, 9);
            }
        }

        [Fact]
        public void NothingSelectedOrCancelledLeavesTheDrawingAsItWas()
        {
            Host host = new Host();
            // nothing selected: one message each and nothing else; mirror has nothing to move
            foreach (int[] item in new[] { new[] { 0, 2 }, new[] { 0, 3 }, new[] { 1, 0 }, new[] { 3, 0 }, new[] { 3, 1 } })
                Assert.Equal(1, Host.Dialogs(() => host.Item(item[0], item[1]).PerformClick()));
            host.Item(2, 0).PerformClick();
            host.Click(0, 80);
            host.Click(10, 90);
            Assert.All(host.Entities, e => Assert.True(e.Transform.IsIdentity()));

            // cancelled dialogs: no flat spiral mode starts (the click selects), no spiral, no projection
            Assert.Equal(1, Host.Dialogs(() => host.Item(0, 1).PerformClick()));
            host.Click(140, 10);
            host.Click(113, 30);
            // Two clicks, two selected entities: the cancelled spiral tool did not take the
            // clicks.
            Assert.Equal(2, host.UI.ActiveView.Selection.Count);
            // With that selection in place, the spiral path and projection dialogs are closed as
            // well.
            Assert.Equal(1, Host.Dialogs(() => host.Item(0, 2).PerformClick()));
            Assert.Equal(1, Host.Dialogs(() => host.Item(3, 1).PerformClick()));
            // No cancelled or empty run added an entity or recorded an undo point.
            Assert.Equal(5, host.Entities.Count);
            Assert.Empty(host.UI.UndoBuffer.UndoPoints);
        }
    }
}
