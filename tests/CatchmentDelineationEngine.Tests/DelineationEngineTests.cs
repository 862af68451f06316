using System.Linq;
using System.Resources;
using GeoAPI.Geometries;
using LANNOLOR.Amelia.DataModule;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.SharedComponents.Constants;
using LANNOLOR.Amelia.Tools.DelineationEngine;
using LANNOLOR.CBS.Data;
using Microsoft.Practices.CompositeUI;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Xunit;

namespace CatchmentDelineationEngine.Tests
{
    public class DelineationEngineTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with empty tables and
        /// no highlights.
        /// </summary>
        private readonly DataTableContainer _data = new DataTableContainer();
        private readonly MapViewStandIn _map = new MapViewStandIn();

        private void Add(string table, string muid, string wkt)
        {
            _data.Add(table, muid, wkt);
        }

        private void AddSquareCornerNodes()
        {
            // The four nodes are the corners of a 2000 by 2000 square, whose area of 4,000,000 is
            // well above the 50,000 minimum that GetBoundingBox applies.
            Add("msm_Node", "N1", "POINT (0 0)");
            Add("msm_Node", "N2", "POINT (2000 0)");
            Add("msm_Node", "N3", "POINT (0 2000)");
            Add("msm_Node", "N4", "POINT (2000 2000)");
            // One catchment lies inside the square, one crosses its east edge at x 2000 and one
            // lies wholly outside it.
            Add("msm_Catchment", "Inside", "POLYGON ((500 500, 800 500, 800 800, 500 800, 500 500))");
            Add("msm_Catchment", "Crossing", "POLYGON ((1800 800, 2500 800, 2500 1200, 1800 1200, 1800 800))");
            Add("msm_Catchment", "Outside", "POLYGON ((3000 0, 3500 0, 3500 500, 3000 500, 3000 0))");
        }

        /// <summary>Registers the stand-in services and runs the tool, as the host example does.</summary>
        private DelineationParameters Process(int delineationType, int areaType, bool preview)
        {
            var workItem = new WorkItem();
            workItem.Services.Add<IDataTableContainer>(_data);
            workItem.Services.Add<IMapViewAccessor>(_map);
            workItem.Services.Add<IMapViewLayers>(_map);
            var param = new DelineationParameters
            {
                delineationType = delineationType,
                areatype = areaType,
                DelinationNodeTable = Layers.Nodes,
                DelinationLinkTable = Layers.Links
            };
            // null stands where the host passes the network file path.
            new DelineationEngine(workItem).Process(null, param, preview, false);
            return param;
        }

        private Geometry Catchment(string muid)
        {
            return ((NtsGeometry)((IMUGeomTable)_data["msm_Catchment"]).GetGeometryEx(muid)).Geometry;
        }

        private static Geometry Rectangle(double x0, double y0, double x1, double y1)
        {
            // Envelope takes x1, x2, y1, y2, so the corner arguments are reordered here.
            return GeometryFactory.Default.ToGeometry(new Envelope(x0, x1, y0, y1));
        }

        [Fact]
        public void AroundNodesTilesTheSquareAndEditsExistingCatchments()
        {
            AddSquareCornerNodes();
            // Four corner nodes give four cells, split at x 1000 and y 1000.
            Assert.Equal(4, Process(1, 1, false).DelineatedCatchments);

            var muids = _data["msm_Catchment"].GetMUIDs();
            // After the edit, "Inside" is gone and the kept rows come first. "Crossing" is cut
            // back to the part outside the square, from x 2000 to 2500, "Outside" is unchanged,
            // and the four new cells follow.
            Assert.Equal(new[] { "Crossing", "Outside" }, muids.Take(2));
            Assert.True(Catchment("Crossing").EqualsTopologically(Rectangle(2000, 800, 2500, 1200)));
            Assert.True(Catchment("Outside").EqualsTopologically(Rectangle(3000, 0, 3500, 500)));
            var cells = muids.Skip(2).Select(Catchment).ToList();
            Assert.Equal(4, cells.Count);
            foreach (var x in new[] { 0, 1000 })
                foreach (var y in new[] { 0, 1000 })
                    Assert.Single(cells, c => c.SymmetricDifference(Rectangle(x, y, x + 1000, y + 1000)).Area < 1e-6);
        }

        [Fact]
        public void PreviewHighlightsAndLeavesCatchments()
        {
            AddSquareCornerNodes();
            Assert.Equal(4, Process(1, 1, true).DelineatedCatchments);

            // In preview the catchment rows and the shape of "Crossing" stay as they were loaded.
            Assert.Equal(new[] { "Inside", "Crossing", "Outside" }, _data["msm_Catchment"].GetMUIDs());
            Assert.True(Catchment("Crossing").EqualsTopologically(Rectangle(1800, 800, 2500, 1200)));
            Assert.Equal(4, _map.HighlightedShapes.Count);
            // The four highlighted shapes together cover the 4,000,000 square, checked to three
            // decimal places.
            Assert.Equal(4000000, _map.HighlightedShapes.Sum(s => new WKBReader().Read(s.GetWellKnownBinary()).Area), 3);
        }

        [Fact]
        public void AroundLinksGivesOneCatchmentForEachLink()
        {
            Add("msm_Link", "L1", "LINESTRING (0 0, 1000 0)");
            Add("msm_Link", "L2", "LINESTRING (1000 0, 1000 1000)");
            Add("msm_Link", "L3", "LINESTRING (1000 1000, 0 1000)");
            // Three links give three new catchments.
            Assert.Equal(3, Process(2, 1, false).DelineatedCatchments);

            var cells = _data["msm_Catchment"].GetMUIDs().Select(Catchment).ToList();
            var midpoints = new[] { new Coordinate(500, 0), new Coordinate(1000, 500), new Coordinate(500, 1000) };
            foreach (var cell in cells)
                Assert.Single(midpoints, m => cell.Covers(new NetTopologySuite.Geometries.Point(m)));
            foreach (var m in midpoints)
                Assert.Single(cells, c => c.Covers(new NetTopologySuite.Geometries.Point(m)));
        }

        [Fact]
        public void EmptyMuidsAreSkippedAroundNodesAndLinks()
        {
            Add("msm_Node", "SW", "POINT (-1000 -1000)");
            Add("msm_Node", "SE", "POINT (1000 -1000)");
            Add("msm_Node", "NW", "POINT (-1000 1000)");
            Add("msm_Node", "NE", "POINT (1000 1000)");
            // This node has an empty muid; it lies inside the square from -1000 to 1000, yet the
            // count stays 4.
            Add("msm_Node", "", "POINT (500 500)");
            Assert.Equal(4, Process(1, 1, true).DelineatedCatchments);

            // The nodes loaded above stay in msm_Node, since preview left the tables alone, but
            // this second run delineates around links.
            Add("msm_Link", "L1", "LINESTRING (5000 5000, 6000 5000)");
            Add("msm_Link", "L2", "LINESTRING (6000 5000, 6000 6000)");
            Add("msm_Link", "", "LINESTRING (5500 5500, 5600 5600)");
            // Of the three links, only L1 and L2 count; the one with an empty muid adds no
            // catchment.
            Assert.Equal(2, Process(2, 1, true).DelineatedCatchments);
        }

        [Fact]
        public void OtherAreaTypeTakesOnlyNodesInsideTheBoundary()
        {
            // NetworkUtil's half-open test leaves out a node on the boundary's lower or left side.
            Add("msm_Node", "Corner", "POINT (0 0)");
            Add("msm_Node", "Top", "POINT (2000 2000)");
            Add("msm_Node", "A", "POINT (600 700)");
            Add("msm_Node", "B", "POINT (1400 1300)");
            // The nodes' rectangle runs from (0 0) to (2000 2000). "Corner" sits on its lower-left
            // corner and is left out, while "Top" at the upper-right corner is taken, so Top, A
            // and B give 3.
            Assert.Equal(3, Process(1, 2, false).DelineatedCatchments);

            var cells = _data["msm_Catchment"].GetMUIDs().Select(Catchment).ToList();
            // The three cells still tile the whole 4,000,000 rectangle.
            Assert.Equal(4000000, cells.Sum(c => c.Area), 3);
            // The cell that covers (0 0) must also cover A at (600 700).
            Assert.Single(cells, c => c.Covers(new NetTopologySuite.Geometries.Point(0, 0)) && c.Covers(new NetTopologySuite.Geometries.Point(600, 700)));
        }

        [Fact]
        public void ConvertCbsMultipolygonKeepsRingsAndSkipsBrokenPolygons()
        {
            var withHole = new CbsPolygon();
            // The rings are given closed, with the first point repeated. The converted vertices
            // must match them in the same order, closing point included.
            withHole.OuterRing.Points.AddRange(new[] { new LANNOLOR.CBS.Data.Point(0, 0), new LANNOLOR.CBS.Data.Point(10, 0), new LANNOLOR.CBS.Data.Point(10, 10), new LANNOLOR.CBS.Data.Point(0, 0) });
            var hole = new CbsLinearRing();
            hole.Points.AddRange(new[] { new LANNOLOR.CBS.Data.Point(2, 1), new LANNOLOR.CBS.Data.Point(8, 1), new LANNOLOR.CBS.Data.Point(8, 7), new LANNOLOR.CBS.Data.Point(2, 1) });
            withHole.InnerRings.Add(hole);
            var multipolygon = new CbsMultiPolygon();
            // With a null outer ring this polygon is still expected in the result, as an entry
            // with no vertices.
            multipolygon.Polygons.Add(new CbsPolygon { OuterRing = null });
            multipolygon.Polygons.Add(withHole);

            var shape = BaseTool.ConvertCbsMultipolygonShapeToThinkGeoShape(multipolygon);
            Assert.Equal(2, shape.Polygons.Count);
            Assert.Empty(shape.Polygons[0].OuterRing.Vertices);
            var converted = shape.Polygons[1];
            Assert.Equal(withHole.OuterRing.Points.Select(p => p.X + "," + p.Y), converted.OuterRing.Vertices.Select(v => v.X + "," + v.Y));
            Assert.Equal(hole.Points.Select(p => p.X + "," + p.Y), converted.InnerRings.Single().Vertices.Select(v => v.X + "," + v.Y));
        }

        [Fact]
        public void AreaTooSmallMessageIsInTheEmbeddedResources()
        {
            // The resource base name is under the CatchmentDelineationEngine namespace, not the
            // DelineationEngine namespace of the code.
            var resources = new ResourceManager("LANNOLOR.Amelia.Tools.CatchmentDelineationEngine.Properties.Resources", typeof(BaseTool).Assembly);
            Assert.Equal("The area must be greater than 0.05 square km", resources.GetString("BaseTool_Area_too_small"));
        }
    }
}
