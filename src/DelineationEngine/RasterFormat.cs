/*
 * Pairs a raster format kind with a display name; both are set by the constructor and can be
 * changed only within the same assembly.
 */
namespace LANNOLOR.Amelia.Tools.DelineationEngine
{
    public class RasterFormat
    {
        public enum rasterFormatType
        {
            esriACSII, 
            preprocessedDEM, 
            dfs2
        }

        public RasterFormat(rasterFormatType type, string name)
        {
            Value = type;
            Name = name;
        }

        public rasterFormatType Value
        {
            get;
            internal set;
        }

        public string Name
        {
            get;
            internal set;
        }
    }
}
