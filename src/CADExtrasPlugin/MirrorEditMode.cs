/*
 * Reflects the selected entities across a picked line by appending a reflection matrix to each
 * Transform, under one undo point.
 */
using CamBam.CAD;
using CamBam.Geom;
using CamBam.UI;

namespace CADExtras
{
    // Two clicks define the mirror line; every selected entity is reflected across it through its Transform.
    public class MirrorEditMode : PointPickEditMode
    {
        public MirrorEditMode(ICADView iv) : base(iv)
        {
        }

        protected override int PointCount => 2;

        protected override void PointsPicked()
        {
            if (_ActiveView.Selection.Count > 0)
            {
                Point3F o = _points[0];
                Vector2F u = new Vector2F((Point2F)o, (Point2F)_points[1]).Unit();
                Matrix4x4F m = Matrix4x4F.Identity;
                // The upper 2x2 block is the reflection across direction u, using cos2θ = ux²−uy²
                // and sin2θ = 2·ux·uy. For example, u = (1, 0) keeps x and negates y.
                m.m[0, 0] = u.X * u.X - u.Y * u.Y;
                m.m[0, 1] = m.m[1, 0] = 2.0 * u.X * u.Y;
                m.m[1, 1] = -m.m[0, 0];
                // Points are row vectors, so this translation row maps the first pick o onto
                // itself. The mirror line therefore passes through o rather than the origin.
                m.m[3, 0] = o.X - (o.X * m.m[0, 0] + o.Y * m.m[1, 0]);
                m.m[3, 1] = o.Y - (o.X * m.m[0, 1] + o.Y * m.m[1, 1]);
                CamBamUI.MainUI.UndoBuffer.AddUndoPoint("");
                foreach (Entity ent in _ActiveView.Selection)
                    ent.Transform = ent.Transform * m;
                _ActiveView.RefreshView();
            }
            ReturnOK();
        }
    }
}
