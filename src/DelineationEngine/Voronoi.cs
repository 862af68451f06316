using System;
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

    public class Site : IComparable
    {
        public Point coord;
        public int sitenbr;
        public int segmentIndex;

        /// <summary>
        /// Orders sites by y and then by x, which is the sweep order used when sorting sites.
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

        /// <summary>
        /// segmentIndex ties a site to the input line it came from; -1 means it did not come from a
        /// line.
        /// </summary>
        public Site(Point point, int lineNum)
        {
            coord = point;
            sitenbr = -1;
            segmentIndex = lineNum;
        }

    }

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

        public PolyLine(params double[] coords)
        {
            // The length can never be negative, so only odd counts are rejected. For example, six
            // values give three points.
            if (coords.Length % 2 != 0 ||
                coords.Length < 0)
            {
                throw new ArgumentException(
                    "Number of coordinates must be even and greater than or equal to zero.");
            }
            points = new Point[(int)(coords.Length / 2)];
            for (int i = 0; i < points.Length; i++)
            {
                points[i].x = coords[2 * i];
                points[i].y = coords[2 * i + 1];
            }
        }
    }

    /// <summary>
    /// Output sink that ignores every event.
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
    /// Writes the diagram as text lines; triangulate mode prints only triples, and the other mode
    /// prints everything else.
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
}
