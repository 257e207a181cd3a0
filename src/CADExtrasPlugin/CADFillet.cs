/*
 * Rounds the corners of selected polylines with arcs of one fixed radius. The constructor captures
 * the current selection. FilletShapes runs FilletPolyline on each polyline and records every
 * changed result with SetModified, keyed by the source entity ID, for the inherited
 * MergeChangesToDrawing to swap in later. FilletPolyline works on an XPolyline segment chain: it
 * replaces each line-to-line corner whose lines are long enough with a tangent arc and relinks the
 * neighbouring segments.
 */
using System;
using CamBam;
using CamBam.CAD;
using CamBam.Geom;
using CamBam.UI;
namespace CADExtras
{
	public class CADFillet : CADShapeManipulator
	{
        /// <summary>
        /// Radius in drawing units, applied to every corner that is filleted.
        /// </summary>
        public double FilletRadius;

        public CADFillet(ICADView view, double radius)
		{
            this.FilletRadius = radius;
			this.AddSelections(view);
		}

		public void FilletShapes()
		{
            foreach (ShapeListItem s in this.Shapes)
			{
				if (s.Shape is Polyline)
				{
					// A null result means no corner changed, so the shape never enters
					// ModifiedShapes and stays in the drawing as it is.
					Polyline m = this.FilletPolyline (s.Shape as Polyline);
					if (m !=null)
					{
                        this.SetModified(s.EntityID.EntityID, m);					
                    }
				}
			}
		}        

		public Polyline FilletPolyline (Polyline poly)
		{
            bool modified = false;

            XPolyline xp = new XPolyline(poly);

           
            // Each segment is paired with its predecessor, and the corner filleted is the one at
            // the segment's start. On an open polyline the first segment has no such corner. On a
            // closed one it wraps to the last segment, except when the chain has only one segment.
            for (XPolySegment seg = xp.FirstSegment; seg != null; seg = seg.NextSegment)
            {
                XPolySegment prev_seg = seg.PrevSegment;
                if (prev_seg == null)
				{
                    if (!xp.Closed)
                        continue;
                    prev_seg = xp.LastSegment;
                    if (prev_seg == seg)
                        continue;
                }
                // Segments shorter than the general tolerance are skipped, since their direction
                // vectors would be unreliable.
                if ((seg.Length < CamBamConfig.Defaults.GeneralTolerance) ||
                    (prev_seg.Length < CamBamConfig.Defaults.GeneralTolerance))
					continue;
				// Only corners between two lines are filleted; any corner that touches an arc is
				// left as it is.
				if (prev_seg is XPolySegLine)
                {
                    XPolySegLine prev_line = (XPolySegLine)prev_seg;
                    if (seg is XPolySegLine)
                    {
                        XPolySegLine curr_line = (XPolySegLine)seg;

                        // vStart points from the corner back along the previous line and vEnd
                        // forward along the current one. Both are unit vectors, so the angle
                        // between them is the corner's interior angle.
                        Vector2F vStart = new Vector2F(prev_line.P2, prev_line.P1).Unit();
                        Vector2F vEnd = new Vector2F(curr_line.P1, curr_line.P2).Unit();

                        double dot = Vector2F.DotProduct(vStart, vEnd);
                        // Rounding can push the dot product just outside [-1, 1], which makes Acos
                        // return NaN; such corners are skipped.
                        double angleBetween = Math.Acos(dot);
                        if (!Double.IsNaN(angleBetween))
                        {
                            // The distance from the corner to each tangent point is r / tan(θ/2).
                            // For a 90° corner with r = 2, tan 45° = 1 gives 2; at 60°, tan 30° ≈
                            // 0.577 gives ≈ 3.46. θ = 0, a full fold-back, gives htan = 0 and is
                            // skipped.
                            double htan = Math.Tan(angleBetween / 2.0);
                            if (htan != 0)
                            {
                                double dist_to_intersect = this.FilletRadius / htan;
                                // The corner is skipped when a tangent point would fall past the
                                // far end of either line, or when the distance is negligible. A
                                // distance that small comes from a nearly straight corner, where θ
                                // is near π and tan(θ/2) is huge.
                                if ((prev_line.Length + CamBamConfig.Defaults.GeneralTolerance < dist_to_intersect) ||
                                    (curr_line.Length + CamBamConfig.Defaults.GeneralTolerance < dist_to_intersect) ||
                                    (dist_to_intersect < CamBamConfig.Defaults.GeneralTolerance))
                                    continue;

                                modified = true;
                                XPolySegArc fillet = new XPolySegArc();
                                // prev_line.P2 and curr_line.P1 are the same corner point, so each
                                // tangent point lies dist_to_intersect along its own line away
                                // from it.
                                fillet.P1 = new Point2F(prev_line.P2.X + vStart.X * dist_to_intersect, prev_line.P2.Y + vStart.Y * dist_to_intersect);
                                fillet.P2 = new Point2F(curr_line.P1.X + vEnd.X * dist_to_intersect, curr_line.P1.Y + vEnd.Y * dist_to_intersect);
                                // The determinant's sign gives the turning side. The arc sweeps
                                // the turn angle π − θ with the opposite sign, so a 90° corner
                                // sweeps ±π/2.
                                double side = Vector2F.Determinant(vStart, vEnd);
                                fillet.Sweep = -Math.Sign(side) * (Math.PI - angleBetween);
								fillet.Update();
                                // When the arc uses up the whole previous line, that line is
                                // dropped. The arc becomes the head if the line was first. If the
                                // line was last (the wrap-around case), the chain is cut before
                                // it. Otherwise the arc is linked to the line's predecessor.
                                if (Math.Abs(dist_to_intersect - prev_line.Length) <= CamBamConfig.Defaults.GeneralTolerance)
                                {
                                    if (prev_line == xp.FirstSegment)
                                        xp.FirstSegment = fillet;
                                    else if (prev_line == xp.LastSegment)
                                    {
                                        xp.LastSegment = prev_line.PrevSegment;
                                        xp.LastSegment.NextSegment = null;
                                    }
                                    else
                                    {
                                        fillet.PrevSegment = prev_line.PrevSegment;
                                        prev_line.PrevSegment.NextSegment = fillet;
                                    }
                                }
                                else
                                {
                                    // Otherwise the previous line is trimmed to end at the tangent
                                    // point. It links forward to the arc only when it is not the
                                    // last segment, because in the wrap-around case the arc goes
                                    // at the head instead.
                                    prev_line.P2 = fillet.P1;
                                    prev_line.Update();
                                    if (prev_line != xp.LastSegment)
                                    {
                                        prev_line.NextSegment = fillet;
                                        fillet.PrevSegment = prev_line;
                                    }
                                }

                                // The same rule applies to the current line: drop it if the arc
                                // consumes it, else trim its start to the arc's end point.
                                if (Math.Abs(dist_to_intersect - curr_line.Length) <= CamBamConfig.Defaults.GeneralTolerance)
                                {
                                    if (curr_line == xp.LastSegment)
                                        xp.LastSegment = fillet;
                                    else
                                    {
                                        fillet.NextSegment = curr_line.NextSegment;
                                        curr_line.NextSegment.PrevSegment = fillet;
                                    }
                                }
                                else
                                {
                                    curr_line.P1 = fillet.P2;
                                    curr_line.Update();
                                    curr_line.PrevSegment = fillet;
                                    fillet.NextSegment = curr_line;
                                }

                                // For the wrap-around corner of a closed polyline, the arc sits
                                // before the first segment and so becomes the new head of the
                                // chain.
                                if (curr_line == xp.FirstSegment)
                                    xp.FirstSegment = fillet;
                            }
                        }
                    }
                }
			}
            // The chain is converted back to a Polyline only when at least one corner changed.
            return (!modified) ? null : xp.ToPolyline();
		}
	}
}
