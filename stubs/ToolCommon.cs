// Stand-in for the host's tool framework (LANNOLOR.Amelia.Tools.ToolCommon): the parameters base
// class and the layer-to-table names.
using System;
using LANNOLOR.Amelia.SharedComponents.Constants;

namespace LANNOLOR.Amelia.Tools.ToolCommon
{
    public class Parameters
    {
    }

    public static class ToolUtil
    {
        public static string GetLayerTableName(Layers layer)
        {
            switch (layer)
            {
                case Layers.Nodes:
                    return "msm_Node";
                case Layers.Links:
                case Layers.Pipes:
                    return "msm_Link";
                default:
                    throw new ArgumentOutOfRangeException("layer");
            }
        }
    }
}
