/*
 * Sets up one report run per test and drives it the way the host would. The constructor wires a
 * ReportGenerator to a new MessageManager through SendMessage, creates a unique temporary folder,
 * and sets AbsolutePath and GenerateReport. Set can then change any parameter before a run, and
 * because it returns the run itself, calls can be chained. Project parses Model and applies
 * attribute changes. Generate feeds the document through ProjectFileLoader into GenerateCode, and
 * Report also reads report.xml back from the folder's report subfolder.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using torneTec.Bus.Common.BusDataAccessSupporter.Interfaces.FlexRayDataModel;
using torneTec.FlexRayMM.MessageManager.Interfaces;
using torneTec.FlexRayMM.ReportGenerator;

namespace ReportGeneratorTests
{
    /// <summary>
    /// One run of the report generator, as the host joins it, into a fresh output folder with
    /// GenerateReport on.
    /// </summary>
    internal sealed class ReportRun
    {
        /// <summary>
        /// CC1 sends fr1 (EngineData, channel A) from Engine to Brake and Gateway, and fr2
        /// (BrakeData, channel B) from Brake.
        /// </summary>
        public const string Model = @"<project><BusCfg>
<Cluster Id='cl' XCPMasterNodeId='ecu2'/>
<Root Id='root' RXSlotSafetyMarginFactor='2' TXSlotSafetyMarginFactor='3'/>
<ECU Id='hw' ShortName='HIL' BoardType='1006' IOBoardType='2' CCType='3'/>
<ECU Id='ecu1' ShortName='Engine'/><ECU Id='ecu2' ShortName='Brake'/><ECU Id='ecu3' ShortName='Gateway'/>
<ProjectSettings Id='ps' PreparedForMultipleBussesOnCN='true' ConfigurationId='5'/>
<CommunicationController Id='cc1' ShortName='CC1' CCType='1' BuffersNumber='2'><IsParentOfBusCfgCCBuffer ref='buf1'/><IsParentOfBusCfgCCBuffer ref='buf2'/></CommunicationController>
<CCBuffer Id='buf1' BufferNumber='4' BufferDirection='Transmit' Channel='A'><IsParentOfBusCfgFrame ref='fr1'/></CCBuffer>
<CCBuffer Id='buf2' BufferNumber='7' BufferDirection='Receive' Channel='B'><IsParentOfBusCfgFrame ref='fr2'/></CCBuffer>
<Frame Id='fr1' FlexRayKeyFrameType='sync' TXCRCAlgorithmId='1'><IsChildOfBusCfgAbstractPort ref='op1'/><IsChildOfBusCfgOutPort ref='op1'/><IsChildOfBusCfgInPort ref='ip1'/><IsChildOfBusCfgInPort ref='ip3'/><ECUFrameRef ref='kf1'/></Frame>
<Frame Id='fr2' FlexRayKeyFrameType='non'><IsChildOfBusCfgAbstractPort ref='op2'/><IsChildOfBusCfgOutPort ref='op2'/><ECUFrameRef ref='kf2'/></Frame>
<OutPort Id='op1' CCMembership='1'><IsChildOfBusCfgCommunicationTask ref='task'/><ECURef ref='ecu1'/><IsParentOfBusCfgFrame ref='fr1'/></OutPort>
<OutPort Id='op2' CCMembership='1'><IsChildOfBusCfgCommunicationTask ref='task'/><ECURef ref='ecu2'/><IsParentOfBusCfgFrame ref='fr2'/></OutPort>
<InPort Id='ip1' CCMembership='-1'><IsChildOfBusCfgCommunicationTask ref='task'/><ECURef ref='ecu2'/><IsParentOfBusCfgFrame ref='fr1'/></InPort>
<InPort Id='ip3' CCMembership='2'><IsChildOfBusCfgCommunicationTask ref='task'/><ECURef ref='ecu3'/><IsParentOfBusCfgFrame ref='fr1'/></InPort>
<CommunicationTask Id='task'/>
</BusCfg><KMatrix>
<Root Id='kroot' ECUNetworkFileName='net.xml' ECUNetworkFileFormat='FIBEX' ECUNetworkFileVersion='3.1'/>
<Cluster Id='kcl' GdStaticSlot='50'/>
<Channel Id='chA' FlexRayChannelName='A'/><Channel Id='chB' FlexRayChannelName='B'/>
<AbstractPort Id='kpA'><IsChildOfKMatrixChannel ref='chA'/></AbstractPort>
<AbstractPort Id='kpB'><IsChildOfKMatrixChannel ref='chB'/></AbstractPort>
<Frame Id='kf1' ShortName='EngineData' SlotId='10' BaseCycle='0' CycleRepetition='1' FrameContentType='static' FrameTriggeringType='DC' IsSyncFrame='true' IsStartUpFrame='false'><IsChildOfKMatrixAbstractPort ref='kpA'/></Frame>
<Frame Id='kf2' ShortName='BrakeData' SlotId='20' BaseCycle='1' CycleRepetition='2' FrameContentType='dynamic' FrameTriggeringTypeCh2='SC' IsSyncFrame='false'><IsChildOfKMatrixAbstractPort ref='kpB'/></Frame>
</KMatrix></project>";

        public ReportRun()
        {
            this.Manager = new MessageManager();
            // The generator receives the manager's SendMessage as its SendMessage delegate, so
            // everything the generator sends ends up in Manager.AllMessages.
            this.Generator = new ReportGenerator(this.Manager.SendMessage);
            // Each run gets its own folder, so a test's empty-folder and file checks only see its
            // own output.
            this.Folder = Directory.CreateTempSubdirectory("report-test").FullName;
            // These values come first so that a test's own Set calls, such as a new AbsolutePath,
            // replace them.
            this.Set("AbsolutePath", this.Folder).Set("GenerateReport", true);
        }

        public MessageManager Manager { get; private set; }
        public ReportGenerator Generator { get; private set; }
        public string Folder { get; private set; }

        public ReportRun Set(string parameterId, object value)
        {
            // This only writes the Value of a parameter that is already in the collection.
            // Returning this allows chains such as new ReportRun().Set(a, x).Set(b, y).
            this.Generator.GeneratorSettings.GeneratorParametersCollection[parameterId].Value = value;
            return this;
        }

        /// <summary>
        /// The model with the given attributes of the objects named by Id set; a null value removes
        /// the attribute.
        /// </summary>
        public static XDocument Project(params (string Id, string Attribute, string Value)[] changes)
        {
            // Model is parsed anew on every call, so changes made by one test never reach another.
            XDocument project = XDocument.Parse(Model);
            foreach (var change in changes)
            {
                // SetAttributeValue with a null value removes the attribute; for example, ("root",
                // "RXSlotSafetyMarginFactor", null) leaves root with only its TX factor.
                Node(project, change.Id).SetAttributeValue(change.Attribute, change.Value);
            }
            return project;
        }

        public static XElement Node(XDocument project, string id)
        {
            // The search covers both the BusCfg and KMatrix parts, so an Id must be unique across
            // the whole model. ProjectFileLoader's Id dictionary would reject a duplicate anyway,
            // and Single throws when no element matches.
            return project.Descendants().Single(element => (string)element.Attribute("Id") == id);
        }

        public void Generate(XDocument project)
        {
            IBusCfgData busCfgData;
            IKMatrixData kMatrixData;
            // Changes to the document after this call have no effect on the run, because the
            // loader has already built its objects.
            ProjectFileLoader.Load(project, out busCfgData, out kMatrixData);
            this.Generator.GenerateCode(kMatrixData, busCfgData);
        }

        /// <summary>
        /// Generates the report of the project, or of the model, and reads it back.
        /// </summary>
        public XElement Report(XDocument project = null)
        {
            // With no project given, Report uses the unchanged Model.
            this.Generate(project ?? Project());
            // This path relies on the defaults: relative path .\report, report name "report" and
            // XML output. A run set to HTML output or another report name leaves no file here.
            return XDocument.Load(Path.Combine(this.Folder, "report", "report.xml")).Root;
        }
    }
}
