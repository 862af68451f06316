/*
 * Point and polyline containment tests against a polygon given as a ring of vertices, used to cut
 * id lists to the delineation boundary.
 */
using System.Collections.Generic;
using LANNOLOR.Amelia.SharedComponents;
using GeoAPI.Geometries;
using ThinkGeo.MapSuite.Core;


namespace LANNOLOR.Amelia.Tools.DelineationEngine
{
    class NetworkUtil
    {
        /// <summary>
        /// Check if point in polygon
        /// </summary>
        /// <param name="polygon"></param>
        /// <param name="testPoint"></param>
        /// <returns></returns>
        public static bool IsPointInPolygon(List<Point2D> polygon, Point2D testPoint)
        {
            // Even-odd ray casting: each edge from j to i that crosses the horizontal through the
            // point toggles the result if the crossing lies left of the point. For the square
            // (0,0), (10,0), (10,10), (0,10) and the point (5,5), only the crossing at x = 0 lies
            // left, so the result is true. An empty ring gives false.
            bool result = false;
            int j = polygon.Count - 1;
            for (int i = 0; i < polygon.Count; i++)
            {
                if (polygon[i].Y < testPoint.Y && polygon[j].Y >= testPoint.Y || polygon[j].Y < testPoint.Y && polygon[i].Y >= testPoint.Y)
                {
                    if (polygon[i].X + (testPoint.Y - polygon[i].Y) / (polygon[j].Y - polygon[i].Y) * (polygon[j].X - polygon[i].X) < testPoint.X)
                    {
                        result = !result;
                    }
                }
                j = i;
            }
            return result;
        }
        /// <summary>
        /// Check if link in polygon 
        /// </summary>
        /// <param name="poly"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public static bool IsLineInPolygon(List<Point2D> poly, List<Point2D> line)
        {
            // True as soon as one vertex is inside; an empty line gives false.
            foreach (var point in line)
            {
                if (IsPointInPolygon(poly, point))
                    return true;
            }
            return false;

        }
    }	
}
