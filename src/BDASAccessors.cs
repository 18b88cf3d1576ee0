/*
 * Gathers the bus configuration and KMatrix entity interfaces behind one object so report code can
 * reach them from a single reference. The constructor hands both data objects to
 * InitializeProperties, which copies each entity interface into a property with a private setter,
 * so the set is fixed once construction ends. For KMatrix it also keeps the first top node of the
 * root and cluster entities.
 */
using torneTec.Bus.Common.BusDataAccessSupporter.Interfaces.FlexRayDataModel;
using System;
using TorneTec.Hbc.Data;
using System.Linq;

namespace torneTec.FlexRayMM.ReportGenerator
{
    #region BDASAccessors

    /// <summary>
    /// Accessor class to encapsulate the BDAS object model interfaces.
    /// </summary>
    internal class BDASAccessors
    {
        #region Constructor

        /// <summary>
        /// Constructor to access the interfaces.
        /// </summary>
        /// <param name="busCfgData">Object model interface to access BusCfg.</param>
        /// <param name="kMatrixData">Object model interface to access KMatrix.</param>
        public BDASAccessors(IBusCfgData busCfgData, IKMatrixData kMatrixData)
        {
            // Neither argument is checked, so a null data object fails here with a
            // NullReferenceException on the first member access.
            InitializeProperties(busCfgData, kMatrixData);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Reads all the properties.
        /// </summary>
        /// <param name="busCfgData">BusCfgData.</param>
        /// <param name="kMatrixData">KMatrixData.</param>
        private void InitializeProperties(IBusCfgData busCfgData, IKMatrixData kMatrixData)
        {
            /// BusCfgData: Entities and Roots
            BusCfgClusterIfc = busCfgData.Entities.Cluster;
            BusCfgRootIfc = busCfgData.Entities.Root;
            // The whole data object is kept alongside the entities read from it.
            BusCfgDataIfc = busCfgData;
            BusCfgEcuIfc = busCfgData.Entities.ECU;
            BusCfgDataCcIfc = busCfgData.Entities.CommunicationController;
            // Reads the same ECU entity as two lines above, so both properties refer to one
            // interface.
            BusCfgDatadSPACENodeIfc = busCfgData.Entities.ECU;
            BusCfgDataPrjSettingsIfc = busCfgData.Entities.ProjectSettings;


            BusCfgCcBufferIfc = busCfgData.Entities.CCBuffer;
            BusCfgFrameIfc = busCfgData.Entities.Frame;
            BusCfgAbstractPortIfc = busCfgData.Entities.AbstractPort;
            BusCfgOutPortIfc = busCfgData.Entities.OutPort;
            BusCfgInPortIfc = busCfgData.Entities.InPort;

            /// KMatrixData: Entities and Roots.
            KMatrixData = kMatrixData;
            KMatrixRootIfc = kMatrixData.Entities.Root;
            // First throws InvalidOperationException when the root entity has no top nodes, so a
            // KMatrix without a root node makes the whole constructor fail; only that first node
            // is kept.
            KMatrixRootData = KMatrixRootIfc.TopNodes.First<IObjectBase>();
            KMatrixClusterIfc = kMatrixData.Entities.Cluster;
            // Same rule for the cluster: with several clusters only the first is kept, and with
            // none the constructor throws.
            KMatrixClusterData = KMatrixClusterIfc.TopNodes.First<IObjectBase>();
            KMatrixFrameIfc = kMatrixData.Entities.Frame;
            KMatrixAbstractPortIfc = kMatrixData.Entities.AbstractPort;
            KMatrixChannelIfc = kMatrixData.Entities.Channel;
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// InitializeProperties is the only writer of these properties, so they hold the values
        /// read at construction for the object's whole lifetime.
        /// </summary>
        internal IBusCfgCluster BusCfgClusterIfc { get; private set; }
        internal IBusCfgRoot BusCfgRootIfc { get; private set; }
        internal IBusCfgData BusCfgDataIfc { get; private set; }
        internal IBusCfgECU BusCfgEcuIfc { get; private set; }
        internal IBusCfgCommunicationController BusCfgDataCcIfc { get; private set; }
        internal IBusCfgECU BusCfgDatadSPACENodeIfc { get; private set; }
        internal IBusCfgProjectSettings BusCfgDataPrjSettingsIfc { get; private set; }
        internal IBusCfgCCBuffer BusCfgCcBufferIfc { get; private set; }
        internal IBusCfgFrame BusCfgFrameIfc { get; private set; }
        internal IBusCfgAbstractPort BusCfgAbstractPortIfc { get; private set; }
        internal IBusCfgOutPort BusCfgOutPortIfc { get; private set; }
        internal IBusCfgInPort BusCfgInPortIfc { get; private set; }
        internal IKMatrixData KMatrixData { get; private set; }
        internal IKMatrixRoot KMatrixRootIfc { get; private set; }
        internal IObjectBase KMatrixRootData { get; private set; }
        internal IKMatrixCluster KMatrixClusterIfc { get; private set; }
        internal IObjectBase KMatrixClusterData { get; private set; }
        internal IKMatrixFrame KMatrixFrameIfc { get; private set; }
        internal IKMatrixAbstractPort KMatrixAbstractPortIfc { get; private set; }
        internal IKMatrixChannel KMatrixChannelIfc { get; private set; }

        #endregion
    }
    #endregion
}
