/*
 * Checks the plug-in's start-up, its fillet, tangent-line and 3D joining code, and its settings
 * file. Fillet and tangent line are driven through Host menus and clicks as in the drawing tests,
 * while CADFillet, PolylineJoiner3D and CADExtrasConfig are also called directly on hand-built
 * inputs. Fillet checks compare arc bulges and perimeters with values worked out from the 40 x 30
 * sample rectangle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CamBam;
using CamBam.CAD;
using CamBam.Geom;
using Xunit;

namespace CADExtras.Tests
{
    public class PluginTests
    {
        [Fact]
        public void InitPluginAddsItsMenusAndReadsTheSettings()
        {
            // Clearing the defaults first means the non-null check below proves that starting the
            // host read the settings again.
            CADExtrasConfig.Defaults = null;
            Host host = new Host();
            Assert.Single(host.UI.Menus.mnuPlugins.DropDownItems);
            // One plug-in menu holding four submenus of 5, 1, 1 and 2 items, the positions the
            // other tests click.
            Assert.Equal(new[] { 5, 1, 1, 2 }, host.Plugin.DropDownItems.Cast<ToolStripMenuItem>().Select(m => m.DropDownItems.Count));
            Assert.NotNull(CADExtrasConfig.Defaults);
        }

        [Fact]
        public void FilletRoundsTheRectangleCornersThatHaveRoom()
        {
            Host host = new Host();
            Polyline rect = (Polyline)host.Entities[0];
            // Selects the rectangle by its bottom side, then fillets it with radius 3.
            host.Click(30, 10);
            Assert.Equal(1, Host.Dialogs(() => host.Item(1, 0).PerformClick(), Host.Enter("3")));
            // The fillet replaces the entity under the same ID with a new polyline object.
            Polyline filleted = (Polyline)host.UI.ActiveView.CADFile.FindPrimitive(rect.ID);
            Assert.NotSame(rect, filleted);
            // Each of the four corners becomes a 90 degree arc, bulge tan(90°/4) = tan(π/8).
            Assert.Equal(4, filleted.Points.Count(p => Math.Abs(p.Bulge - Math.Tan(Math.PI / 8)) < 1e-9));
            // Each corner trims 3 off both of its sides (8 x 3 in all) and adds a quarter circle;
            // four of them make 2π·3.
            Assert.Equal(140 - 8 * 3 + 2 * Math.PI * 3, filleted.GetPerimeter(), 6);
            Assert.Single(host.UI.UndoBuffer.UndoPoints);

            // radius 16: the 30 long sides have room for one corner only, so two corners stay sharp
            host = new Host();
            host.Click(30, 10);
            Host.Dialogs(() => host.Item(1, 0).PerformClick(), Host.Enter("16"));
            filleted = (Polyline)host.Entities.Single(e => e.ID == rect.ID);
            Assert.Equal(2, filleted.Points.Count(p => p.Bulge != 0));
            // The top corners keep their exact positions as sharp vertices.
            Assert.Contains(filleted.Points, p => p.Point.X == 50 && p.Point.Y == 40);
            Assert.Contains(filleted.Points, p => p.Point.X == 10 && p.Point.Y == 40);

            // radius 30: the first corner's fillet takes the whole closing side; the chain must end where it did
            CADFillet fillet = new CADFillet(host.UI.ActiveView, 30);
            // Runs on a task so that Wait can fail the test after 10 seconds if FilletPolyline
            // does not return.
            Task<Polyline> run = Task.Run(() => fillet.FilletPolyline(rect));
            Assert.True(run.Wait(10000));
            Assert.True(run.Result.Closed);
            // 20 + 30π is 20 of straight line plus half a circle of radius 30.
            Assert.Equal(20 + 30 * Math.PI, run.Result.GetPerimeter(), 6);

            // a straight-through vertex is no corner: nothing to fillet
            Polyline straight = new Polyline();
            for (int x = 0; x <= 20; x += 10)
                straight.Points.Add(new PolylineItem(new Point3F(x, 0, 0), 0));
            // Three collinear points (0, 0), (10, 0), (20, 0) must give a null result.
            Assert.Null(fillet.FilletPolyline(straight));
        }

        [Fact]
        public void TangentLineRunsFromTheCircleToTheClickedPoint()
        {
            Host host = new Host();
            host.Item(0, 0).PerformClick();
            // (78, 25) picks the circle, which by the checks below has centre (90, 25) and radius
            // 12; (60, 40) is the point the line runs to.
            host.Click(78, 25);
            host.Click(60, 40);
            Line line = (Line)host.Entities.Last();
            Point3F t = line.Points[0], p = line.Points[1];
            Assert.Equal((60.0, 40.0), (p.X, p.Y));
            Assert.Equal(12, Point3F.Distance(t, new Point3F(90, 25, 0)), 6);
            // Tangency: the radius to t is perpendicular to the line from t to p, so their dot
            // product is zero.
            Assert.Equal(0, (t.X - 90) * (p.X - t.X) + (t.Y - 25) * (p.Y - t.Y), 6);
        }

        /// <summary>
        /// A two-vertex polyline; the bulge sits on the first vertex, so a non-zero value makes the
        /// piece an arc.
        /// </summary>
        static Polyline Piece(double x1, double y1, double z1, double x2, double y2, double z2, double bulge = 0)
        {
            Polyline p = new Polyline();
            p.Points.Add(new PolylineItem(new Point3F(x1, y1, z1), bulge));
            p.Points.Add(new PolylineItem(new Point3F(x2, y2, z2), 0));
            return p;
        }

        [Fact]
        public void JoinerJoinsTouchingPiecesAndClosesAChain()
        {
            // The first three pieces form a 3D triangle: the first ends where the second ends, the
            // second starts where the third starts, and the third ends at the first's start; the
            // fourth touches none.
            List<Polyline> pieces = new List<Polyline>
            {
                Piece(0, 0, 0, 1, 0, 1, 0.5), Piece(1, 1, 2, 1, 0, 1), Piece(1, 1, 2, 0, 0, 0), Piece(10, 10, 0, 11, 10, 0)
            };
            double length = pieces.Take(3).Sum(p => p.GetPerimeter());
            PolylineJoiner3D joiner = new PolylineJoiner3D(new List<Polyline>(pieces));
            Assert.True(joiner.JoinPolylines(0.001));
            Polyline joined = Assert.Single(joiner.JoinedPolylines);
            Assert.True(joined.Closed);
            Assert.Equal(3, joined.Points.Count);
            // The arc keeps its size; Abs allows its sign to flip if its piece is reversed.
            Assert.Single(joined.Points, p => Math.Abs(p.Bulge) == 0.5);
            Assert.Equal(length, joined.GetPerimeter(), 9);
            // The fourth piece stays out of the used list.
            Assert.Equal(pieces.Take(3), joiner.UsedPolylines.OrderBy(p => pieces.IndexOf(p)));

            // the first piece's start meets the second's end exactly and the third's end 0.5 away: the closest pair joins
            joiner = new PolylineJoiner3D(new List<Polyline> { Piece(0, 0, 0, -10, 0, 0), Piece(0, 10, 0, 0, 0, 0), Piece(10, 0, 0, 0.5, 0, 0) });
            joiner.JoinPolylines(1);
            Assert.Equal(new[] { 0, 1 }, joiner.UsedPolylinesIndex.Keys.Cast<int>().OrderBy(i => i));

            // an arc on a mirrored piece, joined at its start, turns the other way
            Polyline mirrored = Piece(-10, 0, 0, -20, 0, 0, 1);
            mirrored.Transform = Matrix4x4F.Identity;
            // Negating m[0, 0] mirrors X, moving the piece to (10, 0)-(20, 0), so it starts where
            // the first piece ends.
            mirrored.Transform.m[0, 0] = -1;
            joiner = new PolylineJoiner3D(new List<Polyline> { Piece(0, 0, 0, 10, 0, 0), mirrored });
            joiner.JoinPolylines(0.001);
            // Bulges: none on the line, -1 for the half-circle arc now turning the other way, none
            // on the last vertex.
            Assert.Equal(new[] { 0.0, -1, 0 }, Assert.Single(joiner.JoinedPolylines).Points.Select(p => p.Bulge));
        }

        [Fact]
        public void ConfigWrittenToAFileReadsBackEqual()
        {
            // A new GUID-named directory under the temp path; the write below must create it.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "config.xml");
            CADExtrasConfig cfg = new CADExtrasConfig { FlatSpiralStepover = 2.5, FlatSpiralRadius = 7, SpiralDirection = RotationDirection.CW };
            Assert.True(cfg.WriteConfigFile(file));
            CADExtrasConfig back = AppConfiguration.ReadConfigFile<CADExtrasConfig>(file);
            // Deleting the directory leaves the path missing, so the next read must return null.
            Directory.Delete(Path.GetDirectoryName(file), true);
            Assert.Equal((2.5, 7.0, RotationDirection.CW), (back.FlatSpiralStepover, back.FlatSpiralRadius, back.SpiralDirection));
            Assert.Null(AppConfiguration.ReadConfigFile<CADExtrasConfig>(file));

            // no settings file of the plug-in's own: the defaults
            Assert.False(CADExtrasConfig.ReadConfigFile());
            Assert.Equal((1.0, 5.0, RotationDirection.CCW), (CADExtrasConfig.Defaults.FlatSpiralStepover, CADExtrasConfig.Defaults.FlatSpiralRadius, CADExtrasConfig.Defaults.SpiralDirection));
        }
    }
}
