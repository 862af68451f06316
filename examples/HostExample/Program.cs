/*
 * Command-line host that loads a network from a text file into the in-memory tables and registers
 * them, with one map object, in a WorkItem. It then runs DelineationEngine.Process with parameters
 * parsed from the other three arguments. The services are registered before the engine is created
 * and run. Afterwards it prints the count the engine stored in DelineatedCatchments. In preview it
 * then prints the WKT of each shape the map was asked to highlight; otherwise it prints each
 * msm_Catchment row's muid and geometry.
 */
using System;
using System.IO;
using LANNOLOR.Amelia.DataModule;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.SharedComponents.Constants;
using LANNOLOR.Amelia.Tools.DelineationEngine;
using Microsoft.Practices.CompositeUI;

namespace HostExample
{
    /// <summary>
    /// Does the host's part: loads a network file, registers the services in a WorkItem and runs
    /// the delineation tool on it.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: HostExample NETWORK_FILE DELINEATION_TYPE(1 nodes, 2 links) AREA_TYPE PREVIEW(true|false)");
                // Exit code 2 means a wrong argument count; a successful run returns 0.
                return 2;
            }

            // One feature a line: table muid WKT.
            var data = new DataTableContainer();
            foreach (string line in File.ReadAllLines(args[0]))
            {
                // A count of 3 keeps the WKT's own spaces in the last field, so "msm_Node N1 POINT
                // (0 0)" gives "msm_Node", "N1" and "POINT (0 0)". Lines with fewer than three
                // fields, such as blank ones, are skipped.
                string[] fields = line.Split(new[] { ' ' }, 3);
                if (fields.Length == 3)
                    data.Add(fields[0], fields[1], fields[2]);
            }
            var map = new MapViewStandIn();
            var workItem = new WorkItem();
            workItem.Services.Add<IDataTableContainer>(data);
            // The same MapViewStandIn is registered under both map interfaces, so highlights
            // requested through either end up in map.HighlightedShapes.
            workItem.Services.Add<IMapViewAccessor>(map);
            workItem.Services.Add<IMapViewLayers>(map);

            // int.Parse and the bool.Parse below throw FormatException on text that is not a
            // number or "true"/"false".
            var param = new DelineationParameters
            {
                delineationType = int.Parse(args[1]),
                areatype = int.Parse(args[2]),
                DelinationNodeTable = Layers.Nodes,
                DelinationLinkTable = Layers.Links
            };
            bool preview = bool.Parse(args[3]);
            new DelineationEngine(workItem).Process(args[0], param, preview, false);

            Console.WriteLine("DelineatedCatchments " + param.DelineatedCatchments);
            if (preview)
            {
                foreach (var shape in map.HighlightedShapes)
                    Console.WriteLine("highlight " + shape.GetWellKnownText());
            }
            else
            {
                // The container's indexer creates an empty table for an unknown name, so a run
                // that made no catchments prints nothing here rather than failing.
                var catchments = (IMUGeomTable)data["msm_Catchment"];
                foreach (string muid in catchments.GetMUIDs())
                    Console.WriteLine(muid + " " + catchments.GetGeometryEx(muid).AsText());
            }
            return 0;
        }
    }
}
