// Stand-in for LANNOLOR.CBS.Data, the host's geometry data objects: multipolygons of polygons of
// rings of points.
using System.Collections.Generic;

namespace LANNOLOR.CBS.Data
{
    public class Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class CbsLinearRing
    {
        public List<Point> Points { get; } = new List<Point>();
    }

    public class CbsPolygon
    {
        public CbsLinearRing OuterRing { get; set; } = new CbsLinearRing();
        public List<CbsLinearRing> InnerRings { get; } = new List<CbsLinearRing>();
    }

    public class CbsMultiPolygon
    {
        public List<CbsPolygon> Polygons { get; } = new List<CbsPolygon>();
    }
}
