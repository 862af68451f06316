using System;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.DataModule.Interface;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;
using Layers = LANNOLOR.Amelia.SharedComponents.Constants.Layers;


namespace LANNOLOR.Amelia.Tools.DelineationEngine
{
    /// <summary>
    /// The subcatchment delineation class.
    /// </summary>
    public class DelineationEngine
    {
        #region Private variables
        private BaseTool _basetool;
        #endregion

        #region Constructor
        /// <summary>
        /// DelineationEngine constructor
        /// </summary>
        /// <param name="workItem">The parent work item</param>
        public DelineationEngine(WorkItem workItem) 
        {
            _basetool = new BaseTool(workItem);
        }
        #endregion

        #region Public methods - used by EnvelopeTools module in the future
        /// <summary>
        /// Calculate catchments based on ppdd DEM
        /// </summary>
        /// <param name="param">DelineationParams object</param>
        public void Process(string sFile, DelineationParameters param, bool bPreviewMode, bool bPreProcessed) 
        {
            _basetool.DoProcess(param, bPreviewMode);
        }
        #endregion

        /// <summary>
        /// This method is currently not used
        /// </summary>
        protected void AddPredefinedFeaturesToEngine()
        {
        }

        /// <summary>
        /// Stand-alone entry point; does nothing.
        /// </summary>
        /// <param name="args">The command arguments</param>
        [STAThread]
        private static void Main(string[] args)
        {
        }

        #region Commandmode changes

        /// <summary>
        /// Static function for checking the xml config; always reports success.
        /// </summary>
        public static int CheckConfigClass(string xmlfilepath)
        {
            return 0;
        }
        #endregion Commandmode changes
    }
}
