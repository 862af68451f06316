// Stand-in for ThinkGeo MapSuite's shapes (ThinkGeo.MapSuite.Core): polygons of rings of vertexes,
// read from and written to WKB through NetTopologySuite.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace ThinkGeo.MapSuite.Core
{
    public struct Vertex
    {
        public Vertex(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    /// <summary>
    /// ThinkGeo's RectangleShape is also built from these two corners, but it offers much more,
    /// such as Width and Height; this stub keeps only the corners.
    /// </summary>
    public class RectangleShape
    {
        public RectangleShape(Vertex lowerLeftPoint, Vertex upperRightPoint)
        {
            LowerLeftPoint = lowerLeftPoint;
            UpperRightPoint = upperRightPoint;
        }

        public Vertex LowerLeftPoint { get; }
        public Vertex UpperRightPoint { get; }
    }

    public class RingShape
    {
        public Collection<Vertex> Vertices { get; } = new Collection<Vertex>();

        internal LinearRing ToLinearRing(GeometryFactory factory)
        {
            var coordinates = Vertices.Select(v => new Coordinate(v.X, v.Y)).ToList();
            if (!coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
                coordinates.Add(coordinates[0].Copy());
            return factory.CreateLinearRing(coordinates.ToArray());
        }

        internal static RingShape FromLineString(LineString ring)
        {
            var shape = new RingShape();
            foreach (var c in ring.Coordinates)
                shape.Vertices.Add(new Vertex(c.X, c.Y));
            return shape;
        }
    }

    public class PolygonShape
    {
        public PolygonShape()
        {
            OuterRing = new RingShape();
        }

        /// <summary>Reads a polygon from WKB; throws when wellKnownBinary is null.</summary>
        public PolygonShape(byte[] wellKnownBinary)
        {
            if (wellKnownBinary == null)
                throw new ArgumentNullException("wellKnownBinary");
            var polygon = (Polygon)new WKBReader().Read(wellKnownBinary);
            OuterRing = RingShape.FromLineString(polygon.ExteriorRing);
            foreach (var hole in polygon.InteriorRings)
                InnerRings.Add(RingShape.FromLineString(hole));
        }

        public RingShape OuterRing { get; set; }
        public Collection<RingShape> InnerRings { get; } = new Collection<RingShape>();

        public RectangleShape GetBoundingBox()
        {
            return new RectangleShape(
                new Vertex(OuterRing.Vertices.Min(v => v.X), OuterRing.Vertices.Min(v => v.Y)),
                new Vertex(OuterRing.Vertices.Max(v => v.X), OuterRing.Vertices.Max(v => v.Y)));
        }

        public byte[] GetWellKnownBinary()
        {
            return new WKBWriter().Write(ToPolygon());
        }

        public string GetWellKnownText()
        {
            return ToPolygon().AsText();
        }

        private Polygon ToPolygon()
        {
            var factory = GeometryFactory.Default;
            return factory.CreatePolygon(OuterRing.ToLinearRing(factory),
                InnerRings.Select(r => r.ToLinearRing(factory)).ToArray());
        }
    }

    public class MultipolygonShape
    {
        public Collection<PolygonShape> Polygons { get; } = new Collection<PolygonShape>();
    }
}
