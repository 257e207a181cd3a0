using System.Collections.Generic;
using System.Windows.Forms;
using CamBam.CAD;
using CamBam.Geom;
using CamBam.UI;

namespace CADExtras
{
    // Base of the edit modes that pick a few points, made like TangentEditMode: an inner
    // ObjectSnapPointSelectEditMode picks them, OnPaint shows the picks so far and a line to the
    // cursor, the middle button cancels.
    public abstract class PointPickEditMode : EditMode
    {
        protected ObjectSnapPointSelectEditMode _pointSelect;
        protected List<Point3F> _points = new List<Point3F>();

        protected PointPickEditMode(ICADView iv) : base(iv)
        {
            _pointSelect = new ObjectSnapPointSelectEditMode(iv);
            _pointSelect.OnReturnCancel += delegate { ReturnCancel(); };
        }

        // How many points are picked before PointsPicked is called.
        protected abstract int PointCount { get; }

        // Called once all the points are picked: sets ReturnValue or acts, then ends the mode.
        protected abstract void PointsPicked();

        public override bool Repeat()
        {
            _points.Clear();
            ReturnStatus = ReturnStatusCode.Busy;
            _pointSelect.ReturnStatus = ReturnStatusCode.Busy;
            return true;
        }

        public override void OnPaint(ICADView iv, Display3D d3d)
        {
            if (ReturnStatus == ReturnStatusCode.Busy && _points.Count > 0)
            {
                Layer l = _ActiveView.CADFile.EnsureActiveLayer(true);
                d3d.Transform = iv.ViewTransform;
                d3d.LineColor = l.Color;
                d3d.LineWidth = l.PenWidth;
                foreach (Point3F p in _points)
                    d3d.DrawPoint(p, 3f);
                if (!_pointSelect.CurrentPoint.IsUndefined)
                    d3d.DrawLine(_points[_points.Count - 1], _pointSelect.CurrentPoint);
            }
            _pointSelect.OnPaint(iv, d3d);
            base.OnPaint(iv, d3d);
        }

        public override bool OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                ReturnCancel();
                return true;
            }
            bool b = _pointSelect.OnMouseDown(sender, e);
            if (_pointSelect.ReturnStatus == ReturnStatusCode.EditComplete && _pointSelect.ReturnValue is Point3F)
            {
                _points.Add((Point3F)_pointSelect.ReturnValue);
                _pointSelect.ConstraintPoint = (Point3F)_pointSelect.ReturnValue;
                _pointSelect.ReturnStatus = ReturnStatusCode.Busy;
                if (_points.Count == PointCount)
                    PointsPicked();
            }
            return b || base.OnMouseDown(sender, e);
        }

        public override bool OnMouseMove(object sender, MouseEventArgs e)
        {
            return _pointSelect.OnMouseMove(sender, e) || base.OnMouseMove(sender, e);
        }
    }
}
