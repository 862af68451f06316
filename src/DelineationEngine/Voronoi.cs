/*
 * Computes Voronoi diagrams with Fortune's sweep line, for point sites or for sites sampled along
 * lines and polylines. Inputs become Site objects, and GeneratePolygons adds eight enclosing
 * sites. PrepareSites then sorts, deduplicates, numbers and measures all the sites. Sweep walks
 * them in y order, keeping the beach line as a doubly linked list of Halfedges with a bucket hash
 * for lookup, and the pending circle events in a bucketed priority queue. Each event goes to an
 * IOutput; OutputPolygons gathers them and builds the returned polygons. Every run overwrites the
 * object's fields, so two runs on one Voronoi object cannot overlap.
 */
using System;
using System.Collections;
using LANNOLOR.Amelia.SharedComponents;

namespace LANNOLOR.Amelia.Tools.DelineationEngine
{
    public struct Point
    {
        public double x;
        public double y;
        public Point(double newX, double newY)
        {
            x = newX;
            y = newY;
        }
    }

    /// <summary>
    /// An input point, enclosing site or Voronoi vertex. sitenbr is set by PrepareSites for sites
    /// and by Sweep for vertexes. segmentIndex ties a site to its input point, line or polyline,
    /// and is -1 for enclosing sites and vertexes.
    /// </summary>
    public class Site : IComparable
    {
        public Point coord;
        public int sitenbr;
        public int segmentIndex;

        /// <summary>
        /// Sweep order is by y, then by x, so sites with equal y are taken left to right; equal
        /// coordinates compare as 0, which PrepareSites uses to find duplicates.
        /// </summary>
        public int CompareTo(object obj)
        {
            Site s = (Site)obj;
            if (coord.y < s.coord.y) return -1;
            if (coord.y > s.coord.y) return 1;
            if (coord.x < s.coord.x) return -1;
            if (coord.x > s.coord.x) return 1;
            return 0;
        }

        public Site()
        {
            sitenbr = -1;
            segmentIndex = -1;
        }

        public Site(Point point, int lineNum)
        {
            coord = point;
            sitenbr = -1;
            segmentIndex = lineNum;
        }

    }

    /// <summary>
    /// A bisector stored as the line a*x + b*y = c, with a or b equal to 1. reg holds the two sites
    /// it separates and ep its two end vertexes, both indexed by le and re; an end stays null while
    /// unbounded.
    /// </summary>
    public class Edge
    {
        public double a, b, c;
        public Site[] ep;
        public Site[] reg;
        public int edgenbr;

        public Edge()
        {
            ep = new Site[2];
            reg = new Site[2];
        }

    }

    /// <summary>
    /// A node of the beach line: ELleft and ELright link its neighbours, while ELedge and ELpm say
    /// which side of which bisector it traces. While it holds a pending circle event, vertex is
    /// that event's Voronoi vertex, ystar the sweep y at which it fires, and PQnext the next node
    /// in its queue bucket.
    /// </summary>
    public class Halfedge
    {
        public Halfedge ELleft;
        public Halfedge ELright;
        public Edge ELedge;
        public int ELrefcnt;
        public byte ELpm;
        public Site vertex;
        public double ystar;
        public Halfedge PQnext;

    }

    public class Polygon
    {
        public Point2D[] points;
    }

    /// <summary>
    /// BaseTool sets points[0] to the lower-left corner and points[1] to the upper-right.
    /// </summary>
    public class Rectangle
    {
        public Point[] points;

        public Rectangle()
        {
            points = new Point[2];
        }
    }

    /// <summary>
    /// Struct used to store two Points in one struct.
    /// Useful for delivering a Line to a method.
    /// </summary>
    public struct Line
    {
        public Point a;
        public Point b;

        public Line(Point pointA, Point pointB)
        {
            a = pointA;
            b = pointB;
        }

        public Line(double ax, double ay, double bx, double by)
        {
            a.x = ax;
            a.y = ay;
            b.x = bx;
            b.y = by;
        }
    }

    public struct PolyLine
    {
        public Point[] points;

        public PolyLine(int numOfPoints)
        {
            points = new Point[numOfPoints];
        }

        /// <summary>
        /// Reads the coordinates as x, y pairs, so (0, 0, 3, 4) gives the points (0, 0) and (3, 4);
        /// an odd count throws.
        /// </summary>
        public PolyLine(params double[] coords)
        {
            if (coords.Length % 2 != 0 ||
                coords.Length < 0)
            {
                throw new ArgumentException(
                    "Number of coordinates must be even and greater than or equal to zero.");
            }
            points = new Point[coords.Length / 2];
            for (int i = 0; i < points.Length; i++)
            {
                points[i].x = coords[2 * i];
                points[i].y = coords[2 * i + 1];
            }
        }
    }

    /// <summary>
    /// Receives the events of the sweep: sites, bisectors, Voronoi vertexes, edges whose ends are
    /// known and, when triangulating, the Delaunay triangles.
    /// </summary>
    public interface IOutput
    {
        void Initialize(bool triangulate);
        void out_bisector(Edge e);
        void out_ep(Edge e);
        void out_vertex(Site v);
        void out_site(Site s);
        void out_triple(Site s1, Site s2, Site s3);
    }

    /// <summary>
    /// Discards every event.
    /// </summary>
    public class OutputNone : IOutput
    {
        public void Initialize(bool triangulate) {}
        public void out_bisector(Edge e) {}
        public void out_ep(Edge e) {}
        public void out_vertex(Site v) {}
        public void out_site(Site s) {}
        public void out_triple(Site s1, Site s2, Site s3) {}
    }

    /// <summary>
    /// Writes the events as text lines. With triangulate false it writes sites (s), bisectors (l),
    /// vertexes (v) and finished edges (e, with -1 for a missing end). With triangulate true it
    /// writes only the site numbers of each Delaunay triangle.
    /// </summary>
    public class OutputConsole : IOutput
    {
        private bool _triangulate;
        public void Initialize(bool triangulate) { _triangulate = triangulate; }

        public void out_bisector(Edge e)
        {
            if (!_triangulate)
            {
                Console.WriteLine("l {0} {1} {2}", e.a, e.b, e.c);
            }
        }

        public void out_ep(Edge e)
        {
            if (!_triangulate)
            {
                Console.Write("e {0}", e.edgenbr);
                Console.Write(" {0}", (e.ep[0] != null ? e.ep[0].sitenbr.ToString() : "-1"));
                Console.WriteLine(" {0}", (e.ep[1] != null ? e.ep[1].sitenbr.ToString() : "-1"));
            }
        }

        public void out_vertex(Site v)
        {
            if (!_triangulate)
            {
                Console.WriteLine("v {0} {1}", v.coord.x, v.coord.y);
            }
        }

        public void out_site(Site s)
        {
            if (!_triangulate)
            {
                Console.WriteLine("s {0} {1}", s.coord.x, s.coord.y);
            }
        }

        public void out_triple(Site s1, Site s2, Site s3)
        {
            if (_triangulate)
            {
                Console.WriteLine("{0} {1} {2}", s1.sitenbr, s2.sitenbr, s3.sitenbr);
            }
        }
    }

    /// <summary>
    /// Voronoi diagram of points or of lines by Fortune's sweep-line algorithm. Eight sites with
    /// segmentIndex -1, on a circle of radius BoundDistance around the centre of the input, enclose
    /// the input, so that they alone make the unbounded edges.
    /// </summary>
    public class Voronoi
    {
        /// <summary>
        /// Side indexes for Edge.ep, Edge.reg and Halfedge.ELpm; re minus a side gives the other
        /// side.
        /// </summary>
        private const byte le = 0;
        private const byte re = 1;
        internal const int NumOfBoundSites = 8;
        /// <summary>
        /// Sites sampled along each segment of a line, strictly between its ends.
        /// </summary>
        private const int SamplesPerSegment = 16;

        /// <summary>
        /// Marks a halfedge that was taken out of the edge list while the hash still points at it.
        /// </summary>
        private static readonly Edge DELETED = new Edge();

        /// <summary>
        /// Set by the caller before a run: Points for Compute and GetVoronoiPolygons,
        /// ClippingWindow for the polygon results, and BoundDistance for GetVoronoiPolygons.
        /// </summary>
        public Point[] Points;
        public Line[] Lines;
        public Rectangle ClippingWindow;
        public double BoundDistance;

        /// <summary>
        /// The prepared sites, with _siteIdx the next one Sweep takes.
        /// </summary>
        private ArrayList _sites;
        private int _siteIdx;
        private IOutput _output;
        /// <summary>
        /// Extents of the prepared sites, used to map x to an edge-list bucket and ystar to a queue
        /// bucket.
        /// </summary>
        private double _xmin, _xmax, _ymin, _ymax, _deltax, _deltay;
        /// <summary>
        /// Square root of the site count plus 4, rounded down; it sizes both hashes.
        /// </summary>
        private int _sqrtNsites;
        private int _nvertices;
        private int _nedges;
        private Site _bottomsite;

        private int _ELhashsize;
        private Halfedge[] _ELhash;
        private Halfedge _ELleftend;
        private Halfedge _ELrightend;

        private int _PQhashsize;
        private Halfedge[] _PQhash;
        private int _PQcount;
        private int _PQmin;

        /// <summary>
        /// Intersect uses this absolute 1e-10 test to treat nearly parallel bisectors as not
        /// meeting.
        /// </summary>
        public static bool IsZero(double value)
        {
            return Math.Abs(value) < 1e-10;
        }

        /// <summary>
        /// The looser test, with which nearly coincident vertexes are taken as one.
        /// </summary>
        public static bool IsZeroLessPrecision(double value)
        {
            return Math.Abs(value) < 1e-6;
        }

        /// <summary>
        /// Runs the sweep over Points alone into output, after output.Initialize(triangulate).
        /// </summary>
        public void Compute(IOutput output, bool triangulate)
        {
            // Unlike the polygon methods, this adds no enclosing sites, so the outer edges are
            // those between the input points themselves.
            ArrayList sites = PointSites();
            PrepareSites(sites);
            output.Initialize(triangulate);
            Sweep(output);
        }

        /// <summary>
        /// The Voronoi cell of each point, clipped to ClippingWindow.
        /// </summary>
        public Polygon[] GetVoronoiPolygons()
        {
            // Each point's site carries its index in Points as segmentIndex.
            return GeneratePolygons(PointSites(), BoundDistance);
        }

        /// <summary>
        /// One cell for each line and each polyline: the sites sampled along one of them share its
        /// segmentIndex, so their cells are joined. Polylines are numbered after the lines.
        /// </summary>
        public Polygon[] GetVoronoiDiagram(Line[] lines, PolyLine[] polylines, double boundDistance)
        {
            // Lines are numbered first, and each polyline then takes one index for all its
            // segments: with 3 lines and 2 polylines, the polylines get 3 and 4. A null array is
            // skipped.
            ArrayList sites = new ArrayList();
            int index = 0;
            if (lines != null)
            {
                foreach (Line line in lines)
                {
                    AddSegmentSites(sites, line.a, line.b, index++);
                }
            }
            if (polylines != null)
            {
                foreach (PolyLine polyline in polylines)
                {
                    for (int i = 1; i < polyline.points.Length; i++)
                    {
                        AddSegmentSites(sites, polyline.points[i - 1], polyline.points[i], index);
                    }
                    index++;
                }
            }
            return GeneratePolygons(sites, boundDistance);
        }

        #region Sites

        private ArrayList PointSites()
        {
            // The capacity leaves room for the eight enclosing sites that GeneratePolygons
            // appends.
            ArrayList sites = new ArrayList(Points.Length + NumOfBoundSites);
            for (int i = 0; i < Points.Length; i++)
            {
                sites.Add(new Site(Points[i], i));
            }
            return sites;
        }

        /// <summary>
        /// Places 16 sites at t = 1/32, 3/32, ..., 31/32 from a to b and never at the ends, so
        /// segments sharing an end point do not yield identical sites. For a segment from (0, 0) to
        /// (32, 0) the sites sit at x = 1, 3, ..., 31.
        /// </summary>
        private static void AddSegmentSites(ArrayList sites, Point a, Point b, int segmentIndex)
        {
            for (int i = 0; i < SamplesPerSegment; i++)
            {
                double t = (i + 0.5) / SamplesPerSegment;
                sites.Add(new Site(new Point(a.x + t * (b.x - a.x), a.y + t * (b.y - a.y)), segmentIndex));
            }
        }

        /// <summary>
        /// Adds the eight enclosing sites, on a circle of radius boundDistance around the centre of
        /// the sites' bounding box.
        /// </summary>
        private static void AddBoundSites(ArrayList sites, double boundDistance)
        {
            // With no sites the bounds keep their start values, and the centre works out as (0,
            // 0).
            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;
            foreach (Site s in sites)
            {
                minX = Math.Min(minX, s.coord.x);
                minY = Math.Min(minY, s.coord.y);
                maxX = Math.Max(maxX, s.coord.x);
                maxY = Math.Max(maxY, s.coord.y);
            }
            double cx = (minX + maxX) / 2;
            double cy = (minY + maxY) / 2;
            for (int i = 0; i < NumOfBoundSites; i++)
            {
                // Half a step off the axes, so that no two of them share a y or an x.
                double angle = (i + 0.5) * 2 * Math.PI / NumOfBoundSites;
                // Example: with boundDistance 10, the first site lies at 22.5 degrees, about (cx +
                // 9.24, cy + 3.83).
                sites.Add(new Site(new Point(cx + boundDistance * Math.Cos(angle), cy + boundDistance * Math.Sin(angle)), -1));
            }
        }

        /// <summary>
        /// Sorts the sites in sweep order, drops exact duplicates and numbers the rest.
        /// </summary>
        private void PrepareSites(ArrayList sites)
        {
            // ArrayList.Sort uses Site.CompareTo, ordering by y then x. The sort is not stable, so
            // which of two equal sites survives, and with it which segmentIndex, is not fixed.
            sites.Sort();
            // Duplicates are adjacent after the sort; walking backwards keeps RemoveAt from
            // shifting entries not yet compared.
            for (int i = sites.Count - 1; i > 0; i--)
            {
                if (((Site)sites[i]).CompareTo(sites[i - 1]) == 0)
                {
                    sites.RemoveAt(i);
                }
            }
            _xmin = _ymin = double.MaxValue;
            _xmax = _ymax = double.MinValue;
            for (int i = 0; i < sites.Count; i++)
            {
                Site s = (Site)sites[i];
                s.sitenbr = i;
                _xmin = Math.Min(_xmin, s.coord.x);
                _xmax = Math.Max(_xmax, s.coord.x);
            }
            // Sorted by y, so the first and last sites give the y range, while x needed the full
            // pass above.
            _ymin = ((Site)sites[0]).coord.y;
            _ymax = ((Site)sites[sites.Count - 1]).coord.y;
            _deltax = _xmax - _xmin;
            _deltay = _ymax - _ymin;
            _sites = sites;
        }

        /// <summary>
        /// Appends the enclosing sites, prepares all sites and runs the sweep into an
        /// OutputPolygons given the same site list. It then asks that output for polygons, passing
        /// ClippingWindow.
        /// </summary>
        private Polygon[] GeneratePolygons(ArrayList sites, double boundDistance)
        {
            AddBoundSites(sites, boundDistance);
            PrepareSites(sites);
            OutputPolygons output = new OutputPolygons();
            output.Initialize(false, sites);
            Sweep(output);
            return output.GeneratePolygons(ClippingWindow, 0);
        }

        /// <summary>
        /// Null once every site is taken, which tells Sweep that no site events remain.
        /// </summary>
        private Site NextSite()
        {
            return _siteIdx < _sites.Count ? (Site)_sites[_siteIdx++] : null;
        }

        #endregion

        #region Sweep

        /// <summary>
        /// Handles site and circle events in order of y until both run out. The lowest site becomes
        /// _bottomsite, the region beyond the sentinel halfedges. Every later site splits an arc,
        /// and each circle event closes a Voronoi vertex and replaces two halfedges with one.
        /// </summary>
        private void Sweep(IOutput output)
        {
            _output = output;
            _siteIdx = 0;
            _nvertices = 0;
            _nedges = 0;
            // Adding 4 keeps the hashes at no fewer than 4 and 8 buckets; for example, 12 sites
            // give 4, an edge hash of 8 and a queue hash of 16.
            _sqrtNsites = (int)Math.Sqrt(_sites.Count + 4);
            PQinitialize();
            ELinitialize();

            _bottomsite = NextSite();
            _output.out_site(_bottomsite);
            Site newsite = NextSite();
            Point newintstar = new Point();
            while (true)
            {
                // newintstar holds the queue minimum and is only compared while the queue is
                // non-empty.
                if (_PQcount > 0)
                {
                    newintstar = PQ_min();
                }
                // A site goes first when it lies below the next circle event, or level with it and
                // further left; a tie in both goes to the circle event.
                if (newsite != null && (_PQcount == 0 || newsite.coord.y < newintstar.y
                    || (newsite.coord.y == newintstar.y && newsite.coord.x < newintstar.x)))
                {
                    // A site event: the new site's arc splits the arc above it.
                    _output.out_site(newsite);
                    Halfedge lbnd = ELleftbnd(newsite.coord);
                    Halfedge rbnd = lbnd.ELright;
                    // bot is the site whose arc lies over the new site; the new bisector separates
                    // the two.
                    Site bot = RightReg(lbnd);
                    Edge e = Bisect(bot, newsite);
                    Halfedge bisector = HEcreate(e, le);
                    ELinsert(lbnd, bisector);
                    // The circle event lbnd held is no longer valid once the bisector is its right
                    // neighbour, so it is dropped and replaced by the meeting with the new
                    // bisector, if any.
                    Site p = Intersect(lbnd, bisector);
                    if (p != null)
                    {
                        PQdelete(lbnd);
                        PQinsert(lbnd, p, Dist(p, newsite));
                    }
                    lbnd = bisector;
                    // The same edge is inserted a second time as its right-hand halfedge, so the
                    // new arc lies between the two.
                    bisector = HEcreate(e, re);
                    ELinsert(lbnd, bisector);
                    p = Intersect(bisector, rbnd);
                    if (p != null)
                    {
                        PQinsert(bisector, p, Dist(p, newsite));
                    }
                    newsite = NextSite();
                }
                else if (_PQcount > 0)
                {
                    // A circle event: an arc vanishes at a Voronoi vertex.
                    Halfedge lbnd = PQextractmin();
                    // The vanishing arc lies between lbnd and rbnd; llbnd and rrbnd are the
                    // neighbours that will border the new bisector.
                    Halfedge llbnd = lbnd.ELleft;
                    Halfedge rbnd = lbnd.ELright;
                    Halfedge rrbnd = rbnd.ELright;
                    Site bot = LeftReg(lbnd);
                    Site top = RightReg(rbnd);
                    // bot, top and the vanishing arc's site are the three sites equidistant from
                    // v, reported as one Delaunay triangle.
                    _output.out_triple(bot, top, RightReg(lbnd));
                    Site v = lbnd.vertex;
                    v.sitenbr = _nvertices++;
                    _output.out_vertex(v);
                    Endpoint(lbnd.ELedge, lbnd.ELpm, v);
                    Endpoint(rbnd.ELedge, rbnd.ELpm, v);
                    ELdelete(lbnd);
                    PQdelete(rbnd);
                    ELdelete(rbnd);
                    byte pm = le;
                    // The new bisector is built with bot below top; when they are swapped, pm = re
                    // keeps the halfedge on the correct side.
                    if (bot.coord.y > top.coord.y)
                    {
                        Site temp = bot;
                        bot = top;
                        top = temp;
                        pm = re;
                    }
                    Edge e = Bisect(bot, top);
                    Halfedge bisector = HEcreate(e, pm);
                    ELinsert(llbnd, bisector);
                    // v is where the new edge starts; re - pm picks the end opposite the
                    // halfedge's own side.
                    Endpoint(e, (byte)(re - pm), v);
                    Site p = Intersect(llbnd, bisector);
                    if (p != null)
                    {
                        PQdelete(llbnd);
                        PQinsert(llbnd, p, Dist(p, bot));
                    }
                    p = Intersect(bisector, rrbnd);
                    if (p != null)
                    {
                        PQinsert(bisector, p, Dist(p, bot));
                    }
                }
                else
                {
                    break;
                }
            }

            // The edges still open are unbounded.
            for (Halfedge lbnd = _ELleftend.ELright; lbnd != _ELrightend; lbnd = lbnd.ELright)
            {
                // Missing ends reach out_ep as null, and an edge whose two halfedges both remain
                // is reported once for each.
                _output.out_ep(lbnd.ELedge);
            }
        }

        /// <summary>
        /// Builds the perpendicular bisector dx*x + dy*y = s1·d + |d|²/2, divided through by the
        /// larger of |dx| and |dy| so that a or b is exactly 1. Example: s1 = (0, 0) and s2 = (2,
        /// 0) give c = 2, then a = 1, b = 0, c = 1, the line x = 1.
        /// </summary>
        private Edge Bisect(Site s1, Site s2)
        {
            Edge e = new Edge();
            e.reg[0] = s1;
            e.reg[1] = s2;
            double dx = s2.coord.x - s1.coord.x;
            double dy = s2.coord.y - s1.coord.y;
            e.c = s1.coord.x * dx + s1.coord.y * dy + (dx * dx + dy * dy) * 0.5;
            // Dividing by the larger difference avoids a near-zero divisor. RightOf relies on a
            // being exactly 1.0 to tell the two forms apart.
            if (Math.Abs(dx) > Math.Abs(dy))
            {
                e.a = 1.0;
                e.b = dy / dx;
                e.c /= dx;
            }
            else
            {
                e.b = 1.0;
                e.a = dx / dy;
                e.c /= dy;
            }
            e.edgenbr = _nedges++;
            _output.out_bisector(e);
            return e;
        }

        /// <summary>
        /// Where the bisectors of two neighbouring halfedges meet above the sweep, or null.
        /// </summary>
        private static Site Intersect(Halfedge el1, Halfedge el2)
        {
            Edge e1 = el1.ELedge;
            Edge e2 = el2.ELedge;
            // Halfedges sharing their upper site cannot meet in a new vertex, and sentinels have
            // no edge.
            if (e1 == null || e2 == null || e1.reg[1] == e2.reg[1])
            {
                return null;
            }
            double d = e1.a * e2.b - e1.b * e2.a;
            if (IsZero(d))
            {
                return null;
            }
            // Cramer's rule on the two line equations.
            double xint = (e1.c * e2.b - e2.c * e1.b) / d;
            double yint = (e2.c * e1.a - e1.c * e2.a) / d;

            Halfedge el;
            Edge e;
            // The side test uses the edge whose upper site comes first in sweep order; a crossing
            // on the side its halfedge does not trace is not a vertex of this beach line.
            if (e1.reg[1].CompareTo(e2.reg[1]) < 0)
            {
                el = el1;
                e = e1;
            }
            else
            {
                el = el2;
                e = e2;
            }
            bool rightOfSite = xint >= e.reg[1].coord.x;
            if ((rightOfSite && el.ELpm == le) || (!rightOfSite && el.ELpm == re))
            {
                return null;
            }
            return new Site(new Point(xint, yint), -1);
        }

        /// <summary>
        /// Whether p lies to the right of the halfedge's arc boundary.
        /// </summary>
        private static bool RightOf(Halfedge el, Point p)
        {
            Edge e = el.ELedge;
            Site topsite = e.reg[1];
            // When p's side of the upper site already decides it, a left halfedge with p to the
            // right or a right halfedge with p to the left, no geometry is needed.
            bool rightOfSite = p.x > topsite.coord.x;
            if (rightOfSite && el.ELpm == le) return true;
            if (!rightOfSite && el.ELpm == re) return false;

            bool above;
            // For edges with a = 1, the sign of b and p's side often give a quick answer; only
            // otherwise is the exact quadratic comparison made.
            if (e.a == 1.0)
            {
                double dyp = p.y - topsite.coord.y;
                double dxp = p.x - topsite.coord.x;
                bool fast = false;
                if ((!rightOfSite && e.b < 0.0) || (rightOfSite && e.b >= 0.0))
                {
                    above = dyp >= e.b * dxp;
                    fast = above;
                }
                else
                {
                    above = p.x + p.y * e.b > e.c;
                    if (e.b < 0.0) above = !above;
                    if (!above) fast = true;
                }
                if (!fast)
                {
                    double dxs = topsite.coord.x - e.reg[0].coord.x;
                    above = e.b * (dxp * dxp - dyp * dyp) < dxs * dyp * (1.0 + 2.0 * dxp / dxs + e.b * e.b);
                    if (e.b < 0.0) above = !above;
                }
            }
            else
            {
                // For edges with b = 1, (p.x, yl) is the bisector's point in p's column, and p
                // counts as above when its vertical distance to that point exceeds that point's
                // distance to the upper site.
                double yl = e.c - e.a * p.x;
                double t1 = p.y - yl;
                double t2 = p.x - topsite.coord.x;
                double t3 = yl - topsite.coord.y;
                above = t1 * t1 > t2 * t2 + t3 * t3;
            }
            // A right halfedge inverts the answer.
            return el.ELpm == le ? above : !above;
        }

        /// <summary>
        /// Records s as end lr, and reports the edge once both ends are known; re - lr is the other
        /// end, 1 for 0 and 0 for 1.
        /// </summary>
        private void Endpoint(Edge e, byte lr, Site s)
        {
            e.ep[lr] = s;
            if (e.ep[re - lr] != null)
            {
                _output.out_ep(e);
            }
        }

        private static double Dist(Site s, Site t)
        {
            double dx = s.coord.x - t.coord.x;
            double dy = s.coord.y - t.coord.y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        #endregion

        #region Edge list

        private void ELinitialize()
        {
            // The two edgeless sentinels hold the first and last buckets for the whole run, so an
            // outward bucket search always finds a halfedge.
            _ELhashsize = 2 * _sqrtNsites;
            _ELhash = new Halfedge[_ELhashsize];
            _ELleftend = HEcreate(null, 0);
            _ELrightend = HEcreate(null, 0);
            _ELleftend.ELright = _ELrightend;
            _ELrightend.ELleft = _ELleftend;
            _ELhash[0] = _ELleftend;
            _ELhash[_ELhashsize - 1] = _ELrightend;
        }

        private static Halfedge HEcreate(Edge e, byte pm)
        {
            Halfedge he = new Halfedge();
            he.ELedge = e;
            he.ELpm = pm;
            return he;
        }

        private static void ELinsert(Halfedge lb, Halfedge newHe)
        {
            newHe.ELleft = lb;
            newHe.ELright = lb.ELright;
            lb.ELright.ELleft = newHe;
            lb.ELright = newHe;
        }

        private static void ELdelete(Halfedge he)
        {
            he.ELleft.ELright = he.ELright;
            he.ELright.ELleft = he.ELleft;
            // The hash is not searched here; ELgethash clears a stale entry the next time its
            // bucket is read.
            he.ELedge = DELETED;
        }

        private Halfedge ELgethash(int b)
        {
            if (b < 0 || b >= _ELhashsize)
            {
                return null;
            }
            Halfedge he = _ELhash[b];
            if (he != null && he.ELedge == DELETED)
            {
                _ELhash[b] = null;
                return null;
            }
            return he;
        }

        /// <summary>
        /// The halfedge just left of p on the beach line.
        /// </summary>
        private Halfedge ELleftbnd(Point p)
        {
            // Example: _xmin 0, _deltax 100 and 20 buckets put x = 35 in bucket 7.
            int bucket = (int)((p.x - _xmin) / _deltax * _ELhashsize);
            if (bucket < 0) bucket = 0;
            if (bucket >= _ELhashsize) bucket = _ELhashsize - 1;
            Halfedge he = ELgethash(bucket);
            // Searches alternately left and right of the bucket, and the sentinels at both ends
            // stop the search.
            for (int i = 1; he == null; i++)
            {
                if ((he = ELgethash(bucket - i)) != null) break;
                he = ELgethash(bucket + i);
            }
            // The cached halfedge is only a starting point. The walk goes right while p is right
            // of the next halfedge, or left until p is right of one, ending at the last halfedge
            // left of p.
            if (he == _ELleftend || (he != _ELrightend && RightOf(he, p)))
            {
                do
                {
                    he = he.ELright;
                } while (he != _ELrightend && RightOf(he, p));
                he = he.ELleft;
            }
            else
            {
                do
                {
                    he = he.ELleft;
                } while (he != _ELleftend && !RightOf(he, p));
            }
            // The result is cached for later lookups, except in the end buckets, which keep their
            // sentinels.
            if (bucket > 0 && bucket < _ELhashsize - 1)
            {
                _ELhash[bucket] = he;
            }
            return he;
        }

        private Site LeftReg(Halfedge he)
        {
            // Sentinels have no edge, and the region beyond them is the bottom site.
            if (he.ELedge == null) return _bottomsite;
            return he.ELpm == le ? he.ELedge.reg[le] : he.ELedge.reg[re];
        }

        private Site RightReg(Halfedge he)
        {
            if (he.ELedge == null) return _bottomsite;
            // A left halfedge has reg[re] on its right, a right halfedge reg[le].
            return he.ELpm == le ? he.ELedge.reg[re] : he.ELedge.reg[le];
        }

        #endregion

        #region Priority queue of circle events

        private void PQinitialize()
        {
            _PQcount = 0;
            _PQmin = 0;
            // Each bucket starts with a dummy head Halfedge, so insert and delete need no case for
            // an empty bucket.
            _PQhashsize = 4 * _sqrtNsites;
            _PQhash = new Halfedge[_PQhashsize];
            for (int i = 0; i < _PQhashsize; i++)
            {
                _PQhash[i] = new Halfedge();
            }
        }

        private int PQbucket(Halfedge he)
        {
            // Buckets by ystar over the sites' y range, clamping values outside it to the end
            // buckets. _PQmin drops whenever a lower bucket is used, so PQ_min never skips an
            // event.
            int bucket = (int)((he.ystar - _ymin) / _deltay * _PQhashsize);
            if (bucket < 0) bucket = 0;
            if (bucket >= _PQhashsize) bucket = _PQhashsize - 1;
            if (bucket < _PQmin) _PQmin = bucket;
            return bucket;
        }

        private void PQinsert(Halfedge he, Site v, double offset)
        {
            he.vertex = v;
            // ystar is the vertex y plus the circle's radius, the sweep position at which the
            // event fires.
            he.ystar = v.coord.y + offset;
            Halfedge last = _PQhash[PQbucket(he)];
            Halfedge next;
            // Each bucket stays sorted by ystar, then by vertex x.
            while ((next = last.PQnext) != null
                && (he.ystar > next.ystar || (he.ystar == next.ystar && v.coord.x > next.vertex.coord.x)))
            {
                last = next;
            }
            he.PQnext = last.PQnext;
            last.PQnext = he;
            _PQcount++;
        }

        private void PQdelete(Halfedge he)
        {
            // A null vertex means the halfedge is not queued, so the call does nothing; it is
            // cleared after removal for the same reason.
            if (he.vertex != null)
            {
                Halfedge last = _PQhash[PQbucket(he)];
                while (last.PQnext != he)
                {
                    last = last.PQnext;
                }
                last.PQnext = he.PQnext;
                _PQcount--;
                he.vertex = null;
            }
        }

        private Point PQ_min()
        {
            // Moves _PQmin past empty buckets. Sweep calls this only while _PQcount is positive,
            // so a non-empty bucket is found.
            while (_PQhash[_PQmin].PQnext == null)
            {
                _PQmin++;
            }
            Halfedge first = _PQhash[_PQmin].PQnext;
            // Gives the vertex x with ystar rather than the vertex y, because events are ordered
            // by ystar.
            return new Point(first.vertex.coord.x, first.ystar);
        }

        private Halfedge PQextractmin()
        {
            // Takes the head of the lowest bucket, so PQ_min must have run first to move _PQmin
            // onto it. The removed halfedge keeps its vertex, which Sweep reads next.
            Halfedge curr = _PQhash[_PQmin].PQnext;
            _PQhash[_PQmin].PQnext = curr.PQnext;
            _PQcount--;
            return curr;
        }

        #endregion
    }
}
