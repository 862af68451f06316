// Stand-in for the host's data module (LANNOLOR.Amelia.DataModule): the network tables, kept in
// memory as muid to NetTopologySuite geometry, behind the interfaces the tools use.
using System.Collections.Generic;
using System.Linq;
using GeoAPI.Geometries;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.SharedComponents;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace LANNOLOR.Amelia.DataModule.Interface
{
    public interface IMUTable
    {
        /// <summary>The muids in the order the rows went in.</summary>
        List<string> GetMUIDs();
        void DeleteByCommand(string muid, object parentCommand, bool recordUndo, bool refreshMap);
    }

    public interface IMUGeomTable : IMUTable
    {
        /// <summary>A point's own position, a line's or polygon's centroid.</summary>
        Point2D GetPosition(string muid);
        List<Point2D> GetGeometry(string muid);
        IGeometry GetGeometryEx(string muid);
        /// <summary>Changes nothing when muid is not in the table.</summary>
        void UpdateGeomByCommand(string muid, IGeometry geometry, object parentCommand, bool recordUndo, bool refreshMap);
        /// <summary>Adds a row with a new muid and returns that muid.</summary>
        string InsertGeomByCommand(IGeometry geometry, object parentCommand, bool recordUndo, bool refreshMap);
    }

    public interface IDataSource
    {
        /// <summary>
        /// The WKB of the rectangle around the table's features; null when the table is empty or
        /// the rectangle's area is not above 0.05 square km.
        /// </summary>
        byte[] GetBoundingBox(string tableName);
    }
}

namespace LANNOLOR.Amelia.DataModule.Interface.Services
{
    public interface IDataTableContainer
    {
        IMUTable this[string tableName] { get; }
        IDataSource DataSource { get; }
    }
}

namespace LANNOLOR.Amelia.DataModule
{
    public class MUGeomTable : IMUGeomTable
    {
        private readonly string _name;
        private readonly List<string> _muids = new List<string>();
        private readonly Dictionary<string, Geometry> _rows = new Dictionary<string, Geometry>();
        private int _lastNumber;

        public MUGeomTable(string name)
        {
            _name = name;
        }

        internal IEnumerable<Geometry> Geometries { get { return _muids.Select(m => _rows[m]); } }

        public void Add(string muid, Geometry geometry)
        {
            _muids.Add(muid);
            _rows.Add(muid, geometry);
        }

        public List<string> GetMUIDs() { return new List<string>(_muids); }

        public void DeleteByCommand(string muid, object parentCommand, bool recordUndo, bool refreshMap)
        {
            if (_rows.Remove(muid))
                _muids.Remove(muid);
        }

        public Point2D GetPosition(string muid)
        {
            var geometry = _rows[muid];
            var point = geometry as NetTopologySuite.Geometries.Point ?? geometry.Centroid;
            return new Point2D { X = point.X, Y = point.Y };
        }

        public List<Point2D> GetGeometry(string muid)
        {
            return _rows[muid].Coordinates.Select(c => new Point2D { X = c.X, Y = c.Y }).ToList();
        }

        public IGeometry GetGeometryEx(string muid) { return new NtsGeometry(_rows[muid]); }

        public void UpdateGeomByCommand(string muid, IGeometry geometry, object parentCommand, bool recordUndo, bool refreshMap)
        {
            if (_rows.ContainsKey(muid))
                _rows[muid] = ((NtsGeometry)geometry).Geometry;
        }

        public string InsertGeomByCommand(IGeometry geometry, object parentCommand, bool recordUndo, bool refreshMap)
        {
            string muid;
            do
            {
                muid = _name + "_" + ++_lastNumber;
            } while (_rows.ContainsKey(muid));
            Add(muid, ((NtsGeometry)geometry).Geometry);
            return muid;
        }
    }

    /// <summary>The tables by name; a table not yet used is empty.</summary>
    public class DataTableContainer : IDataTableContainer, IDataSource
    {
        private const double MinimumArea = 50000;
        private readonly Dictionary<string, MUGeomTable> _tables = new Dictionary<string, MUGeomTable>();

        public IMUTable this[string tableName] { get { return Table(tableName); } }

        public IDataSource DataSource { get { return this; } }

        /// <summary>Adds a row given as WKT, as the host loads a network.</summary>
        public void Add(string tableName, string muid, string wkt)
        {
            Table(tableName).Add(muid, new WKTReader().Read(wkt));
        }

        public byte[] GetBoundingBox(string tableName)
        {
            var envelope = new Envelope();
            foreach (var geometry in Table(tableName).Geometries)
                envelope.ExpandToInclude(geometry.EnvelopeInternal);
            if (envelope.IsNull || envelope.Area <= MinimumArea)
                return null;
            return new WKBWriter().Write(GeometryFactory.Default.ToGeometry(envelope));
        }

        private MUGeomTable Table(string tableName)
        {
            MUGeomTable table;
            if (!_tables.TryGetValue(tableName, out table))
            {
                table = new MUGeomTable(tableName);
                _tables.Add(tableName, table);
            }
            return table;
        }
    }
}
