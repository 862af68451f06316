// Stand-in for the host's shared components (LANNOLOR.Amelia.SharedComponents): Point2D, the layer
// constants and the WKB helpers, which hand on to NetTopologySuite.
using System.Collections.Generic;
using GeoAPI.Geometries;
using NetTopologySuite.IO;

namespace LANNOLOR.Amelia.SharedComponents
{
    public class Point2D
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point2D()
        {
        }
    }

    public static class GeoAPIHelper
    {
        /// <summary>The points of the outer ring of the polygon in wkb.</summary>
        public static List<Point2D> GetPolygonPointsFromWKB(byte[] wkb)
        {
            var polygon = (NetTopologySuite.Geometries.Polygon)new WKBReader().Read(wkb);
            var points = new List<Point2D>();
            foreach (var c in polygon.ExteriorRing.Coordinates)
                points.Add(new Point2D { X = c.X, Y = c.Y });
            return points;
        }

        /// <summary>The geometry in wkb; the stand-in reads it as it is for any value of bCheck.</summary>
        public static IGeometry GetIGeometryFromWKB(byte[] wkb, bool bCheck)
        {
            return new NtsGeometry(new WKBReader().Read(wkb));
        }
    }
}

namespace LANNOLOR.Amelia.SharedComponents.Constants
{
    public enum Layers
    {
        Nodes,
        Links,
        Pipes
    }
}
