// Stand-in for the host's map view (LANNOLOR.Amelia.MapView): no drawing; the map keeps the shapes
// it is asked to highlight.
using System.Collections.Generic;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Amelia.MapView.Interface.Services
{
    public interface IMapViewAccessor
    {
        void RemoveHighlight();
        void HighlightShapes(IEnumerable<PolygonShape> shapes);
    }

    public interface IMapViewLayers
    {
    }
}

namespace LANNOLOR.Amelia.MapView
{
    using LANNOLOR.Amelia.MapView.Interface.Services;

    public class MapViewStandIn : IMapViewAccessor, IMapViewLayers
    {
        public List<PolygonShape> HighlightedShapes { get; } = new List<PolygonShape>();

        public void RemoveHighlight() { HighlightedShapes.Clear(); }

        public void HighlightShapes(IEnumerable<PolygonShape> shapes) { HighlightedShapes.AddRange(shapes); }
    }
}
