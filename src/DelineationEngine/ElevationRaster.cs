namespace LANNOLOR.Amelia.Tools.DelineationEngine
{
    /// <summary>
    /// The DEM a delineation may work on; BaseTool holds one, and nothing reads or writes it yet.
    /// </summary>
    public class ElevationRaster
    {
    }
}
