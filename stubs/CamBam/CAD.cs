// Stand-in for CamBam: the drawing (CADFile, layers, entities) and the polyline tools of CamBam.CAD that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using CamBam.Geom;
using CamBam.UI;

namespace CamBam.CAD
{
    public class Entity
    {
        public int ID;
        public object Tag;
        public Layer Layer;
        public object Parent;
        public Matrix4x4F Transform = Matrix4x4F.Identity;
    }

    public struct PolylineItem
    {
        public Point3F Point;
        public double Bulge;
        public PolylineItem(Point3F point, double bulge) { Point = point; Bulge = bulge; }
    }

    // A bulge is tan(sweep / 4) of the arc from its point to the next one, positive = CCW.
    public class Polyline : Entity
    {
        public List<PolylineItem> Points = new List<PolylineItem>();
        public bool Closed;

        public Polyline() { }

        public Polyline(Polyline p)
        {
            Points = new List<PolylineItem>(p.Points);
            Closed = p.Closed;
            Transform = p.Transform;
        }

        // -1 where the transformation mirrors, so that arcs turn the other way.
        public static int BulgeDirection(Matrix4x4F t) => t.m[0, 0] * t.m[1, 1] - t.m[0, 1] * t.m[1, 0] < 0 ? -1 : 1;

        public bool ApplyTransformation()
        {
            int dir = BulgeDirection(Transform);
            for (int i = 0; i < Points.Count; i++)
                Points[i] = new PolylineItem(Points[i].Point * Transform, Points[i].Bulge * dir);
            Transform = Matrix4x4F.Identity;
            return true;
        }

        public void Reverse()
        {
            int n = Points.Count;
            List<PolylineItem> old = Points;
            Points = new List<PolylineItem>(n);
            for (int j = 0; j < n; j++)
                Points.Add(new PolylineItem(old[n - 1 - j].Point, -old[(2 * n - 2 - j) % n].Bulge));
        }

        // The stand-in keeps no cached data to refresh.
        public void Update() { }

        public double GetPerimeter()
        {
            double length = 0;
            int n = Points.Count;
            for (int i = 0; i < (Closed ? n : n - 1); i++)
            {
                Point3F a = Points[i].Point, b = Points[(i + 1) % n].Point;
                double chord = Point3F.Distance(a, b), half = Math.Abs(2 * Math.Atan(Points[i].Bulge));
                length += half < 1e-12 ? chord : chord * half / Math.Sin(half);
            }
            return length;
        }
    }

    public class Line : Entity
    {
        public Point3F[] Points;
        public Line(Point3F p1, Point3F p2) { Points = new[] { p1, p2 }; }
    }

    public class Region : Entity
    {
        public Polyline OuterCurve;
    }

    public struct TriangleFace
    {
        public int A, B, C;
        public TriangleFace(int a, int b, int c) { A = a; B = b; C = c; }
    }

    // A triangle mesh.
    public class Surface : Entity
    {
        public List<Point3F> Points = new List<Point3F>();
        public List<TriangleFace> Faces = new List<TriangleFace>();
    }

    public class Layer
    {
        public Color Color = Color.Blue;
        public float PenWidth = 1;
        public List<Entity> Entities = new List<Entity>();
    }

    public class CADFile
    {
        public List<Layer> Layers = new List<Layer>();
        public Layer ActiveLayer;
        int _lastID;

        public Layer EnsureActiveLayer(bool create)
        {
            if (ActiveLayer == null && create)
                Layers.Add(ActiveLayer = new Layer());
            return ActiveLayer;
        }

        internal IEnumerable<Entity> Entities()
        {
            foreach (Layer l in Layers)
                foreach (Entity e in l.Entities)
                    yield return e;
        }

        public Entity FindPrimitive(int id)
        {
            foreach (Entity e in Entities())
                if (e.ID == id)
                    return e;
            return null;
        }

        public void RemovePrimitive(Entity e)
        {
            e.Layer.Entities.Remove(e);
        }

        public void Add(List<Entity> entities, Layer layer)
        {
            foreach (Entity e in entities)
            {
                if (e.ID == 0)
                    e.ID = ++_lastID;
                _lastID = Math.Max(_lastID, e.ID);
                e.Layer = layer;
                layer.Entities.Add(e);
            }
        }

        public void Add(List<Polyline> polylines)
        {
            Add(polylines.ConvertAll<Entity>(p => p), EnsureActiveLayer(true));
        }
    }

    public abstract class XPolySegment
    {
        public Point2F P1, P2;
        public XPolySegment NextSegment, PrevSegment;
        public abstract double Length { get; }
        public virtual void Update() { }
        internal abstract Point2F PointAt(double fraction);
        internal abstract Point2F NearestPoint(Point2F p);
    }

    public class XPolySegLine : XPolySegment
    {
        public override double Length => Point2F.Distance(P1, P2);

        internal override Point2F PointAt(double f) => new Point2F(P1.X + (P2.X - P1.X) * f, P1.Y + (P2.Y - P1.Y) * f);

        internal override Point2F NearestPoint(Point2F p)
        {
            double l2 = Length * Length;
            double f = l2 == 0 ? 0 : ((p.X - P1.X) * (P2.X - P1.X) + (p.Y - P1.Y) * (P2.Y - P1.Y)) / l2;
            return PointAt(Math.Max(0, Math.Min(1, f)));
        }
    }

    public class XPolySegArc : XPolySegment
    {
        public double Sweep;
        public Point2F Center;
        public double Radius;

        public override double Length => Radius * Math.Abs(Sweep);

        public override void Update()
        {
            Center = Arc2F.Center(P1, P2, Sweep);
            Radius = Point2F.Distance(P1, Center);
        }

        internal override Point2F PointAt(double f)
        {
            double a = Math.Atan2(P1.Y - Center.Y, P1.X - Center.X) + Sweep * f;
            return new Point2F(Center.X + Radius * Math.Cos(a), Center.Y + Radius * Math.Sin(a));
        }

        internal override Point2F NearestPoint(Point2F p)
        {
            Vector2F v = new Vector2F(Center, p).Unit();
            if (new Arc2F(P1, P2, Sweep * 180 / Math.PI).VectorInsideArc(v))
                return new Point2F(Center.X + v.X * Radius, Center.Y + v.Y * Radius);
            return Point2F.Distance(p, P1) < Point2F.Distance(p, P2) ? P1 : P2;
        }
    }

    // A polyline as a chain of 2D segments; the last segment's NextSegment is null, closed or not.
    public class XPolyline
    {
        public XPolySegment FirstSegment, LastSegment;
        public bool Closed;

        public XPolyline(Polyline p)
        {
            Closed = p.Closed;
            int n = p.Points.Count;
            for (int i = 0; i < (Closed ? n : n - 1); i++)
            {
                PolylineItem a = p.Points[i];
                XPolySegment s = a.Bulge == 0 ? new XPolySegLine() : (XPolySegment)new XPolySegArc { Sweep = 4 * Math.Atan(a.Bulge) };
                s.P1 = (Point2F)a.Point;
                s.P2 = (Point2F)p.Points[(i + 1) % n].Point;
                s.Update();
                if (LastSegment == null)
                    FirstSegment = s;
                else
                {
                    LastSegment.NextSegment = s;
                    s.PrevSegment = LastSegment;
                }
                LastSegment = s;
            }
        }

        public Polyline ToPolyline()
        {
            Polyline p = new Polyline { Closed = Closed };
            for (XPolySegment s = FirstSegment; s != null; s = s == LastSegment ? null : s.NextSegment)
                p.Points.Add(new PolylineItem((Point3F)s.P1, s is XPolySegArc arc ? Math.Tan(arc.Sweep / 4) : 0));
            if (!Closed && LastSegment != null)
                p.Points.Add(new PolylineItem((Point3F)LastSegment.P2, 0));
            return p;
        }
    }

    public class ShapeListItem
    {
        public Entity Shape;
        public ShapeListItemID EntityID;
    }

    public class ShapeListItemID
    {
        public int EntityID;
    }

    public class ShapeList : List<ShapeListItem>
    {
        public bool ApplyTransformations;

        public ShapeList(int capacity) : base(capacity) { }

        public void AddSelectedEntities(ICADView view)
        {
            foreach (Entity e in view.Selection)
            {
                Entity shape = e;
                if (ApplyTransformations && e is Polyline p)
                {
                    Polyline copy = new Polyline(p);
                    copy.ApplyTransformation();
                    shape = copy;
                }
                Add(new ShapeListItem { Shape = shape, EntityID = new ShapeListItemID { EntityID = e.ID } });
            }
        }
    }

    public static class PolylineUtils
    {
        public static bool ConfirmSelected(ICADView view)
        {
            if (view.Selection.Count > 0)
                return true;
            ThisApplication.MsgBox("Select one or more objects first.");
            return false;
        }
    }
}
