// Stand-in for the host's FlexRay data model (BusDataAccessSupporter): the bus configuration
// (BusCfg) and the network description (KMatrix), held in memory as the project file loader fills
// them. Each entity gives its objects (TopNodes), its attribute accessors (Data) and its relation
// accessors (Relations), with only the members that the report generator reads.
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using torneTec.Bus.Common.BusDataAccessSupporterBase.Interfaces.Common;
using torneTec.FlexRayMM.FlexRayDataModel.Interfaces;

namespace torneTec.Bus.Common.BusDataAccessSupporter.Interfaces.FlexRayDataModel
{
    #region Models

    public interface IBusCfgData
    {
        BusCfgEntities Entities { get; }
    }

    public interface IKMatrixData
    {
        KMatrixEntities Entities { get; }
    }

    /// <summary>
    /// The bus configuration; objects are grouped into entities by the kind they were loaded as.
    /// </summary>
    public class BusCfgData : IBusCfgData
    {
        public BusCfgData(ILookup<string, IObjectBase> objectsByKind)
        {
            this.Entities = new BusCfgEntities(objectsByKind);
        }

        public BusCfgEntities Entities { get; private set; }
    }

    /// <summary>
    /// The network description; objects are grouped into entities by the kind they were loaded as.
    /// </summary>
    public class KMatrixData : IKMatrixData
    {
        public KMatrixData(ILookup<string, IObjectBase> objectsByKind)
        {
            this.Entities = new KMatrixEntities(objectsByKind);
        }

        public KMatrixEntities Entities { get; private set; }
    }

    public class BusCfgEntities
    {
        public BusCfgEntities(ILookup<string, IObjectBase> objectsByKind)
        {
            this.Cluster = new BusCfgCluster { TopNodes = objectsByKind["Cluster"] };
            this.Root = new BusCfgRoot { TopNodes = objectsByKind["Root"] };
            this.ECU = new BusCfgECU { TopNodes = objectsByKind["ECU"] };
            this.CommunicationController = new BusCfgCommunicationController { TopNodes = objectsByKind["CommunicationController"], Relations = new BusCfgCommunicationControllerRelations() };
            this.ProjectSettings = new BusCfgProjectSettings { TopNodes = objectsByKind["ProjectSettings"] };
            this.CCBuffer = new BusCfgCCBuffer { TopNodes = objectsByKind["CCBuffer"], Relations = new BusCfgCCBufferRelations() };
            this.Frame = new BusCfgFrame { TopNodes = objectsByKind["Frame"], Relations = new BusCfgFrameRelations() };
            this.AbstractPort = new BusCfgAbstractPort { TopNodes = objectsByKind["AbstractPort"], Relations = new BusCfgAbstractPortRelations() };
            this.OutPort = new BusCfgOutPort { TopNodes = objectsByKind["OutPort"], Relations = new BusCfgPortRelations() };
            this.InPort = new BusCfgInPort { TopNodes = objectsByKind["InPort"], Relations = new BusCfgPortRelations() };
        }

        public IBusCfgCluster Cluster { get; private set; }
        public IBusCfgRoot Root { get; private set; }
        public IBusCfgECU ECU { get; private set; }
        public IBusCfgCommunicationController CommunicationController { get; private set; }
        public IBusCfgProjectSettings ProjectSettings { get; private set; }
        public IBusCfgCCBuffer CCBuffer { get; private set; }
        public IBusCfgFrame Frame { get; private set; }
        public IBusCfgAbstractPort AbstractPort { get; private set; }
        public IBusCfgOutPort OutPort { get; private set; }
        public IBusCfgInPort InPort { get; private set; }
    }

    public class KMatrixEntities
    {
        public KMatrixEntities(ILookup<string, IObjectBase> objectsByKind)
        {
            this.Root = new KMatrixRoot { TopNodes = objectsByKind["Root"] };
            this.Cluster = new KMatrixCluster { TopNodes = objectsByKind["Cluster"] };
            this.Frame = new KMatrixFrame { TopNodes = objectsByKind["Frame"], Relations = new KMatrixFrameRelations() };
            this.AbstractPort = new KMatrixAbstractPort { TopNodes = objectsByKind["AbstractPort"], Relations = new KMatrixAbstractPortRelations() };
            this.Channel = new KMatrixChannel { TopNodes = objectsByKind["Channel"] };
        }

        public IKMatrixRoot Root { get; private set; }
        public IKMatrixCluster Cluster { get; private set; }
        public IKMatrixFrame Frame { get; private set; }
        public IKMatrixAbstractPort AbstractPort { get; private set; }
        public IKMatrixChannel Channel { get; private set; }
    }

    #endregion

    #region Entities

    public interface IEntity<TData>
    {
        IEnumerable<IObjectBase> TopNodes { get; }
        TData Data { get; }
    }

    public interface IEntity<TData, TRelations> : IEntity<TData>
    {
        TRelations Relations { get; }
    }

    public class Entity<TData> : IEntity<TData> where TData : new()
    {
        private readonly TData m_Data = new TData();

        public IEnumerable<IObjectBase> TopNodes { get; set; }

        public TData Data
        {
            get { return this.m_Data; }
        }
    }

    public class Entity<TData, TRelations> : Entity<TData>, IEntity<TData, TRelations> where TData : new()
    {
        public TRelations Relations { get; set; }
    }

    public interface IBusCfgCluster : IEntity<BusCfgClusterData> { }
    public interface IBusCfgRoot : IEntity<BusCfgRootData> { }
    public interface IBusCfgECU : IEntity<BusCfgECUData> { }
    public interface IBusCfgCommunicationController : IEntity<BusCfgCommunicationControllerData, BusCfgCommunicationControllerRelations> { }
    public interface IBusCfgProjectSettings : IEntity<BusCfgProjectSettingsData> { }
    public interface IBusCfgCCBuffer : IEntity<BusCfgCCBufferData, BusCfgCCBufferRelations> { }
    public interface IBusCfgFrame : IEntity<BusCfgFrameData, BusCfgFrameRelations> { }
    public interface IBusCfgAbstractPort : IEntity<BusCfgPortData, BusCfgAbstractPortRelations> { }
    public interface IBusCfgOutPort : IEntity<BusCfgPortData, BusCfgAbstractPortRelations> { }
    public interface IBusCfgInPort : IEntity<BusCfgPortData, BusCfgAbstractPortRelations> { }
    public interface IKMatrixRoot : IEntity<KMatrixRootData> { }
    public interface IKMatrixCluster : IEntity<KMatrixClusterData> { }
    public interface IKMatrixFrame : IEntity<KMatrixFrameData, KMatrixFrameRelations> { }
    // No attribute of a network description port is read.
    public interface IKMatrixAbstractPort : IEntity<object, KMatrixAbstractPortRelations> { }
    public interface IKMatrixChannel : IEntity<KMatrixChannelData> { }

    public class BusCfgCluster : Entity<BusCfgClusterData>, IBusCfgCluster { }
    public class BusCfgRoot : Entity<BusCfgRootData>, IBusCfgRoot { }
    public class BusCfgECU : Entity<BusCfgECUData>, IBusCfgECU { }
    public class BusCfgCommunicationController : Entity<BusCfgCommunicationControllerData, BusCfgCommunicationControllerRelations>, IBusCfgCommunicationController { }
    public class BusCfgProjectSettings : Entity<BusCfgProjectSettingsData>, IBusCfgProjectSettings { }
    public class BusCfgCCBuffer : Entity<BusCfgCCBufferData, BusCfgCCBufferRelations>, IBusCfgCCBuffer { }
    public class BusCfgFrame : Entity<BusCfgFrameData, BusCfgFrameRelations>, IBusCfgFrame { }
    public class BusCfgAbstractPort : Entity<BusCfgPortData, BusCfgAbstractPortRelations>, IBusCfgAbstractPort { }
    public class BusCfgOutPort : Entity<BusCfgPortData, BusCfgAbstractPortRelations>, IBusCfgOutPort { }
    public class BusCfgInPort : Entity<BusCfgPortData, BusCfgAbstractPortRelations>, IBusCfgInPort { }
    public class KMatrixRoot : Entity<KMatrixRootData>, IKMatrixRoot { }
    public class KMatrixCluster : Entity<KMatrixClusterData>, IKMatrixCluster { }
    public class KMatrixFrame : Entity<KMatrixFrameData, KMatrixFrameRelations>, IKMatrixFrame { }
    public class KMatrixAbstractPort : Entity<object, KMatrixAbstractPortRelations>, IKMatrixAbstractPort { }
    public class KMatrixChannel : Entity<KMatrixChannelData>, IKMatrixChannel { }

    #endregion

    #region Attributes

    public class BusCfgClusterData
    {
        public AttributeAccessor<string> XCPMasterNodeId { get; } = new AttributeAccessor<string>("XCPMasterNodeId");
    }

    public class BusCfgRootData
    {
        public AttributeAccessor<double?> RXSlotSafetyMarginFactor { get; } = new AttributeAccessor<double?>("RXSlotSafetyMarginFactor");
        public AttributeAccessor<double?> TXSlotSafetyMarginFactor { get; } = new AttributeAccessor<double?>("TXSlotSafetyMarginFactor");
    }

    public class BusCfgECUData
    {
        public AttributeAccessor<string> Id { get; } = new AttributeAccessor<string>("Id");
        public AttributeAccessor<string> ShortName { get; } = new AttributeAccessor<string>("ShortName");
        public AttributeAccessor<int?> BoardType { get; } = new AttributeAccessor<int?>("BoardType");
        public AttributeAccessor<int?> IOBoardType { get; } = new AttributeAccessor<int?>("IOBoardType");
        public AttributeAccessor<int?> CCType { get; } = new AttributeAccessor<int?>("CCType");
    }

    public class BusCfgCommunicationControllerData
    {
        public AttributeAccessor<string> ShortName { get; } = new AttributeAccessor<string>("ShortName");
        public AttributeAccessor<int?> CCType { get; } = new AttributeAccessor<int?>("CCType");
        public AttributeAccessor<int?> BuffersNumber { get; } = new AttributeAccessor<int?>("BuffersNumber");
    }

    public class BusCfgProjectSettingsData
    {
        public AttributeAccessor<bool?> PreparedForMultipleBussesOnCN { get; } = new AttributeAccessor<bool?>("PreparedForMultipleBussesOnCN");
        public AttributeAccessor<uint?> ConfigurationId { get; } = new AttributeAccessor<uint?>("ConfigurationId");
    }

    public class BusCfgCCBufferData
    {
        public AttributeAccessor<int?> BufferNumber { get; } = new AttributeAccessor<int?>("BufferNumber");
        public AttributeAccessor<EBufferDirection?> BufferDirection { get; } = new AttributeAccessor<EBufferDirection?>("BufferDirection");
        public AttributeAccessor<string> Channel { get; } = new AttributeAccessor<string>("Channel");
    }

    public class BusCfgFrameData
    {
        public AttributeAccessor<string> Id { get; } = new AttributeAccessor<string>("Id");
        public AttributeAccessor<EFlexRayKeySlotType?> FlexRayKeyFrameType { get; } = new AttributeAccessor<EFlexRayKeySlotType?>("FlexRayKeyFrameType");
        public AttributeAccessor<int?> RXCRCAlgorithmId { get; } = new AttributeAccessor<int?>("RXCRCAlgorithmId");
        public AttributeAccessor<int?> TXCRCAlgorithmId { get; } = new AttributeAccessor<int?>("TXCRCAlgorithmId");
    }

    /// <summary>
    /// The attributes of a port, in or out.
    /// </summary>
    public class BusCfgPortData
    {
        public AttributeAccessor<int?> CCMembership { get; } = new AttributeAccessor<int?>("CCMembership");
    }

    public class KMatrixRootData
    {
        public AttributeAccessor<string> ECUNetworkFileName { get; } = new AttributeAccessor<string>("ECUNetworkFileName");
        public AttributeAccessor<string> ECUNetworkFileFormat { get; } = new AttributeAccessor<string>("ECUNetworkFileFormat");
        public AttributeAccessor<string> ECUNetworkFileVersion { get; } = new AttributeAccessor<string>("ECUNetworkFileVersion");
    }

    public class KMatrixClusterData
    {
        public AttributeAccessor<int?> GdStaticSlot { get; } = new AttributeAccessor<int?>("GdStaticSlot");
    }

    public class KMatrixFrameData
    {
        public AttributeAccessor<string> ShortName { get; } = new AttributeAccessor<string>("ShortName");
        public AttributeAccessor<int?> SlotId { get; } = new AttributeAccessor<int?>("SlotId");
        public AttributeAccessor<int?> BaseCycle { get; } = new AttributeAccessor<int?>("BaseCycle");
        public AttributeAccessor<int?> CycleRepetition { get; } = new AttributeAccessor<int?>("CycleRepetition");
        public AttributeAccessor<string> FrameContentType { get; } = new AttributeAccessor<string>("FrameContentType");
        public AttributeAccessor<EFrameTriggeringType?> FrameTriggeringType { get; } = new AttributeAccessor<EFrameTriggeringType?>("FrameTriggeringType");
        public AttributeAccessor<EFrameTriggeringType?> FrameTriggeringTypeCh2 { get; } = new AttributeAccessor<EFrameTriggeringType?>("FrameTriggeringTypeCh2");
        public AttributeAccessor<bool?> IsSyncFrame { get; } = new AttributeAccessor<bool?>("IsSyncFrame");
        public AttributeAccessor<bool?> IsStartUpFrame { get; } = new AttributeAccessor<bool?>("IsStartUpFrame");
    }

    public class KMatrixChannelData
    {
        public AttributeAccessor<string> FlexRayChannelName { get; } = new AttributeAccessor<string>("FlexRayChannelName");
    }

    #endregion

    #region Relations

    public class BusCfgCommunicationControllerRelations
    {
        public RelationAccessor IsParentOfBusCfgCCBuffer { get; } = new RelationAccessor("IsParentOfBusCfgCCBuffer");
    }

    public class BusCfgCCBufferRelations
    {
        public RelationAccessor IsParentOfBusCfgFrame { get; } = new RelationAccessor("IsParentOfBusCfgFrame");
    }

    public class BusCfgFrameRelations
    {
        public RelationAccessor IsChildOfBusCfgAbstractPort { get; } = new RelationAccessor("IsChildOfBusCfgAbstractPort");
        public RelationAccessor IsChildOfBusCfgOutPort { get; } = new RelationAccessor("IsChildOfBusCfgOutPort");
        public RelationAccessor IsChildOfBusCfgInPort { get; } = new RelationAccessor("IsChildOfBusCfgInPort");
        public RelationAccessor ECUFrameRef { get; } = new RelationAccessor("ECUFrameRef");
    }

    public class BusCfgAbstractPortRelations
    {
        public RelationAccessor IsChildOfBusCfgCommunicationTask { get; } = new RelationAccessor("IsChildOfBusCfgCommunicationTask");
    }

    public interface IBusCfgOutPortRelations
    {
        RelationAccessor IsChildOfBusCfgCommunicationTask { get; }
        RelationAccessor ECURef { get; }
        RelationAccessor IsParentOfBusCfgFrame { get; }
    }

    public interface IBusCfgInPortRelations
    {
        RelationAccessor IsChildOfBusCfgCommunicationTask { get; }
        RelationAccessor ECURef { get; }
        RelationAccessor IsParentOfBusCfgFrame { get; }
    }

    /// <summary>
    /// The relations of an out- or in-port, beyond those of every port.
    /// </summary>
    public class BusCfgPortRelations : BusCfgAbstractPortRelations, IBusCfgOutPortRelations, IBusCfgInPortRelations
    {
        public RelationAccessor ECURef { get; } = new RelationAccessor("ECURef");
        public RelationAccessor IsParentOfBusCfgFrame { get; } = new RelationAccessor("IsParentOfBusCfgFrame");
    }

    public class KMatrixFrameRelations
    {
        public RelationAccessor IsChildOfKMatrixAbstractPort { get; } = new RelationAccessor("IsChildOfKMatrixAbstractPort");
    }

    public class KMatrixAbstractPortRelations
    {
        public RelationAccessor IsChildOfKMatrixChannel { get; } = new RelationAccessor("IsChildOfKMatrixChannel");
    }

    #endregion
}
