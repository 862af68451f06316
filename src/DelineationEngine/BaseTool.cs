/*
 * Delineates catchments as Voronoi cells around network nodes or links, then either previews them
 * as map highlights or writes them into the msm_Catchment table. DoProcess drives one run in a
 * fixed order. It stores the parameters, takes the bounding box of the chosen layer from the data
 * source, gathers the ids of interest and builds the cells with Voronoi. Last, it highlights the
 * cells or clears the catchments under the box and inserts the new ones. Param, _BoundaryPolygon
 * and _interestNodeList are set by DoProcess and read by the later steps, so those steps depend on
 * being called in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.SharedComponents.Constants;
using LANNOLOR.Amelia.DataModule;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using ThinkGeo.MapSuite.Core;
using Microsoft.Practices.CompositeUI;
using LANNOLOR.Amelia.Tools.ToolCommon;
using LANNOLOR.CBS.Data;
using GeoAPI.Geometries;
using LANNOLOR.Amelia.Tools.CatchmentDelineationEngine.Properties;

namespace LANNOLOR.Amelia.Tools.DelineationEngine
{
    public class BaseTool 
    {
        public enum EnumSpatialExtent
        {
            UseWholeDEM = 0,
            UseWorkingArea = 1
        }

        #region private members

        /// <summary>
        /// Ids read from the link table for delineation type 2 and from the node table otherwise,
        /// which CreateVoronoiPolygon turns into Voronoi input; empty ids are skipped there.
        /// </summary>
        private System.Collections.IList _interestNodeList;

        // Workitem
        private IDataTableContainer _dataTables;
        private IMapViewAccessor _selectionLayerService;
        private IMapViewLayers _mapViewLayer;
        private WorkItem _workItem;

        /// <summary>
        /// Bounding box of the node or link layer for the current run; a null value ends DoProcess
        /// before any cells are built.
        /// </summary>
        private PolygonShape _BoundaryPolygon;

        private ElevationRaster _dem;
        protected bool _bPreviewMode;

        #endregion

        #region Properties

        /// <summary>
        /// Points at msm_Catchment only after a run that was not a preview has reached the insert
        /// step.
        /// </summary>
        protected IMUTable DataTable;

        /// <summary>
        /// Replaced by each DoProcess call; DelineatedCatchments is written back into it as the
        /// run's result.
        /// </summary>
        protected DelineationParameters Param { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Takes the map and table services from the work item and calls RemoveHighlight, so a new
        /// tool starts with no preview shown.
        /// </summary>
        public BaseTool(WorkItem workItem)
        {
            _workItem = workItem;
            _selectionLayerService = workItem.Services.Get<IMapViewAccessor>();
            _mapViewLayer = workItem.Services.Get<IMapViewLayers>();
            _selectionLayerService.RemoveHighlight();
            _dataTables = workItem.Services.Get<IDataTableContainer>(true);
        }

        #endregion

        #region public functions

        /// <summary>
        /// Get all parameters which are some kind of work items.
        /// </summary>
        /// <returns></returns>
        protected DelineationParameters GetParameter()
        {
            return Param;
        }

        /// <summary>
        /// Delineates catchments inside the bounding box of the node table (of the link table for
        /// delineationType 2). In preview mode the catchments are only highlighted on the map;
        /// otherwise the existing catchments inside the box are deleted or trimmed and the new
        /// ones are written to msm_Catchment.
        /// </summary>
        public void DoProcess(DelineationParameters param, bool bPreviewMode)
        {
            // Param and _bPreviewMode are stored first because the boundary and interest-area
            // lookups below read Param.
            Param = param;
            _bPreviewMode = bPreviewMode;
            _BoundaryPolygon = _GetBoundaryBoxPolygon();
            if (_BoundaryPolygon == null)
                return;
            // Type 2 works on links and any other type on nodes; the list is cut to the boundary
            // unless the area type is COMPLETE.
            _interestNodeList = _getInterestArea(Param.delineationType == 2 ? Param.DelinationLinkTable : Param.DelinationNodeTable);
            Polygon[] polygons = CreateVoronoiPolygon(_BoundaryPolygon);
            // The count is reported in preview mode too, and is 0 when no cells were built, as for
            // a delineation type other than 1 or 2.
            Param.DelineatedCatchments = polygons == null ? 0 : polygons.Length;
            if (polygons == null)
                return;

            // Preview returns here, before anything in msm_Catchment is touched.
            if (_bPreviewMode)
            {
                _selectionLayerService.HighlightShapes(polygons.Select(p => ConvertPolygonToThinkGeoShape(p)));
                return;
            }
            // Existing catchments are cleared before the insert, so the new cells, which lie
            // inside the box, are not themselves deleted or trimmed by EditExistCatchments.
            EditExistCatchments(_BoundaryPolygon);
            DataTable = _dataTables["msm_Catchment"];
            foreach (Polygon polygon in polygons)
            {
                // Each cell goes from a Voronoi polygon to a ThinkGeo shape, to well-known binary,
                // to an IGeometry, the form InsertGeomByCommand takes.
                IGeometry geometry = GeoAPIHelper.GetIGeometryFromWKB(ConvertPolygonToThinkGeoShape(polygon).GetWellKnownBinary(), false);
                ((IMUGeomTable)DataTable).InsertGeomByCommand(geometry, null, true, false);
            }
        }
       
        
        
        #endregion

        #region Private Members - Creates a bounding box from DEM or from updated network data.

        /// <summary>
        /// Gives the bounding box of the link layer for delineation type 2 and of the node layer
        /// otherwise. When no box is obtained the result is null, and any exception shows the
        /// area-too-small message before returning null, which makes DoProcess stop.
        /// </summary>
        private PolygonShape _GetBoundaryBoxPolygon()
        {
            PolygonShape tmpBoundBox;
            try
            {

                byte[] tmpData;
                string dataLayerName;
                if (Param.delineationType == 2)
                {
                    dataLayerName = ToolUtil.GetLayerTableName(Param.DelinationLinkTable);
                    tmpData = _dataTables.DataSource.GetBoundingBox(dataLayerName);
                    tmpBoundBox = new PolygonShape(tmpData);
                    if (tmpData == null)
                        return null;
                }
                else
                {
                    dataLayerName = ToolUtil.GetLayerTableName(Param.DelinationNodeTable);
                    tmpData = _dataTables.DataSource.GetBoundingBox(dataLayerName);
                    tmpBoundBox = new PolygonShape(tmpData);
                    if (tmpData == null)
                        return null;
                }      
            }
            catch
            {
                MessageBox.Show(Resources.BaseTool_Area_too_small);
                return null;
            }
            return tmpBoundBox;
        }

        /// <summary>
        /// CreateVoronoiPolygon(PolygonShape boundary)
        /// </summary>
        /// <param name="boundary"></param>
        /// <returns></returns>
        private Polygon[] CreateVoronoiPolygon(PolygonShape boundary)
        {
            // Type 1 hands Voronoi one point per node, clipped to the boundary's box; type 2 hands
            // it one straight line per link; any other type, or a null id list, gives null.
            Voronoi voronoi = new Voronoi();
            Polygon[] polygons = null;
            int nodeCount = 0;
            //for delineation by downstream
            if (Param.delineationType == 1)
            {
                if (_interestNodeList != null)
                {
                    //for delination by downstream we use nodes of network to obtain voronoi polygon
                    int nodeNum = _interestNodeList.Count;
                    // Empty muids are skipped, and the array is cut to the nodes that were read.
                    Point[] Points = new Point[nodeNum];
                    // Each non-empty id is placed at its node position; nodeCount counts only
                    // these, so the array can end with unused entries until the resize.
                    foreach (string muid in _interestNodeList)
                    {
                        if (muid != "")
                        {
                            Point2D nodePosition =
                                ((IMUGeomTable)_dataTables[ToolUtil.GetLayerTableName(Param.DelinationNodeTable)]).GetPosition(muid);
                            Points[nodeCount].x = nodePosition.X;
                            Points[nodeCount].y = nodePosition.Y;
                            nodeCount++;
                        }
                    }
                    Array.Resize(ref Points, nodeCount);
                    if (boundary != null)
                    {
                        Rectangle clippingWindow = new Rectangle();
                        clippingWindow.points[0].x = boundary.GetBoundingBox().LowerLeftPoint.X;
                        clippingWindow.points[0].y = boundary.GetBoundingBox().LowerLeftPoint.Y;
                        clippingWindow.points[1].x = boundary.GetBoundingBox().UpperRightPoint.X;
                        clippingWindow.points[1].y = boundary.GetBoundingBox().UpperRightPoint.Y;
                        voronoi.ClippingWindow = clippingWindow;
                        // The enclosing sites lie twice the box width from the centre: a box 500
                        // units wide gives a BoundDistance of 1000.
                        voronoi.BoundDistance = 2*(clippingWindow.points[1].x - clippingWindow.points[0].x);
                    }
                    voronoi.Points = Points;
                    polygons = voronoi.GetVoronoiPolygons();
                }

            }//when delination by upstream, we use link's left and right nodes to form a initial line ,then  use these lines to 
            // generate a Voronoi diagram
            else if (Param.delineationType == 2 && _interestNodeList != null)
            {
                int linkNum = _interestNodeList.Count;
                Line[] lines = new Line[linkNum];
                foreach (string linkMuid in _interestNodeList)
                {
                    if (linkMuid != "")
                    {
                        // Only the first two vertices of each link geometry are used, so a link
                        // with bends becomes the straight line from its first to its second
                        // vertex.
                        IList<Point2D> link2DData = ((IMUGeomTable)_dataTables[ToolUtil.GetLayerTableName(Param.DelinationLinkTable)]).GetGeometry(linkMuid);
                        lines[nodeCount].a.x = link2DData[0].X;
                        lines[nodeCount].a.y = link2DData[0].Y;
                        lines[nodeCount].b.x = link2DData[1].X;
                        lines[nodeCount].b.y = link2DData[1].Y;
                        nodeCount++;
                        voronoi.Lines = lines;
                    }
                }
                // Empty muids are skipped; the array is cut to the links that were read.
                Array.Resize(ref lines, nodeCount);
                polygons = voronoi.GetVoronoiDiagram(lines, null, 15000);
            }
            return polygons;
        
        }

        /// <summary>
        /// Get interest area muids
        /// </summary>
        /// <param name="layerid"></param>
        /// <returns></returns>
        protected IList _getInterestArea(Layers layerid)
        {

            // The boundary ring is read once as a vertex list and reused for every containment
            // test below.
            List<Point2D> pointInPolygon = GeoAPIHelper.GetPolygonPointsFromWKB(
                    _BoundaryPolygon.GetWellKnownBinary());
            List<string> muids = _dataTables[ToolUtil.GetLayerTableName(layerid)].GetMUIDs();
            // With the COMPLETE area type every id in the layer is returned, unfiltered.
            if (Param.areatype == DelineationParameters.COMPLETE)
            {
                return muids;
            }
            else
            {
                List<string> result = new List<string>();
                foreach (string id in muids)
                {
                    // For Links or Pipes an id is kept when its single GetPosition point lies
                    // inside the boundary; for any other layer, when at least one vertex of its
                    // GetGeometry does.
                    if (layerid == Layers.Links || layerid == Layers.Pipes)
                    {
                        if (NetworkUtil.IsPointInPolygon(pointInPolygon, ((IMUGeomTable)_dataTables[ToolUtil.GetLayerTableName(layerid)]).GetPosition(id)))
                             result.Add(id);
                    }
                    else if(NetworkUtil.IsLineInPolygon(pointInPolygon, ((IMUGeomTable)_dataTables[ToolUtil.GetLayerTableName(layerid)]).GetGeometry(id)))
                    {
                        result.Add(id);    
                    }
                }
                return result;
            }
        }

        // Convert CBS multipolygon shape to thingeo multipolygonshape.
        public static MultipolygonShape ConvertCbsMultipolygonShapeToThinkGeoShape(CbsMultiPolygon multipolygonShape)
        {
            // Copies each CBS polygon's outer ring and inner rings vertex by vertex into a new
            // ThinkGeo polygon. Each polygon joins the result before its rings are filled, and an
            // exception inside one polygon is swallowed. That polygon can therefore stay partly
            // filled while the rest are still converted.
            MultipolygonShape multipoly = new MultipolygonShape();
            foreach (CbsPolygon poly in multipolygonShape.Polygons)
            {
                try
                {
                    PolygonShape polygonShape = new PolygonShape();
                    multipoly.Polygons.Add(polygonShape);
                    polygonShape.OuterRing = new RingShape();
                    foreach (LANNOLOR.CBS.Data.Point dataPoint in poly.OuterRing.Points)
                    {
                        polygonShape.OuterRing.Vertices.Add(new Vertex(dataPoint.X, dataPoint.Y));
                    }
                    foreach (CbsLinearRing ring in poly.InnerRings)
                    {
                        RingShape tgRing = new RingShape();
                        foreach (LANNOLOR.CBS.Data.Point dataPoint in ring.Points)
                        {
                            tgRing.Vertices.Add(new Vertex(dataPoint.X, dataPoint.Y));
                        }
                        polygonShape.InnerRings.Add(tgRing);
                    }
                }
                catch { }
            }
            return multipoly;
        }

        // Convert a Voronoi polygon to a thinkgeo polygonshape.
        private static PolygonShape ConvertPolygonToThinkGeoShape(Polygon polygon)
        {
            // Only an outer ring is built, with the cell's vertices in the order Voronoi produced
            // them; no inner rings are added.
            PolygonShape polygonShape = new PolygonShape();
            polygonShape.OuterRing = new RingShape();
            foreach (Point2D point in polygon.points)
            {
                polygonShape.OuterRing.Vertices.Add(new Vertex(point.X, point.Y));
            }
            return polygonShape;
        }

        /// <summary>
        /// Goes over every catchment in msm_Catchment. One lying wholly within the boundary is
        /// deleted, one crossing it keeps only its difference with the boundary, and one not
        /// touching it is left alone.
        /// </summary>
        private void EditExistCatchments(PolygonShape boundary)
        {
            if (boundary != null)
            {
                IList<string> catchments = _dataTables["msm_Catchment"].GetMUIDs();
                // The boundary is converted to an IGeometry once, outside the loop, and reused for
                // every catchment.
                byte[] boundaryWkb = _BoundaryPolygon.GetWellKnownBinary();
                IGeometry boundaryGeometry = GeoAPIHelper.GetIGeometryFromWKB(boundaryWkb, false);
                foreach(string id in catchments)
                {
                    IGeometry g = ((IMUGeomTable)_dataTables["msm_Catchment"]).GetGeometryEx(id);
                    try
                    {
                        if (g.Within(boundaryGeometry))
                        {
                            _dataTables["msm_Catchment"].DeleteByCommand(id, null, true, false);
                        }
                        // Only a catchment that was not deleted is trimmed. Any exception for one
                        // catchment is swallowed so the others are still processed.
                        else if (g.Intersects(boundaryGeometry))
                        {
                            IGeometry tmpGeom = g.Difference(boundaryGeometry);
                            ((IMUGeomTable)_dataTables["msm_Catchment"]).UpdateGeomByCommand(id, tmpGeom, null, true, false);
                        }
                    }
                    catch { }
                }

            }
           
        }      

        #endregion
    }
}
