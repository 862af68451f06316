/*
 * Collects the vertexes and edges of a Voronoi diagram through the IOutput callbacks and turns
 * them into closed polygons that follow the borders between different segments. Initialize(false,
 * sites) must come first. out_vertex then fills a vertex list indexed by vertex number, and out_ep
 * links each finite edge to two of those vertexes, merging edges that collapse to a point and
 * dropping edges whose sites share a segment. GeneratePolygons walks this edge graph to trace each
 * polygon, optionally clips the results to a rectangle, releases the collected state and returns
 * point arrays closed by repeating their first point.
 */
namespace LANNOLOR.Amelia.Tools.DelineationEngine
{
	using System;
	using System.Windows.Forms;
	using System.Collections;
	using System.Drawing;

	public class OutputPolygons : IOutput
	{
		#region IOutput Members

		public void Initialize(bool triangulate)
		{
			// Only the two-argument overload works, since edges are resolved against the site list
			// passed there.
			throw new NotSupportedException("You must use Initialize( bool, ArrayList) method.");
		}

		public void Initialize(bool triangulate, ArrayList sites)
		{
			if(triangulate)
			{
				throw new InvalidOperationException("This class can be used only for Voronoi's polygons output.");
			}
			if(sites == null)
			{
				throw new System.NullReferenceException("Argument 'sites' cannot be null.");
			}
			_sites = sites;
			// Three times the site count is only a starting capacity; the lists grow as more items
			// arrive.
			_vertexes = new ArrayList(3 * sites.Count);
			_edges = new ArrayList(3 * sites.Count);
			numOfIgnored = 0;
		}

		public void Release()
		{
			_sites = null;
			_edges = null;
			_vertexes = null;
		}

		public void out_bisector(Edge e)
		{
			return;
		}

		public void out_ep(Edge e)
		{
			// An edge missing an endpoint is not stored, only counted; InternalGeneratePolygons
			// later checks this count against Voronoi.NumOfBoundSites.
			if (e.ep[0] == null || e.ep[1] == null)
			{
				numOfIgnored++;
				return;
			}

            // Edges between two sites of the same segment are not borders, so they are dropped.
            if (((Site)(_sites[e.reg[0].sitenbr])).segmentIndex == ((Site)(_sites[e.reg[1].sitenbr])).segmentIndex)
            {
                return;
            }

			OutEdge edge = new OutEdge();
			
			edge.site0 = e.reg[0].sitenbr;
			edge.site1 = e.reg[1].sitenbr;
			// Endpoints are looked up by vertex number, which relies on out_vertex having added
			// each vertex at the list position equal to that number.
			edge.vertex0 = (OutVertex)_vertexes[e.ep[0].sitenbr];
			edge.vertex1 = (OutVertex)_vertexes[e.ep[1].sitenbr];
            
			// Instead of storing a zero-length edge, its second vertex is merged into the first.
			if (Voronoi.IsZeroLessPrecision(edge.vertex0.x - edge.vertex1.x) && Voronoi.IsZeroLessPrecision(edge.vertex0.y - edge.vertex1.y))
			{
				// This edge degenerated to a point.
				OutVertex tempv1 = edge.vertex1;
				OutVertex tempv0 = edge.vertex0;
				// A joined vertex has already absorbed another and may sit in several list slots,
				// so every slot holding it is redirected; otherwise only its own slot is.
				if (tempv1.joined)
				{
					// Repair previously created edges.
					for (int i = 0; i < _vertexes.Count; i++)
					{
						if (_vertexes[i] == tempv1)
						{
							_vertexes[i] = tempv0;
						}
					}
				}
				else
				{
					_vertexes[e.ep[1].sitenbr] = tempv0;
				}
				// Edges already attached to the removed vertex are re-pointed to the kept vertex
				// and added to its edge list, so tracing sees a single junction.
				for (int i = 0; i < tempv1.edgesCount; i++)
				{
					OutEdge tempe = tempv1.edges[i];
					if (tempe.vertex0 == tempv1)
					{
						tempe.vertex0 = tempv0;
					}
					else
					{
						tempe.vertex1 = tempv0;
					}
					tempv0.AddEdge(tempe);
				}
				tempv0.joined = true;
				return;
			}

			// edgeIndex equals the edge's position in _edges and is its key in the free-edge set.
			edge.edgeIndex = _edges.Count;
			_edges.Add(edge);
			edge.vertex0.AddEdge(edge);
			edge.vertex1.AddEdge(edge);
		}

		public void out_vertex(Site v)
		{
			OutVertex tempv = new OutVertex();
			tempv.x = v.coord.x;
			tempv.y = v.coord.y;
			_vertexes.Add(tempv);
		}

		public void out_site(Site s)
		{
			return;
		}

		public void out_triple(Site s1, Site s2, Site s3)
		{
			return;
		}

		#endregion

		ArrayList _sites;
		ArrayList _vertexes;
		ArrayList _edges;

		int numOfIgnored;

		public void DrawEdgesAndVertexes( Graphics g )
		{
			if (g == null)
			{
				return;
			}
			
			// Diagnostic drawing: edges as yellow lines labeled with their index at the midpoint,
			// then vertexes as crosses labeled with their index.
			Pen pen = new Pen( Color.Yellow );
			Font font = new Font( "Arial", 12f );
			


			int i;
			for( i = 0; i < _edges.Count; i++ )
			{
				OutEdge edge = ( OutEdge )_edges[i];
				if( edge != null )
				{
					try
					{
						g.DrawLine( pen, ( float )edge.vertex0.x, ( float )edge.vertex0.y, ( float )edge.vertex1.x, ( float )edge.vertex1.y );
					}
					catch
					{
						edge = null;
					}
					if( edge != null )
						g.DrawString( i.ToString(), font, Brushes.Cyan, ( float )( edge.vertex0.x + edge.vertex1.x ) / 2, ( float )( edge.vertex0.y + edge.vertex1.y ) / 2 );
				}
			}

			pen.Dispose();
			font.Dispose();
			pen = new Pen( Color.LightBlue );
			font = new Font( "Arial", 12f );



			// The fixed seed repeats the same label colors and offsets on every call; offsets fall
			// between -39 and +40, color channels between 100 and 249.
			System.Random r = new System.Random( 12345 );
			for( int j = 0; j < _vertexes.Count; j++ )
			{
				OutVertex v = ( OutVertex )_vertexes[j];
				g.DrawLine( pen, ( float )v.x - 5, ( float )v.y - 5, ( float )v.x + 5, ( float )v.y + 5 );
				g.DrawLine( pen, ( float )v.x - 5, ( float )v.y + 5, ( float )v.x + 5, ( float )v.y - 5 );
				using( SolidBrush brush = new SolidBrush( Color.FromArgb( 100 + r.Next( 150 ), 100 + r.Next( 150 ), 100 + r.Next( 150 ) ) ) )
				{
					g.DrawString( j.ToString(), font, brush, ( float )v.x + 40 - r.Next( 80 ), ( float )v.y + 40 - r.Next( 80 ) );
				}
			}
			pen.Dispose();
			font.Dispose();
		}

		private static double ScalarMul(double v1, double v2, double u1, double u2)
		{
			return v1 * u1 + v2 * u2;
		}

		private static double Norm(double v1, double v2)
		{
			return Math.Sqrt(v1 * v1 + v2 * v2);
		}

		/// <summary>
		/// Get cosine of angle in ABS(v2x - v1x, v2y - v1y) - ABS(v3x - v2x, v3y - v2y).
		/// </summary>
		/// <param name="v1x">First point X.</param>
		/// <param name="v1y">First point Y.</param>
		/// <param name="v2x">Second point X.</param>
		/// <param name="v2y">Second point Y.</param>
		/// <param name="v3x">Third point X.</param>
		/// <param name="v3y">Third point Y.</param>
		private static double GetPseudoAngle(double v1x, double v1y, double v2x, double v2y, double v3x, double v3y)
		{
			// Orders turns from 0 to 4 without trigonometry: for v1=(0,0) and v2=(1,0), a third
			// point of (2,0) gives 2, (1,-1) gives 1, (1,1) gives 3 and (0,0) gives 4; values
			// below 2 mean a negative cross product.
			double cos = ScalarMul(v2x - v1x, v2y - v1y, v3x - v2x, v3y - v2y) / (Norm(v2x - v1x, v2y - v1y) * Norm(v3x - v2x, v3y - v2y));
			double pseudoangle = 1d - cos;   // [0;2]
			pseudoangle *= ((v2x - v1x) * (v3y - v2y) - (v2y - v1y) * (v3x - v2x)) < 0 ? 1 : -1;
			pseudoangle = 2d - pseudoangle;  // [0;4] clockwise
			return pseudoangle;
		}

		#region Building of polygons
		/// <summary>
		/// Class to be used in polygon construction process.
		/// </summary>
		class OutEdge
		{
			public int edgeIndex;
			public int site0;
			public int site1;
			public OutVertex vertex0;
			public OutVertex vertex1;
			/// <summary>
			/// incidentPolygon0 is the polygon traced from vertex0 toward vertex1, and
			/// incidentPolygon1 the one traced the other way; an edge is finished once both are
			/// set.
			/// </summary>
			public OutPolygon incidentPolygon0;
			public OutPolygon incidentPolygon1;
			public OutEdge()
			{
				edgeIndex = -1;
				site0 = site1 = -1;
			}
		}

		class OutPolygon
		{
			public ArrayList vertexes;
			public OutPolygon()
			{
				vertexes = new ArrayList();
			}
		}

		class OutVertex
		{
			public double x;
			public double y;
			public short edgesCount;
			/// <summary>
			/// Set on a vertex that has absorbed a merged duplicate in out_ep.
			/// </summary>
			public bool joined;
			public OutEdge[] edges;

			public void AddEdge( OutEdge edge )
			{
				// The edge array starts with three slots and doubles when full: 3, 6, 12 and so
				// on.
				if( edgesCount >= edges.Length )
				{
					OutEdge[] tempEdges = new OutEdge[edges.Length * 2];
					for( int i = 0; i < edgesCount; i++ )
					{
						tempEdges[i] = edges[i];
					}
					edges = tempEdges;
				}
				edges[edgesCount++] = edge;
			}

			public OutVertex()
			{
				joined = false;
				edgesCount = 0;
				edges = new OutEdge[3];
			}
		}

		/// <summary>
		/// Appends the collected face vertexes to the polygon and empties the collection.
		/// </summary>
		private void ApproximatePolygonFace(OutPolygon polygon, ArrayList vertexes, double approxCoefficient)
		{
            polygon.vertexes.AddRange(vertexes);
			vertexes.Clear();
		}
		
		/// <summary>
		/// The base algorithm for getting polygons from Voronoi's diagram.
		/// It returns rough polygons, lying on the segment centerlines.
		/// </summary>
		private ArrayList InternalGeneratePolygons(double approximationCoeff)
		{
			// Tracing is refused unless the count of edges skipped for a missing endpoint equals
			// Voronoi.NumOfBoundSites.
			if (this.numOfIgnored != Voronoi.NumOfBoundSites)
			{
				throw new Exception("Precision of input points is too wide, boundary points canot produce boundary polygons, try to decrease BoundDistance.");
			}
			
			ArrayList polygons = new ArrayList(_sites.Count);
			
			NumberSet freeEdges = new NumberSet(_edges.Count);
			// a temporary array for buildinh polygon faces
			ArrayList tempBuildingArray = new ArrayList(128);
			
			// The break stops at the first edge that has a branching vertex at both ends and sites
			// from two segments; further edges enter the set during tracing.
			foreach (OutEdge edge in _edges)
			{
				if (edge != null)
				{
					if (edge.vertex0.edgesCount > 1 && edge.vertex1.edgesCount > 1 && ((Site)_sites[edge.site0]).segmentIndex != ((Site)_sites[edge.site1]).segmentIndex)
					{
						freeEdges.AddItem(edge.edgeIndex);
						break;
					}
				}
			}

            Boolean bAddVertex;
			while( !freeEdges.IsEmpty )
			{
				OutEdge firstEdge = ( OutEdge )_edges[ freeEdges.GetOneItem() ];
				int numOfIncident = 2;
				if( firstEdge.incidentPolygon0 == null )
				{
					numOfIncident = 0;
				}
				else
				{
					if( firstEdge.incidentPolygon1 == null )
					{
						numOfIncident = 1;
					}
				}
				
				// The edge is removed only when both sides carry a polygon; with one side set, the
				// next polygon is traced along the other side, starting from vertex1.
				if( numOfIncident > 1 )
				{
					freeEdges.RemoveItem( firstEdge.edgeIndex );
				}
				else
				{
					//
					// Build the next polygon.
					//
					
					OutPolygon polygon = new OutPolygon();
					OutEdge edge = firstEdge;
					OutVertex firstv;
					OutVertex v0;
					OutVertex v1;
					if( numOfIncident == 0 )
					{
						firstv = firstEdge.vertex0;
						v0 = edge.vertex0;
						v1 = edge.vertex1;
						
						edge.incidentPolygon0 = polygon;
						bAddVertex = ( edge.incidentPolygon1 != null );
					}
					else
					{
						firstv = firstEdge.vertex1;
						v0 = edge.vertex1;
						v1 = edge.vertex0;
						
						edge.incidentPolygon1 = polygon;
						bAddVertex = ( edge.incidentPolygon0 != null );
					}
					
					// If the far side of the edge already has a polygon, vertexes go straight into
					// the new one; otherwise they are buffered until ApproximatePolygonFace
					// flushes them.
					if( bAddVertex )
					{
						polygon.vertexes.Add( firstv );
					}
					else
					{
						tempBuildingArray.Add( firstv );
					}
					
					double pseudoAngle;
					{
						Site s = (Site)_sites[ firstEdge.site0 ];
						pseudoAngle = GetPseudoAngle( v0.x, v0.y, v1.x, v1.y, s.coord.x, s.coord.y );
					}
					int leftSegment;
					int rightSegment;
					// The side of the walk on which site0 lies decides which of the edge's two
					// segments is tracked as leftSegment; the other becomes rightSegment.
					if( pseudoAngle < 2 )
					{
						leftSegment = ((Site) _sites[firstEdge.site0]).segmentIndex;
						rightSegment = ((Site) _sites[firstEdge.site1]).segmentIndex;
					}
					else
					{
						leftSegment = ((Site) _sites[firstEdge.site1]).segmentIndex;
						rightSegment = ((Site) _sites[firstEdge.site0]).segmentIndex;
					}

					do
					{
						//
						// Step 1: Get the segment line target for current polygon.
						//
						double maxAngle = 0;
						OutEdge nextEdge = null;
						// Among the other edges at v1 that border leftSegment and do not lead to a
						// dead end, the edge with the largest pseudo-angle becomes the next edge.
						for( int i = 0; i < v1.edgesCount; i++ )
						{
							OutEdge tempEdge = v1.edges[ i ];
							if( tempEdge == edge )
							{
								continue;
							}
							// if we have a possibility of forming a sharp or obtuse angle, we form it
							if( ( ( Site )_sites[tempEdge.site0] ).segmentIndex == leftSegment || ( ( Site )_sites[tempEdge.site1] ).segmentIndex == leftSegment )
							{
								OutVertex vt = ( tempEdge.vertex0 == v1 ? tempEdge.vertex1 : tempEdge.vertex0 );
								if( vt.edgesCount != 1 ) // if this vertex is not a termination point
								{
									double tmpPseudoAngle = GetPseudoAngle( v0.x, v0.y, v1.x, v1.y, vt.x, vt.y );
									if( tmpPseudoAngle > maxAngle )
									{
										maxAngle = tmpPseudoAngle;
										nextEdge = tempEdge;
									}
								}
							}
						}
						// Get the segment line target for the next vertex
						int targetSegment = ((Site) _sites[nextEdge.site0]).segmentIndex;
						if (targetSegment == leftSegment)
						{
							targetSegment = ((Site)_sites[nextEdge.site1]).segmentIndex;
						}

						//
						// Step 2: 
						//    If angles determination is not OK - edge could be already placed, so force to approximate
						//    and verify if edge is already used or should be placed
						//
						if (rightSegment == targetSegment)
						{
							if (!bAddVertex)
							{
								tempBuildingArray.Add(v1);
							}
							else if(!Voronoi.IsZero(maxAngle - 2))
							{
								polygon.vertexes.Add(v1);
							}
						}
						else
						{
							// A segment change ends a face: the buffer is flushed, and a next edge
							// with no polygon on either side is put in the free set for later
							// tracing.
							ApproximatePolygonFace(polygon, tempBuildingArray, approximationCoeff);
							bAddVertex = ( nextEdge.incidentPolygon0 != null || nextEdge.incidentPolygon1 != null );
							if( !bAddVertex )
							{
								freeEdges.AddItem( nextEdge.edgeIndex );
								tempBuildingArray.Add( v1 );
							}
							else
							{
								polygon.vertexes.Add( v1 );
							}
						}
						
						//
						// Step 3: Continue with next vertex
						//
						rightSegment = targetSegment;
						v0 = v1;
						edge = nextEdge;

						// The next edge is tagged on the side matching the walking direction, as
						// with the first edge.
						if( edge.vertex0 == v1 )
						{
							v1 = edge.vertex1;
							edge.incidentPolygon0 = polygon;
						}
						else
						{
							v1 = edge.vertex0;
							edge.incidentPolygon1 = polygon;
						}
						
						
					} while( firstv != v1 );
					
					// here we are building polygon boundary
					ApproximatePolygonFace(polygon, tempBuildingArray, approximationCoeff);

					// Polygons whose left segment index is negative are discarded.
					if( leftSegment >= 0 )
					{
						polygons.Add( polygon );
					}
					else
					{
						polygon.vertexes = null;
					}
				}
			}
			return polygons;
		}

		private Polygon[] ConvertPolygonsToPublic(ArrayList polygons)
		{
			ArrayList list = new ArrayList(polygons.Count);
			for (int i = 0; i < polygons.Count; i++)
			{
				OutPolygon polygon = (OutPolygon)polygons[i];
				// Polygons emptied by clipping have no vertexes and are skipped.
				if (polygon.vertexes != null && polygon.vertexes.Count > 0)
				{
					Polygon mappedPolygon = new Polygon();
					// One extra point repeats the first vertex to close the ring, so n vertexes
					// give n+1 points.
					mappedPolygon.points = new LANNOLOR.Amelia.SharedComponents.Point2D[polygon.vertexes.Count + 1];
					int j;
					for (j = 0; j < polygon.vertexes.Count; j++)
					{
						mappedPolygon.points[j] = new LANNOLOR.Amelia.SharedComponents.Point2D();
						mappedPolygon.points[j].X = ((OutVertex) polygon.vertexes[j]).x;
						mappedPolygon.points[j].Y = ((OutVertex) polygon.vertexes[j]).y;
					}
					int finalIndex = polygon.vertexes.Count;
					mappedPolygon.points[finalIndex] = new LANNOLOR.Amelia.SharedComponents.Point2D();
					mappedPolygon.points[finalIndex].X = ((OutVertex) polygon.vertexes[0]).x;
					mappedPolygon.points[finalIndex].Y = ((OutVertex) polygon.vertexes[0]).y;
						
					list.Add(mappedPolygon);
					polygons[i] = null;
				}
			}
			return (Polygon[])list.ToArray(typeof(Polygon));
		}
		#endregion


		#region Clipping of polygons
		private void RotateVertexes90DegRight(ArrayList vertexes)
		{
			foreach (OutVertex v in vertexes)
			{
				// Maps (x, y) to (y, -x); four turns bring a vertex back to where it started.
				double tx = v.x;
				v.x = v.y;
				v.y = -tx;
			}
		}

		/// <summary>
		/// Clips against the half-plane x &lt;= maxX in Sutherland–Hodgman style, adding an
		/// intersection vertex where an edge crosses the limit. For example, v0=(4,0), v1=(0,4) and
		/// maxX=2 give the new vertex (2,2).
		/// </summary>
		private void ClipPolygon(OutPolygon polygon, ArrayList createdVertexes, double maxX, ref ArrayList tempArrayList)
		{
			if (polygon.vertexes.Count == 0)
			{
				return;
			}

			tempArrayList.Clear();
			ArrayList points = tempArrayList;

			OutVertex v1;
			OutVertex v0 = (OutVertex)polygon.vertexes[polygon.vertexes.Count - 1];
			for (int j = 0; j < polygon.vertexes.Count; j++)
			{
				v1 = (OutVertex) polygon.vertexes[j];
				if (v1.x <= maxX)
				{
					if (v0.x > maxX)
					{
						OutVertex temp = new OutVertex();
						temp.y = v0.y + (maxX - v0.x) * (v1.y - v0.y) / (v1.x - v0.x);
						temp.x = maxX;
						points.Add(temp);
						createdVertexes.Add(temp);
					}
					points.Add(v1);
				}
				else
				{
					if (v0.x <= maxX)
					{
						OutVertex temp = new OutVertex();
						temp.y = v0.y + (maxX - v0.x) * (v1.y - v0.y) / (v1.x - v0.x);
						temp.x = maxX;
						points.Add(temp);
						createdVertexes.Add(temp);
					}
				}
				v0 = v1;
			}
			// The old vertex list becomes the scratch list for the next pass, so no list is
			// allocated per pass.
			tempArrayList = polygon.vertexes;
			polygon.vertexes = points;
		}

		private bool IsToBeClipped(OutPolygon polygon, double minX, double maxX, double minY, double maxY)
		{
			foreach (OutVertex v in polygon.vertexes)
			{
				if (v.x < minX || v.x > maxX || v.y < minY || v.y > maxY)
				{
					return true;
				}
			}
			return false;
		}

		private void ClipPolygon(OutPolygon polygon, double minX, double maxX, double minY, double maxY, ref ArrayList tempArrayList)
		{
			if (IsToBeClipped(polygon, minX, maxX, minY, maxY))
			{
				// The clone plus every intersection vertex covers all the vertexes the polygon
				// holds while clipping, so they all rotate together.
				ArrayList createdVertexes =  (ArrayList)polygon.vertexes.Clone();
				ClipPolygon(polygon, createdVertexes, maxX, ref tempArrayList);
				// After each pass every vertex turns 90 degrees right, so the same x <= limit test
				// then clips against maxY, against minX (as -x <= -minX) and against minY; the
				// fourth turn restores the coordinates.
				RotateVertexes90DegRight(createdVertexes);
				ClipPolygon(polygon, createdVertexes, maxY, ref tempArrayList);
				RotateVertexes90DegRight(createdVertexes);
				ClipPolygon(polygon, createdVertexes, -minX, ref tempArrayList);
				RotateVertexes90DegRight(createdVertexes);
				ClipPolygon(polygon, createdVertexes, -minY, ref tempArrayList);
				RotateVertexes90DegRight(createdVertexes);
				// A polygon lying wholly outside the window ends with no vertexes and is marked
				// null.
				if (polygon.vertexes.Count == 0)
				{
					polygon.vertexes = null;
				}
			}
		}

		private void ClipAllPolygons(ArrayList polygons, Rectangle clippingWindow)
		{
			// The window's two corners may come in any order, so the bounds are taken with Min and
			// Max.
			double minX = Math.Min(clippingWindow.points[0].x, clippingWindow.points[1].x);
			double maxX = Math.Max(clippingWindow.points[0].x, clippingWindow.points[1].x);
			double minY = Math.Min(clippingWindow.points[0].y, clippingWindow.points[1].y);
			double maxY = Math.Max(clippingWindow.points[0].y, clippingWindow.points[1].y);
			
			// A window with zero width or height empties the list.
			if (Voronoi.IsZero(maxX - minX) || Voronoi.IsZero(maxY - minY))
			{
				polygons.RemoveRange(0, polygons.Count);
				return;
			}

			ArrayList tempArrayList = new ArrayList(128);

			for (int i = 0; i < polygons.Count; i++)
			{
				ClipPolygon((OutPolygon)polygons[i], minX, maxX, minY, maxY, ref tempArrayList);
			}
		}
		#endregion

		#region IPolygonBuilder Members

		public Polygon[] GeneratePolygons(Rectangle clippingWindow, double approximationCoeff)
		{
			// Tracing reads vertexes through the edges, so the vertex list is not needed here.
			_vertexes = null;

			ArrayList list = InternalGeneratePolygons(approximationCoeff);

			// Release also clears the sites and edges, so Initialize must be called again before
			// the next generation.
			Release();

			if (clippingWindow != null)
			{
				ClipAllPolygons(list, clippingWindow);
			}
			return ConvertPolygonsToPublic(list);
		}
		#endregion
	}
}
