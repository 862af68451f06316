/*
 * Tests the Voronoi engine directly: cells for cocircular and for general points clipped to a
 * window, cells around lines and polylines, refusal of a small BoundDistance, the text
 * OutputConsole writes and the drawing of OutputPolygons. Cells are turned into NetTopologySuite
 * polygons through ToNts, so areas, containment and equality can be checked with that library.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using LANNOLOR.Amelia.Tools.DelineationEngine;
using NetTopologySuite.Geometries;
using Xunit;
using Point = LANNOLOR.Amelia.Tools.DelineationEngine.Point;
using Polygon = LANNOLOR.Amelia.Tools.DelineationEngine.Polygon;
using Rectangle = LANNOLOR.Amelia.Tools.DelineationEngine.Rectangle;

namespace CatchmentDelineationEngine.Tests
{
    public class VoronoiTests
    {
        internal static NetTopologySuite.Geometries.Polygon ToNts(Polygon polygon)
        {
            // NetTopologySuite builds a polygon only from a closed ring, so this relies on
            // polygon.points repeating its first point at the end.
            return GeometryFactory.Default.CreatePolygon(polygon.points.Select(p => new Coordinate(p.X, p.Y)).ToArray());
        }

        private static Rectangle Window(double x0, double y0, double x1, double y1)
        {
            // points[0] holds the lower-left corner and points[1] the upper-right one.
            var window = new Rectangle();
            window.points[0] = new Point(x0, y0);
            window.points[1] = new Point(x1, y1);
            return window;
        }

        [Fact]
        public void CocircularCornersGiveFourSquares()
        {
            // The four points are the window's corners, so they are cocircular.
            var voronoi = new Voronoi
            {
                Points = new[] { new Point(1000, 1000), new Point(3000, 1000), new Point(1000, 3000), new Point(3000, 3000) },
                ClippingWindow = Window(1000, 1000, 3000, 3000),
                BoundDistance = 4000
            };
            var cells = voronoi.GetVoronoiPolygons().Select(ToNts).ToList();
            Assert.Equal(4, cells.Count);
            foreach (var corner in voronoi.Points)
            {
                // Each corner's cell is the 1000 by 1000 quarter touching it; a corner at 3000
                // maps to the quarter starting at 2000.
                double x = corner.x == 1000 ? 1000 : 2000, y = corner.y == 1000 ? 1000 : 2000;
                var square = GeometryFactory.Default.ToGeometry(new Envelope(x, x + 1000, y, y + 1000));
                Assert.Single(cells, c => c.SymmetricDifference(square).Area < 1e-6);
            }
        }

        [Fact]
        public void GeneralPointsTileTheWindowAndRepeatsAreDropped()
        {
            // The repeated point is dropped: its site would coincide with the first one's.
            var points = new[] { new Point(120, 340), new Point(870, 150), new Point(510, 520), new Point(220, 910), new Point(760, 830), new Point(510, 520) };
            var voronoi = new Voronoi { Points = points, ClippingWindow = Window(0, 0, 1000, 1000), BoundDistance = 2000 };
            var cells = voronoi.GetVoronoiPolygons().Select(ToNts).ToList();
            // The six points include one repeat, so only five cells are expected.
            Assert.Equal(5, cells.Count);
            foreach (var p in points)
                Assert.Single(cells, c => c.Contains(new NetTopologySuite.Geometries.Point(p.x, p.y)));
            // The cells tile the 1000 by 1000 window, an area of 1,000,000 checked to six decimal
            // places.
            Assert.Equal(1000000, cells.Sum(c => c.Area), 6);
        }
    
        [Fact]
        public void EachLineAndPolylineGetsOneCell()
        {
            var lines = new[] { new Line(0, 0, 1000, 0), new Line(0, 400, 1000, 400) };
            var polylines = new[] { new PolyLine(0, 800, 500, 1100, 1000, 800) };
            // Two lines and one polyline give three cells. The polyline's middle vertex (500 1100)
            // is the point its cell must cover.
            var cells = new Voronoi().GetVoronoiDiagram(lines, polylines, 15000).Select(ToNts).ToList();
            Assert.Equal(3, cells.Count);
            var midpoints = new[] { new Coordinate(500, 0), new Coordinate(500, 400), new Coordinate(500, 1100) };
            foreach (var m in midpoints)
                Assert.Single(cells, c => c.Covers(new NetTopologySuite.Geometries.Point(m)));
        }

        [Fact]
        public void TooSmallBoundDistanceIsRefused()
        {
            var voronoi = new Voronoi
            {
                Points = new[] { new Point(0, 0), new Point(5000, 300), new Point(2500, 4000), new Point(2000, 2000) },
                BoundDistance = 100
            };
            // The points spread 5000 units wide, far beyond a BoundDistance of 100, and the
            // expected message names BoundDistance.
            var e = Assert.Throws<Exception>(() => voronoi.GetVoronoiPolygons());
            Assert.Contains("try to decrease BoundDistance", e.Message);
        }

        private static string[] ConsoleLines(Voronoi voronoi, bool triangulate)
        {
            var writer = new StringWriter();
            var console = Console.Out;
            // OutputConsole writes to Console.Out, so it is captured here. The finally block puts
            // the old writer back even when Compute throws.
            Console.SetOut(writer);
            try
            {
                voronoi.Compute(new OutputConsole(), triangulate);
            }
            finally
            {
                Console.SetOut(console);
            }
            return writer.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void OutputConsolePrintsTrianglesOrDiagram()
        {
            var voronoi = new Voronoi { Points = new[] { new Point(0, 0), new Point(2, 0), new Point(0, 2), new Point(2, 2) } };
            // The corners are cocircular, so either diagonal makes a Delaunay triangulation.
            var triangles = string.Join(",", ConsoleLines(voronoi, true).Select(l => string.Join(" ", l.Split(' ').OrderBy(n => n))).OrderBy(l => l));
            Assert.Contains(triangles, new[] { "0 1 2,1 2 3", "0 1 3,0 2 3" });

            var diagram = ConsoleLines(voronoi, false);
            // "s" lines list the sites in input order. Both "v" lines are the square's centre, (1
            // 1).
            Assert.Equal(new[] { "s 0 0", "s 2 0", "s 0 2", "s 2 2" }, diagram.Where(l => l.StartsWith("s ")));
            Assert.Equal(new[] { "v 1 1", "v 1 1" }, diagram.Where(l => l.StartsWith("v ")));
            // The zero-length edge 3 joins the two vertexes; the four others are unbounded.
            Assert.Contains("e 3 1 0", diagram);
            // Exactly four edges carry -1, which marks a missing end.
            Assert.Equal(4, diagram.Count(l => l.StartsWith("e ") && l.Contains("-1")));
        }

        [Fact]
        public void DrawEdgesAndVertexesDrawsOnGraphics()
        {
            // Each site's sitenbr is set by hand to its index in the list.
            var sites = new ArrayList { new Site(new Point(0, 100), 0), new Site(new Point(100, 0), 1) };
            ((Site)sites[0]).sitenbr = 0;
            ((Site)sites[1]).sitenbr = 1;
            var output = new OutputPolygons();
            output.Initialize(false, sites);
            // These two sites serve as the Voronoi vertexes (10 10) and (90 90), which the edge
            // below joins.
            var v0 = new Site(new Point(10, 10), -1) { sitenbr = 0 };
            var v1 = new Site(new Point(90, 90), -1) { sitenbr = 1 };
            output.out_vertex(v0);
            output.out_vertex(v1);
            var edge = new Edge();
            edge.reg[0] = (Site)sites[0];
            edge.reg[1] = (Site)sites[1];
            edge.ep[0] = v0;
            edge.ep[1] = v1;
            // out_ep records the edge between the two sites, ending at v0 and v1.
            output.out_ep(edge);
            using (var bitmap = new Bitmap(100, 100))
            using (var g = Graphics.FromImage(bitmap))
            {
                output.DrawEdgesAndVertexes(g);
                // (30 30) lies on the segment from (10 10) to (90 90), so it is expected in the
                // edge colour.
                Assert.Equal(Color.Yellow.ToArgb(), bitmap.GetPixel(30, 30).ToArgb());
                // (12 8) is near vertex (10 10) but off the edge, so the vertex mark is expected
                // to be drawn wider than one pixel.
                Assert.Equal(Color.LightBlue.ToArgb(), bitmap.GetPixel(12, 8).ToArgb());
            }
        }
    }
}
