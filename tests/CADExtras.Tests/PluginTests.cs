using System;
using System.Linq;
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
            Host host = new Host();
            Assert.Single(host.UI.Menus.mnuPlugins.DropDownItems);
            Assert.Equal(new[] { 5, 1, 1, 2 }, Enumerable.Range(0, 4).Select(i => ((System.Windows.Forms.ToolStripMenuItem)host.Plugin.DropDownItems[i]).DropDownItems.Count));
            Assert.NotNull(CADExtrasConfig.Defaults);
        }

        [Fact]
        public void FilletRoundsTheRectangleCorners()
        {
            Host host = new Host();
            Polyline rect = (Polyline)host.Entities[0];
            host.Click(30, 10);
            Assert.Equal(1, Host.Dialogs(() => host.Item(1, 0).PerformClick(), Host.Enter("3")));
            Polyline filleted = (Polyline)host.UI.ActiveView.CADFile.FindPrimitive(rect.ID);
            Assert.NotSame(rect, filleted);
            Assert.Equal(4, filleted.Points.Count(p => Math.Abs(p.Bulge - Math.Tan(Math.PI / 8)) < 1e-9));
            Assert.Equal(140 - 8 * 3 + 2 * Math.PI * 3, filleted.GetPerimeter(), 6);
            Assert.Single(host.UI.UndoBuffer.UndoPoints);
        }
    }
}
