// Stand-in for GeoAPI.Geometries: the IGeometry interface, implemented over a NetTopologySuite
// geometry.
namespace GeoAPI.Geometries
{
    /// <summary>
    /// GeoAPI's IGeometry declares many more members, such as Area and Union; this stub declares
    /// only these four.
    /// </summary>
    public interface IGeometry
    {
        bool Within(IGeometry g);
        bool Intersects(IGeometry g);
        IGeometry Difference(IGeometry other);
        string AsText();
    }

    public class NtsGeometry : IGeometry
    {
        public NtsGeometry(NetTopologySuite.Geometries.Geometry geometry)
        {
            Geometry = geometry;
        }

        public NetTopologySuite.Geometries.Geometry Geometry { get; }

        public bool Within(IGeometry g) { return Geometry.Within(((NtsGeometry)g).Geometry); }
        public bool Intersects(IGeometry g) { return Geometry.Intersects(((NtsGeometry)g).Geometry); }
        public IGeometry Difference(IGeometry other) { return new NtsGeometry(Geometry.Difference(((NtsGeometry)other).Geometry)); }
        public string AsText() { return Geometry.AsText(); }
    }
}
