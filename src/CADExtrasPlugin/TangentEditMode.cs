/*
 * An interactive CAD edit mode that lets the user pick two points and returns a Line between them.
 * It hands every mouse event to a wrapped object-snap point picker first, then calls
 * CheckPointSelect to read the picker's outcome. The first completed pick sets _p1 and stores the
 * polyline it snapped to. While the mouse moves with such a polyline stored, _p1 is recomputed as
 * the tangent point on that polyline's arcs as seen from the cursor. The second pick sets _p2, and
 * ReturnOK wraps both points in a Line.
 */
namespace CADExtras {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;
	using CamBam;
	using CamBam.CAD;
	using CamBam.Geom;
	using CamBam.UI;
	
	
	public class TangentEditMode : CamBam.CAD.EditMode {
		
		/// <summary>
		/// The picker's completed picks and status drive this mode, so it must get each mouse event
		/// before the base class does.
		/// </summary>
		private ObjectSnapPointSelectEditMode _pointSelect;
		/// <summary>
		/// First endpoint: undefined until the first pick, after which mouse moves may slide it
		/// along a tangent.
		/// </summary>
		protected CamBam.Geom.Point3F _p1;
		protected CamBam.Geom.Point3F _p2;
		protected CamBam.CAD.Polyline _snap_poly_1;
		/// <summary>
		/// Polyline snapped at the first pick; while it is non-null and _p1 is set, OnMouseMove
		/// turns _p1 into a tangent point.
		/// </summary>
		protected CamBam.CAD.XPolyline _xsnap_poly_1;
		protected CamBam.CAD.XPolySegArc _snap_segment;
		
		public TangentEditMode(CamBam.UI.ICADView iv) : 
				base(iv) {
			this._pointSelect = new ObjectSnapPointSelectEditMode(iv);
			// If the picker is already finished when it is built, its status is adopted and no
			// prompt or cancel handler is set up.
			if ((this._pointSelect.ReturnStatus != CamBam.CAD.EditMode.ReturnStatusCode.Busy)) {
				this.ReturnStatus = this._pointSelect.ReturnStatus;
			}
			else {
				this._p1 = CamBam.Geom.Point3F.Undefined;
				this._p2 = CamBam.Geom.Point3F.Undefined;
				this.Prompt = "q68gYr6uIFA+9ih+kEby4eMNO8dGqR9DnDXqBWJ5XMITmSnKvhc+U1Dbj9pNDi9028GjIFCJulrUH5NmXPTyWmx3mW1ylVg1WzOl" +
					"JH95qh1DzZZSvj/zqWYjZCRsY/iDcwSGMTub+sRw/cFeFKOFrOgOJLXXDu1jKKoXzKpkUSCISsBhRYTBeRmEJoAcTnuWn1PcfrQO" +
					"jiHiyTlmvuoNU22rAE4EY5lDZtA4kAv6tI2U/D7LX+ikHxCxG4oKhmH+fnp+rWpbs0aUskrItlMdzHkQavdFDkYvb7D/1yQAHLyk" +
					"7g(((";
				// Cancelling the inner picker cancels this whole mode.
				this._pointSelect.OnReturnCancel += this.OnPointSelectCancel;
			}
		}
		
		public override bool Repeat() {
			this._p1 = CamBam.Geom.Point3F.Undefined;
			this._p2 = CamBam.Geom.Point3F.Undefined;
			this.Prompt = "q68gYr6uIFA+9ih+kEby4eMNO8dGqR9DnDXqBWJ5XMITmSnKvhc+U1Dbj9pNDi9028GjIFCJulrUH5NmXPTyWmx3mW1ylVg1WzOl" +
				"JH95qh1DzZZSvj/zqWYjZCRsY/iDcwSGMTub+sRw/cFeFKOFrOgOJLXXDu1jKKoXzKpkUSCISsBhRYTBeRmEJoAcTnuWn1PcfrQO" +
				"jiHiyTlmvuoNU22rAE4EY5lDZtA4kAv6tI2U/D7LX+ikHxCxG4oKhmH+fnp+rWpbs0aUskrItlMdzHkQavdFDkYvb7D/1yQAHLyk" +
				"7g(((";
			this.ReturnStatus = CamBam.CAD.EditMode.ReturnStatusCode.Busy;
			// Both statuses go back to Busy and the picker's snap references and constraint are
			// cleared. The stored _xsnap_poly_1 is kept, but the tangent step needs _p1 to be
			// defined, and the next first pick overwrites it before then.
			this._pointSelect.ReturnStatus = CamBam.CAD.EditMode.ReturnStatusCode.Busy;
			this._pointSelect.SnapPoly = null;
			this._pointSelect.SnapSegment = null;
			this._pointSelect.XSnapPoly = null;
			this._pointSelect.ConstraintPoint = CamBam.Geom.Point3F.Undefined;
			return true;
		}
		
		private void OnPointSelectCancel(object d, System.EventArgs e) {
			this.ReturnCancel();
		}
		
		public override void OnPaint(CamBam.UI.ICADView iv, CamBam.UI.Display3D d3d) {
			// Nothing is drawn once the mode has finished. Otherwise the first point and a
			// rubber-band line to the cursor are drawn in the active layer's colour and pen width.
			if ((this.ReturnStatus != CamBam.CAD.EditMode.ReturnStatusCode.Busy)) {
				return;
			}
			if ((this._p1.IsUndefined == false)) {
				CamBam.CAD.Layer l = this._ActiveView.CADFile.EnsureActiveLayer(true);
				d3d.Transform = iv.ViewTransform;
				d3d.LineColor = l.Color;
				d3d.LineWidth = l.PenWidth;
				d3d.DrawPoint(this._p1, 3f);
				if ((this._pointSelect.CurrentPoint.IsUndefined == false)) {
					d3d.DrawLine(this._p1, this._pointSelect.CurrentPoint);
				}
			}
			
			// The picker then draws its own snap markers over the preview.
			this._pointSelect.OnPaint(iv, d3d);
			base.OnPaint(iv, d3d);
		}
		
		private void CheckPointSelect() {
			if ((this._pointSelect.ReturnStatus == CamBam.CAD.EditMode.ReturnStatusCode.EditComplete)) {
				if ((this._pointSelect.ReturnValue is CamBam.Geom.Point3F)) {
					if ((this._p1.IsUndefined == true)) {
						this._p1 = ((CamBam.Geom.Point3F)(this._pointSelect.ReturnValue));
						// The picker is reset to Busy with _p1 as its constraint point, so it
						// keeps running and collects the second point.
						this._pointSelect.ConstraintPoint = this._p1;
						this._pointSelect.ReturnStatus = CamBam.CAD.EditMode.ReturnStatusCode.Busy;
						this._snap_poly_1 = this._pointSelect.SnapPoly;
						this._xsnap_poly_1 = this._pointSelect.XSnapPoly;
						this.Prompt = "q68gYr6uIFA+9ih+kEby4eMNO8dGqR9DnDXqBWJ5XMITmSnKvhc+U1Dbj9pNDi9028GjIFMBsUrQQYNRXfTvVm5y0xN2l3GpRy1E" +
							"tT90jj1zwYZCqT+5/sFnVjJxBst++3dBkCJ7mtt5/ecVMQ==(((";
					}
					else {
						this._p2 = ((CamBam.Geom.Point3F)(this._pointSelect.ReturnValue));
						this.ReturnOK();
					}
					
				}
				
			}
			
			// A picker error is passed up as this mode's status.
			if ((this._pointSelect.ReturnStatus == CamBam.CAD.EditMode.ReturnStatusCode.Error)) {
				this.ReturnStatus = CamBam.CAD.EditMode.ReturnStatusCode.Error;
			}
			
		}
		
		public override bool OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			bool b = base.OnKeyDown(sender, e);
			if ((this.ReturnStatus == CamBam.CAD.EditMode.ReturnStatusCode.EditComplete)) {
				return b;
			}
			
			if ((this.ReturnStatus == CamBam.CAD.EditMode.ReturnStatusCode.Error)) {
				// On error the return value is cleared so no partial result is handed back.
				this.ReturnValue = null;
				return b;
			}
			
			return b;
		}
		
		public override bool OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			// A middle click cancels at once, before the picker sees the event.
			if ((e.Button == System.Windows.Forms.MouseButtons.Middle)) {
				this.ReturnCancel();
				return true;
			}
			
			bool b = this._pointSelect.OnMouseDown(sender, e);
			this.CheckPointSelect();
			if (b) {
				return b;
			}
			
			return base.OnMouseDown(sender, e);
		}
		
		public override bool OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			bool b = this._pointSelect.OnMouseMove(sender, e);
			this.CheckPointSelect();
			// The previous _p1 is passed as the reference, so the nearest of the candidate tangent
			// points is kept and _p1 tracks the cursor smoothly.
			if (((this._p1.IsUndefined == false) 
						&& (this._xsnap_poly_1 != null))) {
				if ((this._pointSelect.CurrentPoint.IsUndefined == false)) {
					this._p1 = this._GetTangentPoint(this._p1, this._pointSelect.CurrentPoint, this._xsnap_poly_1);
				}
			}
			
			if (b) {
				return b;
			}
			
			return base.OnMouseMove(sender, e);
		}
		
		public override bool OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			bool b = this._pointSelect.OnMouseUp(sender, e);
			this.CheckPointSelect();
			if (b) {
				return b;
			}
			
			return base.OnMouseUp(sender, e);
		}
		
		public override void ReturnOK() {
			// The result is the segment from the possibly tangent-adjusted _p1 to _p2.
			this.ReturnValue = new CamBam.CAD.Line(this._p1, this._p2);
			base.ReturnOK();
		}
		
		/// <summary>
		/// Lets derived classes finish through the base class without building the Line above.
		/// </summary>
		protected void _ReturnBaseOK() {
			base.ReturnOK();
		}
		
		public override bool AllowRepeatCancel() {
			return true;
		}
		
		/// <summary>
		/// Finds where a line from pfrom touches each arc of poly tangentially and returns the
		/// candidate nearest originalp1. It returns originalp1 itself if no tangent point falls
		/// within an arc's span. Each accepted arc also becomes the picker's SnapSegment.
		/// </summary>
		protected CamBam.Geom.Point3F _GetTangentPoint(CamBam.Geom.Point3F originalp1, CamBam.Geom.Point3F pfrom, CamBam.CAD.XPolyline poly) {
			CamBam.Geom.Point3F p = originalp1;
			CamBam.Geom.Point2F po1 = ((CamBam.Geom.Point2F)(originalp1));
			CamBam.Geom.Point2F pt2 = ((CamBam.Geom.Point2F)(pfrom));
			// A negative d means no candidate has been accepted yet.
			double d = (-1.0F);
			for (CamBam.CAD.XPolySegment seg = poly.FirstSegment; (seg != null); seg = seg.NextSegment) {
				if ((seg as CamBam.CAD.XPolySegArc) != null) {
					CamBam.CAD.XPolySegArc arc = ((CamBam.CAD.XPolySegArc)(seg));
					// The sweep is converted from radians to degrees for Arc2F, e.g. π/2 gives 90.
					CamBam.Geom.Arc2F arc2 = new CamBam.Geom.Arc2F(seg.P1, seg.P2, ((arc.Sweep / System.Math.PI) 
									* 180.0));
					CamBam.Geom.Vector2F ta = new CamBam.Geom.Vector2F(arc.Center, pt2).Unit();
					double rad = arc.Radius;
					double dc = CamBam.Geom.Point2F.Distance(pt2, arc.Center);
					if ((dc != 0.0)) {
						// In the right triangle formed by the centre, the tangent point and pfrom,
						// the radius is one leg and dc the hypotenuse. For example, r=3 and dc=5
						// give tanl=4, cos=0.6 and sin=0.8. If pfrom lies inside the circle,
						// Math.Sqrt returns NaN.
						double tanl = System.Math.Sqrt(((dc * dc) 
										- (rad * rad)));
						double angc = (rad * (1.0F / dc));
						double angl = (tanl * (1.0F / dc));
						// This rotates the unit vector from the centre toward pfrom by the tangent
						// angle. Centre plus radius times the rotated vector is the tangent point.
						CamBam.Geom.Matrix3x3F m2 = new CamBam.Geom.Matrix3x3F(angc, angl, 0.0F, (angl * (-1.0F)), angc, 0.0F, 0.0F, 0.0F, 1.0F);
						for (int i = 0; (i < 2); i = (i + 1)) {
							CamBam.Geom.Vector2F t2 = (ta * m2);
							if (arc2.VectorInsideArc(t2)) {
								CamBam.Geom.Point2F newp = new CamBam.Geom.Point2F((arc.Center.X + (t2.X * arc.Radius)), (arc.Center.Y + (t2.Y * arc.Radius)));
								// The candidate is kept only if it lies nearer to originalp1 than
								// the best so far.
								double dist = Point2F.Distance(po1, newp);
								if ((((d < 0.0) 
												|| ((d >= 0.0) 
												&& (dist < d))) == true)) {
									d = dist;
									p = ((CamBam.Geom.Point3F)(newp));
									this._pointSelect.SnapSegment = arc;
								}
							}
							// Flipping the sign of the off-diagonal terms gives the opposite
							// rotation on the second pass, which covers the other tangent.
							m2.m12 = (m2.m12 * (-1.0F));
							m2.m21 = (m2.m12 * (-1.0F));
						}
					}
				}
				
			}
			
			return p;
		}
		
		/// <summary>
		/// Finds a common tangent between arcfrom and each arc of poly. It returns the touch point
		/// on the poly arc nearest originalp1 and writes the matching point on arcfrom into ptan2,
		/// keeping ptan2's Z.
		/// </summary>
		protected CamBam.Geom.Point3F _GetTangentPoint(CamBam.Geom.Point3F originalp1, CamBam.CAD.XPolySegArc arcfrom, CamBam.CAD.XPolyline poly, ref CamBam.Geom.Point3F ptan2) {
			CamBam.Geom.Point3F p = originalp1;
			CamBam.Geom.Point2F po1 = ((CamBam.Geom.Point2F)(originalp1));
			double d = (-1.0F);
			CamBam.Geom.Arc2F arc2 = new CamBam.Geom.Arc2F(arcfrom.P1, arcfrom.P2, ((arcfrom.Sweep / System.Math.PI) 
							* 180.0));
			for (CamBam.CAD.XPolySegment seg = poly.FirstSegment; (seg != null); seg = seg.NextSegment) {
				if ((seg as CamBam.CAD.XPolySegArc) != null) {
					CamBam.CAD.XPolySegArc arc = ((CamBam.CAD.XPolySegArc)(seg));
					CamBam.Geom.Arc2F arc3 = new CamBam.Geom.Arc2F(seg.P1, seg.P2, ((arc.Sweep / System.Math.PI) 
									* 180.0));
					CamBam.Geom.Vector2F ta = new CamBam.Geom.Vector2F(arcfrom.Center, arc.Center).Unit();
					double rad = arcfrom.Radius;
					double rad2 = arc.Radius;
					// Using the difference of the radii gives the tangent on which both circles
					// lie on the same side. For example, r1=5, r2=2 and dc=5 give rad3=3, tanl=4
					// and cos=0.6.
					double rad3 = (rad - rad2);
					double dc = CamBam.Geom.Point2F.Distance(arcfrom.Center, arc.Center);
					// A zero centre distance, as for concentric arcs or arcfrom itself, is
					// skipped, which also avoids dividing by zero.
					if ((dc != 0.0)) {
						double tanl = System.Math.Sqrt(((dc * dc) 
										- (rad3 * rad3)));
						double angc = (rad3 * (1.0F / dc));
						double angl = (tanl * (1.0F / dc));
						CamBam.Geom.Matrix3x3F m2 = new CamBam.Geom.Matrix3x3F(angc, angl, 0.0F, (angl * (-1.0F)), angc, 0.0F, 0.0F, 0.0F, 1.0F);
						for (int i = 0; (i < 2); i = (i + 1)) {
							CamBam.Geom.Vector2F t2 = (ta * m2);
							// The tangent direction must fall within both arcs' spans for the
							// tangent to touch both arcs.
							if ((arc3.VectorInsideArc(t2) 
										&& arc2.VectorInsideArc(t2))) {
								CamBam.Geom.Point2F newp = new CamBam.Geom.Point2F((arc.Center.X + (t2.X * arc.Radius)), (arc.Center.Y + (t2.Y * arc.Radius)));
								double dist = Point2F.Distance(po1, newp);
								if ((((d < 0.0) 
												|| ((d >= 0.0) 
												&& (dist < d))) == true)) {
									d = dist;
									p = ((CamBam.Geom.Point3F)(newp));
									// The same rotated direction, scaled by arcfrom's radius,
									// gives the touch point on the first arc.
									ptan2 = new CamBam.Geom.Point3F((arcfrom.Center.X + (t2.X * arcfrom.Radius)), (arcfrom.Center.Y + (t2.Y * arcfrom.Radius)), ptan2.Z);
								}
							}
							m2.m12 = (m2.m12 * (-1.0F));
							m2.m21 = (m2.m12 * (-1.0F));
						}
					}
				}
				
			}
			
			return p;
		}
	}
}
