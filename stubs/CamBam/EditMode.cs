// Stand-in for CamBam: the edit modes of CamBam.CAD. The view hands its mouse and key events to the active mode.
using System;
using System.Windows.Forms;
using CamBam.Geom;
using CamBam.UI;

namespace CamBam.CAD
{
    public class EditMode
    {
        public enum ReturnStatusCode { Busy, EditComplete, Error, Again }

        protected ICADView _ActiveView;
        public ReturnStatusCode ReturnStatus = ReturnStatusCode.Busy;
        public string Prompt;
        public object ReturnValue;
        public event EventHandler OnReturnOK, OnReturnCancel;

        public EditMode(ICADView iv) { _ActiveView = iv; }

        public virtual void ReturnOK()
        {
            ReturnStatus = ReturnStatusCode.EditComplete;
            OnReturnOK?.Invoke(this, EventArgs.Empty);
        }

        public virtual void ReturnCancel()
        {
            ReturnStatus = ReturnStatusCode.Error;
            OnReturnCancel?.Invoke(this, EventArgs.Empty);
        }

        public virtual bool Repeat() => false;
        public virtual bool AllowRepeatCancel() => false;
        public virtual void OnPaint(ICADView iv, Display3D d3d) { }

        public virtual bool OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape)
                return false;
            ReturnCancel();
            return true;
        }

        public virtual bool OnMouseDown(object sender, MouseEventArgs e) => false;
        public virtual bool OnMouseMove(object sender, MouseEventArgs e) => false;
        public virtual bool OnMouseUp(object sender, MouseEventArgs e) => false;
    }

    // A left click returns the drawing point under the mouse, snapped to the nearest polyline within SnapPixels.
    public class ObjectSnapPointSelectEditMode : EditMode
    {
        const double SnapPixels = 8;
        public Point3F CurrentPoint = Point3F.Undefined, ConstraintPoint = Point3F.Undefined;
        public Polyline SnapPoly;
        public XPolyline XSnapPoly;
        public XPolySegment SnapSegment;

        public ObjectSnapPointSelectEditMode(ICADView iv) : base(iv) { }

        Point3F Snap(MouseEventArgs e)
        {
            Point2F p = (Point2F)CADView.ToDrawing(_ActiveView, e.Location), best = p;
            double bestDistance = SnapPixels / _ActiveView.ViewTransform.m[0, 0];
            SnapPoly = null;
            XSnapPoly = null;
            SnapSegment = null;
            foreach (Entity ent in _ActiveView.CADFile.Entities())
            {
                if (!(ent is Polyline poly))
                    continue;
                Polyline placed = new Polyline(poly);
                placed.ApplyTransformation();
                XPolyline xp = new XPolyline(placed);
                for (XPolySegment seg = xp.FirstSegment; seg != null; seg = seg.NextSegment)
                {
                    Point2F q = seg.NearestPoint(p);
                    double d = Point2F.Distance(p, q);
                    if (d <= bestDistance)
                    {
                        bestDistance = d;
                        best = q;
                        SnapPoly = poly;
                        XSnapPoly = xp;
                        SnapSegment = seg;
                    }
                }
            }
            return (Point3F)best;
        }

        public override bool OnMouseMove(object sender, MouseEventArgs e)
        {
            CurrentPoint = Snap(e);
            return false;
        }

        public override bool OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return false;
            ReturnValue = CurrentPoint = Snap(e);
            ReturnOK();
            return true;
        }
    }
}
