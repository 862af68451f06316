/*
 * Holds the settings for one subcatchment delineation run as settable properties on top of the
 * shared Parameters base. These cover node and link layers, raster file names, options such as
 * depressions and resampling, a polygon or digitised vertex string, and area and delineation type
 * codes. The constructor sets nothing, so every property starts at its type's default.
 */
namespace LANNOLOR.Amelia.Tools.DelineationEngine
{
    /// <summary>
    /// The delineation/subcatch params class.
    /// </summary>
    public class DelineationParameters : LANNOLOR.Amelia.Tools.ToolCommon.Parameters
    {
        /// <summary>
        /// Codes run from 0 to 3, and Invalid is zero, so an unset ShapeType value reads as
        /// Invalid.
        /// </summary>
        public enum ShapeType
        {
            /// <summary>
            /// Not valid shape
            /// </summary>
            Invalid = 0x00,
            /// <summary>
            /// Point
            /// </summary>
            Point = 0x01,
            /// <summary>
            /// Polyline
            /// </summary>
            Line = 0x02,
            /// <summary>
            /// Polygon
            /// </summary>
            Polygon = 0x03
        }

        /// <summary>
        /// Values for areatype.
        /// </summary>
        public const int COMPLETE = 1;
        public const int POLYGON = 2;
        public const int DIGITIZE = 3;

        public LANNOLOR.Amelia.SharedComponents.Constants.Layers DelinationNodeTable { get; set; }
        public LANNOLOR.Amelia.SharedComponents.Constants.Layers DelinationLinkTable { get; set; }
        public string RasterFile { get; set; }
        public string ppddFile { get; set; }
        public int ItemNo { get; set; }
        public bool Depressions { get; set; }
        public int ReSampling { get; set; }
        public string Polygon { get; set; }
        public string DigitiseVertices { get; set; }
        public int areatype { get; set; }
        public int delineationType { get; set; }
        public bool isLoadUserConfig { get; set; }
        public int DelineatedCatchments { get; set; }

        public DelineationParameters()
        {
        }
    }
}
