// Stand-in for CamBam: the main window, its Plugins menu and the drawing view of CamBam.UI.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CamBam.CAD;
using CamBam.Geom;

namespace CamBam.UI
{
    public class CamBamUI
    {
        public static CamBamUI MainUI;
        public ICADView ActiveView;
        public CamBamMenus Menus = new CamBamMenus();
        public UndoBuffer UndoBuffer = new UndoBuffer();

        public CamBamUI()
        {
            MainUI = this;
            Form form = new Form { Text = "CamBam", ClientSize = new Size(900, 564) };
            MenuStrip menu = new MenuStrip();
            menu.Items.Add(Menus.mnuPlugins);
            CADView view = new CADView { Dock = DockStyle.Fill };
            form.Controls.Add(view);
            form.Controls.Add(menu);
            form.MainMenuStrip = menu;
            ActiveView = view;
            ThisApplication.TopWindow = form;
        }

        public void InsertEntity(Entity e)
        {
            ActiveView.CADFile.Add(new List<Entity> { e }, ActiveView.CADFile.EnsureActiveLayer(true));
            ActiveView.RefreshView();
        }
    }

    public class CamBamMenus
    {
        public ToolStripMenuItem mnuPlugins = new ToolStripMenuItem("Plugins");
    }

    // The stand-in names its undo points but keeps no undo history.
    public class UndoBuffer
    {
        public List<string> UndoPoints = new List<string>();
        public void AddUndoPoint(string name) { UndoPoints.Add(name); }
        public void Add(List<Entity> entities) { }
    }

    public interface ICADView
    {
        List<Entity> Selection { get; }
        CADFile CADFile { get; }
        Matrix4x4F ViewTransform { get; }
        void SetEditMode(EditMode mode);
        void RepaintEditMode();
        void RefreshView();
        void SuspendRefresh();
        void ResumeRefresh();
        void ClearSelections();
    }

    public class Display3D
    {
        Graphics _g;
        public Matrix4x4F Transform = Matrix4x4F.Identity;
        public Color LineColor = Color.Black;
        public float LineWidth = 1;

        public Display3D(Graphics g) { _g = g; }

        PointF ToScreen(Point3F p)
        {
            p = p * Transform;
            return new PointF((float)p.X, (float)p.Y);
        }

        public void DrawLine(Point3F a, Point3F b)
        {
            using (Pen pen = new Pen(LineColor, Math.Max(1, LineWidth)))
                _g.DrawLine(pen, ToScreen(a), ToScreen(b));
        }

        public void DrawPoint(Point3F p, float size)
        {
            PointF c = ToScreen(p);
            using (Brush brush = new SolidBrush(LineColor))
                _g.FillRectangle(brush, c.X - size, c.Y - size, 2 * size, 2 * size);
        }
    }

    // Top view: drawing point (x, y) shows at pixel (20 + 5x, 520 - 5y) of the view.
    public class CADView : Control, ICADView
    {
        const double PickPixels = 8;
        public List<Entity> Selection { get; } = new List<Entity>();
        public CADFile CADFile { get; } = new CADFile();
        public Matrix4x4F ViewTransform { get; } = Matrix4x4F.Identity;
        EditMode _mode;
        int _suspended;

        public CADView()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            // This scale and offset are set once and nothing in this stub changes them, so the
            // view never pans or zooms. CamBam's drawing view can be panned and zoomed, which
            // changes its view transform.
            ViewTransform.m[0, 0] = 5;
            ViewTransform.m[1, 1] = -5;
            ViewTransform.m[3, 0] = 20;
            ViewTransform.m[3, 1] = 520;
        }

        internal static Point3F ToDrawing(ICADView view, Point pixel)
        {
            double[,] m = view.ViewTransform.m;
            return new Point3F((pixel.X - m[3, 0]) / m[0, 0], (pixel.Y - m[3, 1]) / m[1, 1], 0);
        }

        // An entity's outline in the drawing's XY plane, through its Transform.
        internal static IEnumerable<XPolySegment> Segments(Entity e)
        {
            if (e is CAD.Region r)
                e = r.OuterCurve;
            if (e is Polyline poly)
            {
                Polyline placed = new Polyline(poly);
                placed.ApplyTransformation();
                for (XPolySegment s = new XPolyline(placed).FirstSegment; s != null; s = s.NextSegment)
                    yield return s;
            }
            else if (e is Line l)
                yield return Segment(l.Points[0] * l.Transform, l.Points[1] * l.Transform);
            else if (e is Surface surf)
                foreach (TriangleFace f in surf.Faces)
                {
                    Point3F a = surf.Points[f.A] * surf.Transform, b = surf.Points[f.B] * surf.Transform, c = surf.Points[f.C] * surf.Transform;
                    yield return Segment(a, b);
                    yield return Segment(b, c);
                    yield return Segment(c, a);
                }
        }

        static XPolySegment Segment(Point3F a, Point3F b) => new XPolySegLine { P1 = (Point2F)a, P2 = (Point2F)b };

        public void SetEditMode(EditMode mode)
        {
            _mode = mode;
            Invalidate();
        }

        public void RepaintEditMode() { Invalidate(); }

        public void RefreshView()
        {
            if (_suspended == 0)
                Invalidate();
        }

        public void SuspendRefresh() { _suspended++; }

        public void ResumeRefresh()
        {
            _suspended--;
            RefreshView();
        }

        public void ClearSelections()
        {
            Selection.Clear();
            RefreshView();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Display3D d3d = new Display3D(e.Graphics) { Transform = ViewTransform };
            foreach (Entity ent in CADFile.Entities())
            {
                d3d.LineColor = Selection.Contains(ent) ? Color.Red : ent.Layer.Color;
                d3d.LineWidth = ent.Layer.PenWidth;
                foreach (XPolySegment s in Segments(ent))
                    for (int i = 0; i < 16; i++)
                        d3d.DrawLine((Point3F)s.PointAt(i / 16.0), (Point3F)s.PointAt((i + 1) / 16.0));
            }
            _mode?.OnPaint(this, d3d);
        }

        // After each event the active mode gets, the view ends it once it is no longer busy, or repeats it.
        void AfterEditEvent()
        {
            if (_mode.ReturnStatus == EditMode.ReturnStatusCode.Again)
                _mode.Repeat();
            else if (_mode.ReturnStatus != EditMode.ReturnStatusCode.Busy)
                _mode = null;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (_mode != null)
                ToEditMode(m => m.OnMouseDown(this, e));
            else if (e.Button == MouseButtons.Left)
                Pick((Point2F)ToDrawing(this, e.Location));
        }

        void ToEditMode(Func<EditMode, bool> handler)
        {
            if (_mode == null)
                return;
            handler(_mode);
            AfterEditEvent();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ToEditMode(m => m.OnMouseMove(this, e));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            ToEditMode(m => m.OnMouseUp(this, e));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            ToEditMode(m => m.OnKeyDown(this, e));
        }

        // A click adds the entity nearest to it to the selection (a second click takes it out); empty space clears it.
        void Pick(Point2F p)
        {
            Entity nearest = null;
            double best = PickPixels / ViewTransform.m[0, 0];
            foreach (Entity ent in CADFile.Entities())
                foreach (XPolySegment s in Segments(ent))
                {
                    double d = Point2F.Distance(p, s.NearestPoint(p));
                    if (d <= best)
                    {
                        best = d;
                        nearest = ent;
                    }
                }
            if (nearest == null)
                Selection.Clear();
            else if (!Selection.Remove(nearest))
                Selection.Add(nearest);
            Invalidate();
        }
    }
}
