/*
 * Joins open polylines whose end points lie within a tolerance of each other in 3D, giving longer
 * or closed polylines. MakeEndpoints collects the world-space start and end of each open polyline
 * that has at least two points. FindCoincidentPoints uses a BSP tree over their XY positions to
 * find close endpoint pairs, and SortPairs orders those pairs by distance, then by combined
 * perimeter. TryToJoin greedily lets each endpoint join at most one pair, and JoinPolylines then
 * merges each pair, using SetCPForPoly to redirect later pairs to the merged polyline. The merged
 * results go to JoinedPolylines, and the consumed or degenerate inputs go to UsedPolylines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CamBam;
using CamBam.Geom;
using CamBam.Geom.BSP;
using CamBam.CAD;

namespace CADExtras
{

	/// <summary>
	/// JoinPolylines is the entry point; the result lists and pairs_total are only ever appended
	/// to, never cleared.
	/// </summary>
	public class PolylineJoiner3D
	{
		/// <summary>
		/// This is the caller's list itself, and entries at merged indices are replaced by the
		/// merged polyline.
		/// </summary>
		public List<Polyline> Polylines;
		public List<Polyline> JoinedPolylines;
		public List<Polyline> UsedPolylines;
		/// <summary>
		/// Keyed by input index; it holds the first polyline recorded at that index, which is the
		/// input polyline that was consumed, plus degenerate polylines.
		/// </summary>
		public Hashtable UsedPolylinesIndex;
		/// <summary>
		/// Keyed by input index, holding the current merged polyline that survives at that index.
		/// </summary>
		public Hashtable JoinedPolylinesIndex;
		/// <summary>
		/// tolerance is the largest 3D gap that may be joined; a gap below same_tolerance means the
		/// two points count as one vertex.
		/// </summary>
		public double tolerance, same_tolerance;

		/// <summary>
		/// Only stores the list; nothing is computed until JoinPolylines runs.
		/// </summary>
		public PolylineJoiner3D(List<Polyline> tosort)
		{
			Polylines = tosort;
			JoinedPolylines = new List<Polyline>();
			UsedPolylines = new List<Polyline>();
			pairs_total = new List<CoincidPair>();
			UsedPolylinesIndex = new Hashtable();
			JoinedPolylinesIndex = new Hashtable();
		}

		public bool JoinPolylines(double JoinTolerance)
		{
			tolerance = JoinTolerance;
			same_tolerance = 0.0001;
			TryToJoin();
			bool success = false;
			// Each root pair joins with its single child; by then SetCPForPoly may have pointed
			// either side at an earlier merge result, so a chain of touching polylines ends as one
			// polyline.
			foreach (CoincidPair cp in pairs_total)
			{
				if (cp.PolyIndex >= 0
					&& cp.pairsover != null && cp.pairsover.Count > 0
					&& JoinPolylines(cp, cp.pairsover[0]))
				{
					success = true;
				}
			}

			foreach (int id in JoinedPolylinesIndex.Keys)
			{
				// Polylines[id] holds the polyline stored by the last join at that index.
				Polylines[id].Update();
				JoinedPolylines.Add(Polylines[id]);
			}
			// check polylines for "point" and add such polyopints to the used list
			for (int i = 0; i < Polylines.Count; i++)
			{
				// Polylines that MakeEndpoints skipped as degenerate (fewer than two points, or
				// two points closer than same_tolerance) are reported as used; closed or unjoined
				// polylines are left out.
				if (!UsedPolylinesIndex.ContainsKey(i))
				{
					Polyline p = Polylines[i];
					if (p.Points.Count < 2)
					{
						UsedPolylinesIndex.Add(i, p);
					}
					else if (p.Points.Count == 2 && Point3F.Distance(p.Points[0].Point, p.Points[1].Point) < same_tolerance)
					{
						UsedPolylinesIndex.Add(i, p);
					}
				}
			}

			foreach (Polyline p in UsedPolylinesIndex.Values)
			{
				UsedPolylines.Add(p);
			}
			return success;
		}


		/// <summary>
		/// Slot 2i holds the start of polyline i and slot 2i+1 its end; a null slot is either not
		/// joinable or already claimed by a pair.
		/// </summary>
		private EndPoint[] endpoints;
		/// <summary>
		/// Root CoincidPairs, one per claimed pair, in sorted order.
		/// </summary>
		private List<CoincidPair> pairs_total;
		private BSPNode bspnode;

		/// <summary>
		/// Points are taken after the polyline's Transform, so all comparisons are made in world
		/// coordinates; e.g. slot 7 is the end of polyline 3. Closed polylines, polylines with
		/// fewer than two points and two-point polylines of near-zero length get null slots and
		/// never join.
		/// </summary>
		private void MakeEndpoints()
		{
			endpoints = new EndPoint[Polylines.Count * 2];
			for (int i = 0; i < Polylines.Count; i++)
			{
				Polyline p = Polylines[i];
				bool identity = p.Transform.IsIdentity();
				if (p.Closed || p.Points.Count < 2)
				{
					endpoints[i * 2] = null;
					endpoints[i * 2 + 1] = null;
					continue;
				}
				Point3F begin = p.Points[0].Point;
				Point3F end = p.Points[p.Points.Count - 1].Point;
				if (!identity)
				{
					begin = begin * p.Transform;
					end = end * p.Transform;
				}
				// "empty" polyline with just two points?
				if (p.Points.Count == 2 && Point3F.Distance(begin, end) < same_tolerance)
				{
					endpoints[i * 2] = null;
					endpoints[i * 2 + 1] = null;
				}
				else
				{
					endpoints[i * 2] = new EndPoint(begin);
					endpoints[i * 2 + 1] = new EndPoint(end);
				}
			}
		}

		/// <summary>
		/// The bounds are the XY box of all endpoints, widened by same_tolerance on each side so
		/// that edge points fall inside. Each item is tagged with its slot index for
		/// FindCoincidentPoints. The tree is 2D, so Z is checked later.
		/// </summary>
		private void MakeBSPTree()
		{
			Point2F min = Point2F.Undefined;
			Point2F max = Point2F.Undefined;
			for (int i = 0; i < endpoints.Length; i++)
			{
				if (endpoints[i] == null) continue;
				Point3F p = endpoints[i].Point;
				if (min.IsUndefined || max.IsUndefined)
				{
					// starting point
					min = (Point2F)p;
					max = (Point2F)p;
				}
				else
				{
					// check if point is smaller/larger then min/max
					if (p.X < min.X) min.X = p.X;
					if (p.Y < min.Y) min.Y = p.Y;
					if (p.X > max.X) max.X = p.X;
					if (p.Y > max.Y) max.Y = p.Y;
				}
			}
			double r = same_tolerance;
			min += new Point2F(-r, -r);
			max += new Point2F(r, r);
			bspnode = new BSPNode(min, max);
			for (int i = 0; i < endpoints.Length; i++)
			{
				if (endpoints[i] == null) continue;
				bspnode.AddItem(new BSPTaggedItem<int>(endpoints[i], i));
			}
		}

		/// <summary>
		/// Only partners j &gt; i are recorded, so each close pair is stored once, on its lower
		/// slot. The per-axis tests reject candidates before the square root is taken: with
		/// tolerance 0.1, a gap of (0.03, 0.04, 0) gives 0.05 and is kept, while (0.09, 0.09, 0)
		/// passes each axis test but gives about 0.127 and is rejected.
		/// </summary>
		private void FindCoincidentPoints()
		{
			MakeBSPTree();
			// Find coincident points
			for (int i = 0; i < endpoints.Length; i++)
			{
				if (endpoints[i] == null) continue;
				Point3F p = endpoints[i].Point;

				List<IBSPItem> list = bspnode.GetNearItems(p, tolerance);
				List<CoincidID> ids = endpoints[i].ids;
				if (ids == null)
				{
					ids = new List<CoincidID>();
				}
				double distx, disty, distz;
				foreach (BSPTaggedItem<int> bspti in list)
				{
					int j = bspti.Tag;
					if (j > i && endpoints[j] != null)
					{
						// Skip identical endpoints on same polylines consisting of just two points
						if ((i >> 1 == j >> 1) && Polylines[i >> 1].Points.Count == 2) continue;
						Point3F p2 = endpoints[j].Point;
						distx = Math.Abs(p.X - p2.X);
						if (distx > tolerance) continue;
						disty = Math.Abs(p.Y - p2.Y);
						if (disty > tolerance) continue;
						distz = Math.Abs(p.Z - p2.Z);
						if (distz > tolerance) continue;
						double dist = Math.Sqrt(distx * distx + disty * disty + distz * distz);
						if (dist > tolerance) continue;
						ids.Add(new CoincidID(j, dist));
					}
				}
				if (endpoints[i].ids == null && ids.Count > 0)
				{
					endpoints[i].ids = ids;
				}
			}
		}

		/// <summary>
		/// Each recorded partner gives one IndexPair, so a slot near several others appears in
		/// several pairs; the sort puts the best candidates first for the greedy claim in
		/// TryToJoin.
		/// </summary>
		private List<IndexPair> SortPairs()
		{
			// At first, collect all pairs: it can be more than one item per index!
			List<IndexPair> pairs = new List<IndexPair>(endpoints.Length * 2);
			for (int i = 0; i < endpoints.Length; i++)
			{
				if (endpoints[i] == null || endpoints[i].ids == null)
				{
					continue;
				}
				foreach (CoincidID td in endpoints[i].ids)
				{
					IndexPair p = new IndexPair(i, td.ID, td.DistXYZ);
					pairs.Add(p);
				}
			}
			// Sort over distance and perimeter!
			pairs.Sort(new IndexPairComparer(Polylines));
			return pairs;
		}

		/// <summary>
		/// A pair is claimed only when both of its slots are still free, and both slots are then
		/// nulled, so each polyline end joins at most once. An even slot becomes end first (start)
		/// and an odd slot becomes second (end). The root keeps distance 0, and the child carries
		/// the pair distance that JoinPolylines reads from cp2.
		/// </summary>
		private void TryToJoin()
		{
			MakeEndpoints();
			FindCoincidentPoints();
			List<IndexPair> pairs = SortPairs();
			int j;
			CoincidEnd ce;
			CoincidPair cp1, cp2;
			foreach (IndexPair p in pairs)
			{
				if (endpoints[p.PolyIndex] != null && endpoints[p.Polyindex2] != null)
				{
					j = p.PolyIndex >> 1;
					ce = ((p.PolyIndex % 2 == 0) ? CoincidEnd.first : CoincidEnd.second);
					cp1 = new CoincidPair(null, j, ce, 0, endpoints[p.PolyIndex].Point);
					j = p.Polyindex2 >> 1;
					ce = ((p.Polyindex2 % 2 == 0) ? CoincidEnd.first : CoincidEnd.second);
					cp2 = new CoincidPair(cp1, j, ce, p.Dist, endpoints[p.Polyindex2].Point);
					cp1.Add(cp2);
					pairs_total.Add(cp1);
					endpoints[p.PolyIndex] = null;
					endpoints[p.Polyindex2] = null;
				}
			}
		}

		/// <summary>
		/// Builds a copy of cp1's polyline, extended by cp2's polyline or closed when both sides
		/// name the same polyline, stores it at cp1's index and sets both PolyIndex values to -1.
		/// When a start meets another polyline's end, the arguments are swapped and the distance
		/// moves to the new cp2, which leaves three cases: start-start, end-start and end-end.
		/// </summary>
		private bool JoinPolylines(CoincidPair cp1, CoincidPair cp2)
		{
			if (cp1.PolyIndex != cp2.PolyIndex && cp1.end == CoincidEnd.first && cp2.end == CoincidEnd.second)
			{
				cp1.Dist = cp2.Dist;
				return JoinPolylines(cp2, cp1);
			}
			Polyline po1 = Polylines[cp1.PolyIndex];
			if (po1 == null) return false;

			// po1's transform is baked into its points so the copy is in world coordinates,
			// matching po2's points, which are transformed as they are appended.
			if (!po1.Transform.IsIdentity() && po1.ApplyTransformation())
			{
				// po1 was changed
				po1.Transform = Matrix4x4F.Identity;
			}
			Polyline newpoly = new Polyline(po1);
			newpoly.ID = po1.ID;
			if (newpoly.Parent == null)
			{
				newpoly.Parent = po1.Parent;
			}

			if (cp1.PolyIndex == cp2.PolyIndex)
			{
				// JOIN A POLY ITSELF
				if (cp1.end == cp2.end)
					return false;
				// When the ends are within same_tolerance, the last point duplicates the first and
				// is dropped before closing.
				if (cp2.Dist < same_tolerance)
				{
					// join with same points
					newpoly.Points.RemoveAt(newpoly.Points.Count - 1);
				}
				newpoly.Closed = true;
			}
			else
			{
				// JOIN A POLY TO ANOTHER POLY
				Polyline po2 = Polylines[cp2.PolyIndex];
				if (po2 == null) return false;

				// The merged polyline takes the smaller ID and that polyline's parent.
				if (newpoly.ID > po2.ID)
				{
					newpoly.ID = po2.ID;
					newpoly.Parent = po2.Parent;
				}

				bool identity = po2.Transform.IsIdentity();
				// newpoly is reversed so that its joined start becomes its tail, and po2 is then
				// appended forward; bulges are multiplied by the BulgeDirection of po2's
				// transform.
				if (cp1.end == CoincidEnd.first && cp2.end == CoincidEnd.first)
				{
					// join over the begining, change the beginning
					int dir = Polyline.BulgeDirection(po2.Transform);
					newpoly.Reverse();
					int start = 0;
					// With coincident ends, the tail vertex is overwritten by po2's first vertex,
					// taking its coordinates and bulge, and copying starts at po2's second point
					// so the vertex is not doubled; a wider gap keeps both points.
					if (cp2.Dist < same_tolerance)
					{
						// join on the same point, do not duplicate the point but change the bulge
						if (identity)
						{
							newpoly.Points[newpoly.Points.Count - 1] = new PolylineItem(po2.Points[0].Point, po2.Points[0].Bulge*dir);
						}
						else
						{
							newpoly.Points[newpoly.Points.Count - 1] = new PolylineItem(po2.Points[0].Point * po2.Transform, po2.Points[0].Bulge*dir);
						}
						start = 1;
					}
					for (int i = start; i < po2.Points.Count; i++)
					{
						if (identity)
						{
							newpoly.Points.Add(new PolylineItem(po2.Points[i].Point, po2.Points[i].Bulge * dir));
						}
						else
						{
							newpoly.Points.Add(new PolylineItem(po2.Points[i].Point * po2.Transform, po2.Points[i].Bulge * dir));
						}
					}
					// do not forget to join cp1 and cp2 graphs, because the polyline is changed
					SetCPForPoly(cp1.PolyIndex, CoincidEnd.second, cp1.PolyIndex, CoincidEnd.first);
					SetCPForPoly(cp2.PolyIndex, CoincidEnd.second, cp1.PolyIndex, CoincidEnd.second);
				}
				else if (cp1.end == CoincidEnd.second && cp2.end == CoincidEnd.first)
				{
					// join the end of newpoly with the beginning of po2
					int dir = Polyline.BulgeDirection(po2.Transform);
					int start = 0;
					if (cp2.Dist < same_tolerance)
					{
						// join on the same point, do not duplicate the point but change the bulge
						if (identity)
						{
							newpoly.Points[newpoly.Points.Count - 1] = new PolylineItem(po2.Points[0].Point, po2.Points[0].Bulge * dir);
						}
						else
						{
							newpoly.Points[newpoly.Points.Count - 1] = new PolylineItem(po2.Points[0].Point * po2.Transform, po2.Points[0].Bulge * dir);
						}
						start = 1;
					}
					for (int i = start; i < po2.Points.Count; i++)
					{
						if (identity)
						{
							newpoly.Points.Add(new PolylineItem(po2.Points[i].Point, po2.Points[i].Bulge * dir));
						}
						else
						{
							newpoly.Points.Add(new PolylineItem(po2.Points[i].Point * po2.Transform, po2.Points[i].Bulge * dir));
						}
					}
					// do not forget to join cp1 and cp2 graphs, because the polyline is changed
					SetCPForPoly(cp2.PolyIndex, CoincidEnd.second, cp1.PolyIndex, CoincidEnd.second);
				}
				else if (cp1.end == CoincidEnd.second && cp2.end == CoincidEnd.second)
				{
					// join with the second end of po2 = join with reversed "line" - rev bulge is changed
					Polyline revpo2 = new Polyline(po2);
					int dir = Polyline.BulgeDirection(po2.Transform);
					revpo2.Reverse();
					int start = 0;
					if (cp2.Dist < same_tolerance)
					{
						// join on the same point, do not duplicate the point but change the bulge
						if (identity)
						{
							newpoly.Points[newpoly.Points.Count - 1] = new PolylineItem(revpo2.Points[0].Point, revpo2.Points[0].Bulge * dir);
						}
						else
						{
							newpoly.Points[newpoly.Points.Count - 1] = new PolylineItem(revpo2.Points[0].Point * po2.Transform, revpo2.Points[0].Bulge * dir);
						}
						start = 1;
					}
					for (int i = start; i < revpo2.Points.Count; i++)
					{
						if (identity)
						{
							newpoly.Points.Add(new PolylineItem(revpo2.Points[i].Point, revpo2.Points[i].Bulge * dir));
						}
						else
						{
							newpoly.Points.Add(new PolylineItem(revpo2.Points[i].Point * po2.Transform, revpo2.Points[i].Bulge * dir));
						}

					}
					// do not forget to join cp1 and cp2 graphs, because the polyline is changed
					SetCPForPoly(cp2.PolyIndex, CoincidEnd.first, cp1.PolyIndex, CoincidEnd.second);
				}

				// po2 is absorbed: if it was itself a merge result it leaves the joined set, and
				// the first polyline recorded at its index stays in the used set; the -1 stops
				// CPForPoly from matching it again.
				if (JoinedPolylinesIndex.ContainsKey(cp2.PolyIndex))
				{
					JoinedPolylinesIndex.Remove(cp2.PolyIndex);
				}
				if (!UsedPolylinesIndex.ContainsKey(cp2.PolyIndex))
				{
					UsedPolylinesIndex.Add(cp2.PolyIndex, po2);
				}
				cp2.PolyIndex = -1;
			}

			// set first path at new polyline
			if (!JoinedPolylinesIndex.ContainsKey(cp1.PolyIndex))
			{
				JoinedPolylinesIndex.Add(cp1.PolyIndex, newpoly);
			}
			else
			{
				JoinedPolylinesIndex[cp1.PolyIndex] = newpoly;
			}
			// Writing the copy back lets later joins that were redirected to this index work on
			// the merged geometry.
			Polylines[cp1.PolyIndex] = newpoly;
			if (!UsedPolylinesIndex.ContainsKey(cp1.PolyIndex))
			{
				UsedPolylinesIndex.Add(cp1.PolyIndex, po1);
			}
			cp1.PolyIndex = -1;

			// all done
			return true;
		}

		/// <summary>
		/// Redirects the first pair found for (polyindex, end1) to (polyindex2, end2), and does
		/// nothing if there is none.
		/// </summary>
		private void SetCPForPoly(int polyindex, CoincidEnd end1, int polyindex2, CoincidEnd end2)
		{
			CoincidPair cp = CPForPoly(polyindex, end1);
			if (cp == null) return;
			cp.PolyIndex = polyindex2;
			cp.end = end2;
		}

		/// <summary>
		/// Searches depth-first over the roots and their children; the first match in list order
		/// wins.
		/// </summary>
		private CoincidPair CPForPoly(int i, CoincidEnd e)
		{
			CoincidPair res;
			foreach (CoincidPair cp in pairs_total)
			{
				if (cp.PolyIndex == i && cp.end == e)
				{
					return cp;
				}
				else
				{
					res = cp.CPForPoly(i, e);
					if (res != null)
					{
						return res;
					}
				}
			}
			return null;
		}

		// Index of a coincident endpoint and its distance
		private struct CoincidID
		{
			/// <summary>
			/// Slot index of the partner endpoint.
			/// </summary>
			public int ID;
			public double DistXYZ;
			public CoincidID(int id, double d)
			{
				ID = id;
				DistXYZ = d;
			}
		}

		/// <summary>
		/// Stores the temporary endpoint of a polyline
		/// </summary>
		private class EndPoint : IBSPItem
		{
			public Point3F Point;
			/// <summary>
			/// Partners with a higher slot index; it stays null until at least one is found.
			/// </summary>
			public List<CoincidID> ids;
			public EndPoint(Point3F p)
			{
				Point = p;
				ids = null;
			}
			public bool IsInside(Rect2F box)
			{
				return box.PointInside(Point, BSPNode.Tolerance);
			}
			/// <summary>
			/// Always reports false.
			/// </summary>
			public bool RegionInside(Rect2F box)
			{
				return false;
			}
		}
		
		/// <summary>
		/// first marks a polyline's start (even slot) and second its end (odd slot).
		/// </summary>
		private enum CoincidEnd : int
		{
			first = 1,
			second = 2,
		}

		/// <summary>
		/// One polyline end in a join: roots in pairs_total hold the cp1 side and pairsover holds
		/// the cp2 side. PolyIndex and end are rewritten by SetCPForPoly as polylines merge, and -1
		/// marks a side that has already been joined.
		/// </summary>
		private class CoincidPair
		{
			public CoincidPair parent;
			public int PolyIndex;
			public CoincidEnd end;
			public double Dist;
			public List<CoincidPair> pairsover;
			public Point3F Point = Point3F.Undefined;

			public CoincidPair(CoincidPair parent, int poly, CoincidEnd end, double dist, Point3F point)
			{
				this.parent = parent;
				PolyIndex = poly;
				this.end = end;
				Dist = dist;
				Point = point;
			}
			// CP point in polyindex from... pointendindex
			public CoincidPair CPForPoly(int i, CoincidEnd e)
			{
				if (PolyIndex == i && end == e)
				{
					return this;
				}
				if (pairsover == null) return null;
				CoincidPair res;
				foreach (CoincidPair cp in pairsover)
				{
					res = cp.CPForPoly(i, e);
					if (res != null)
					{
						return res;
					}
				}
				return null;
			}
			public void Add(CoincidPair cp)
			{
				if (pairsover == null)
				{
					pairsover = new List<CoincidPair>();
				}
				pairsover.Add(cp);
				cp.parent = this;
			}
			public void Remove(CoincidPair cp)
			{
				if (pairsover == null) return;
				pairsover.Remove(cp);
				cp.parent = null;
			}
		}

		private class IndexPairComparer : IComparer<IndexPair>
		{
			private List<Polyline> Polylines;
			private Dictionary<int, double> PerimeterDict;
			public IndexPairComparer(List<Polyline> polys)
			{
				Polylines = polys;
				PerimeterDict = new Dictionary<int, double>();
			}
			/// <summary>
			/// Negative indices sort last. Distances that differ by more than ten times
			/// GeneralTolerance decide the order, nearest first; closer distances fall through to
			/// the combined perimeter of both polylines, longest first (e.g. 30 before 12), and
			/// then to the slot indices.
			/// </summary>
			public int Compare(IndexPair a, IndexPair b)
			{
				if (a.PolyIndex < 0 && b.PolyIndex < 0) return 0;
				if (a.PolyIndex < 0) return 1;
				if (b.PolyIndex < 0) return -1;
				// try distance
				if (Math.Abs(a.Dist - b.Dist) > CamBamConfig.Defaults.GeneralTolerance * 10f)
				{
					if (a.Dist < b.Dist) return -1;
					if (a.Dist > b.Dist) return 1;
				}
				// calc perimeter, if not done
				if (a.perimeter < 0) a.perimeter = DictPerimeterVal(a.PolyIndex >> 1) + DictPerimeterVal(a.Polyindex2 >> 1);
				if (b.perimeter < 0) b.perimeter = DictPerimeterVal(b.PolyIndex >> 1) + DictPerimeterVal(b.Polyindex2 >> 1);
				// try perimeter itself
				if (a.perimeter == b.perimeter)
				{
					// equal perimeter - use indexes instead
					if (a.PolyIndex == b.PolyIndex)
					{
						return a.Polyindex2.CompareTo(b.Polyindex2);
					}
					else
					{
						return a.PolyIndex.CompareTo(b.PolyIndex);
					}
				}
				else
				{
					return -a.perimeter.CompareTo(b.perimeter);
				}
			}
			/// <summary>
			/// Caches perimeters by polyline index, so each perimeter is computed once per
			/// comparer.
			/// </summary>
			private double DictPerimeterVal(int i)
			{
				if (PerimeterDict.ContainsKey(i))
				{
					return PerimeterDict[i];
				}
				Polyline po = Polylines[i];
				double p = po.GetPerimeter();
				PerimeterDict.Add(i, p);
				return p;
			}
		}

		private struct IndexPair
		{
			public int PolyIndex;
			public int Polyindex2;
			public double Dist;
			public double perimeter;
			/// <summary>
			/// Orders the two slots so that PolyIndex is the smaller; a perimeter of -1 means it
			/// has not been computed yet.
			/// </summary>
			public IndexPair(int n1, int n2, double d)
			{
				if (n1 < n2)
				{
					PolyIndex = n1;
					Polyindex2 = n2;
				}
				else
				{
					PolyIndex = n2;
					Polyindex2 = n1;
				}
				Dist = d;
				perimeter = -1;
			}
		}
	}
}
