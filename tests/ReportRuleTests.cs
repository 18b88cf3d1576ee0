/*
 * Checks one rule of the report at a time. Each test changes a few attributes or relations of the
 * ReportRun model, or a few settings, then reads back just the part of report.xml that the rule
 * governs. Theories give the rule's cases side by side, and the Frame and Describe helpers reduce
 * a report part to something that can be compared in one assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using torneTec.FlexRayMM.MessageManager.Interfaces;
using Xunit;

namespace ReportGeneratorTests
{
    /// <summary>
    /// The rules by which the report says what it says, on the model of ReportRun.
    /// </summary>
    public class ReportRuleTests
    {
        /// <summary>
        /// Frames are matched on their id attribute, which holds the BusCfg Frame Id (fr1, fr2).
        /// This returns null when no frame carries the id, and throws if two frames do.
        /// </summary>
        private static XElement Frame(XElement report, string id)
        {
            return report.Element("frames").Elements().SingleOrDefault(frame => frame.Attribute("id").Value == id);
        }

        #region Controllers

        /// <summary>
        /// All four ports get a CCMembership value. When every port shares one value, that value is
        /// expected bare: -1 as "RX pool", 0 as "NONE", 7 as "7". Mixed values are expected as a
        /// bracketed list, which in the last case follows op1, ip1, ip3, op2.
        /// </summary>
        [Theory]
        [InlineData("-1", "-1", "-1", "-1", "RX pool")]
        [InlineData("0", "0", "0", "0", "NONE")]
        [InlineData("7", "7", "7", "7", "7")]
        [InlineData("1", "-1", "2", "0", "[1 RX pool 2 NONE]")]
        public void ControllerMembership_NamesOneIdOrListsSeveral(string op1, string ip1, string ip3, string op2, string expected)
        {
            XElement report = new ReportRun().Report(ReportRun.Project(("op1", "CCMembership", op1), ("ip1", "CCMembership", ip1),
                                                                       ("ip3", "CCMembership", ip3), ("op2", "CCMembership", op2)));

            Assert.Equal(expected, report.Element("controllers").Element("controller").Element("membership").Value);
        }

        #endregion

        #region Frames

        [Fact]
        public void Frames_AreOnlyThoseWithAPortTiedToACommunicationTask()
        {
            XDocument project = ReportRun.Project();
            // Without its task link, op2 no longer ties fr2 to a communication task, so only fr1
            // stays in the report.
            ReportRun.Node(project, "op2").Element("IsChildOfBusCfgCommunicationTask").Remove();

            XElement report = new ReportRun().Report(project);
            Assert.Equal(new[] { "fr1" }, report.Element("frames").Elements().Select(frame => frame.Attribute("id").Value));
        }

        /// <summary>
        /// Each case sets kf1's sync and start-up flags, with null removing IsStartUpFrame, and
        /// gives fr1 a matching FlexRayKeyFrameType. sync-mode and used-sync-mode are therefore
        /// expected to agree. A frame that is not a sync frame reads "none" whatever its start-up
        /// flag.
        /// </summary>
        [Theory]
        [InlineData("true", "true", "startup", "startup-sync", "startup-sync")]
        [InlineData("true", "false", "sync", "sync", "sync")]
        [InlineData("false", null, "non", "none", "none")]
        public void Frame_SyncModes(string isSyncFrame, string isStartUpFrame, string keySlotType, string syncMode, string usedSyncMode)
        {
            XElement frame = Frame(new ReportRun().Report(ReportRun.Project(("kf1", "IsSyncFrame", isSyncFrame), ("kf1", "IsStartUpFrame", isStartUpFrame),
                                                                           ("fr1", "FlexRayKeyFrameType", keySlotType))), "fr1");

            Assert.Equal(syncMode, frame.Element("sync-mode").Value);
            Assert.Equal(usedSyncMode, frame.Element("used-sync-mode").Value);
        }

        /// <summary>
        /// Each change runs on the parsed document before it is loaded. fr1 takes kf1's own
        /// FrameTriggeringType "DC" and falls back to "PSE" once that attribute is removed.
        /// </summary>
        public static readonly TheoryData<string, Action<XDocument>, string> TriggeringCases = new TheoryData<string, Action<XDocument>, string>
        {
            { "fr1", project => { }, "DC" },
            { "fr1", project => ReportRun.Node(project, "kf1").SetAttributeValue("FrameTriggeringType", null), "PSE" },
            { "fr2", project => { }, "SC" },
            { "fr2", project => ReportRun.Node(project, "kpA").RemoveNodes(), "PSE" },
            { "fr2", project => ReportRun.Node(project, "kf2").Add(new XElement("IsChildOfKMatrixAbstractPort", new XAttribute("ref", "kpA"))), "PSE" },
        };

        /// <summary>
        /// fr2 is on channel B alone and has only a channel-2 type: it takes it while both channels
        /// are used, and not once the frame is on both or channel A reaches no port.
        /// </summary>
        [Theory]
        [MemberData(nameof(TriggeringCases))]
        public void Frame_TriggeringType(string frameId, Action<XDocument> change, string expected)
        {
            XDocument project = ReportRun.Project();
            // The change must happen before Report, because ProjectFileLoader reads the document
            // only once, when the report is generated.
            change(project);

            Assert.Equal(expected, Frame(new ReportRun().Report(project), frameId).Element("triggering-type").Value);
        }

        [Fact]
        public void Frame_CrcIndices_OnlyWhereAssigned()
        {
            // fr1 already has TXCRCAlgorithmId 1 in Model, and fr2 gets RXCRCAlgorithmId 3. Each
            // index element is expected only where its attribute exists.
            XElement report = new ReportRun().Report(ReportRun.Project(("fr2", "RXCRCAlgorithmId", "3")));

            Assert.Equal("1", Frame(report, "fr1").Element("tx-crc-algorithm-index").Value);
            Assert.Null(Frame(report, "fr1").Element("rx-crc-algorithm-index"));
            Assert.Equal("3", Frame(report, "fr2").Element("rx-crc-algorithm-index").Value);
            Assert.Null(Frame(report, "fr2").Element("tx-crc-algorithm-index"));
        }

        #endregion

        #region ECUs

        /// <summary>
        /// Builds a line such as "Brake true outputs(1):fr2 inputs(RX pool):fr1". Skip(1) assumes
        /// the name is the ECU's first child, and every later child is taken to be a direction
        /// carrying a membership and frame references.
        /// </summary>
        private static string Describe(XElement ecu)
        {
            return ecu.Element("name").Value + " " + ecu.Attribute("isXCPMaster").Value
                   + string.Concat(ecu.Elements().Skip(1).Select(direction => " " + direction.Name.LocalName + "(" + direction.Attribute("membership").Value + "):"
                                                                              + string.Join(",", direction.Descendants("frame-ref").Select(frame => frame.Attribute("ref").Value))));
        }

        [Fact]
        public void Ecus_InTheOrderFirstMet_WithTheirFramesMembershipsAndXcpMaster()
        {
            XElement report = new ReportRun().Report();

            // The ECUs come in the order their ports appear: op1 gives Engine, op2 and ip1 give
            // Brake, ip3 gives Gateway. Brake is the XCP master because the Cluster's
            // XCPMasterNodeId names ecu2.
            Assert.Equal(new[] { "Engine false outputs(1):fr1", "Brake true outputs(1):fr2 inputs(RX pool):fr1", "Gateway false inputs(2):fr1" },
                         report.Element("ecus").Elements().Select(Describe));
        }

        /// <summary>
        /// A membership of 0 on a single port is expected to read "NONE" at ECU level as well.
        /// </summary>
        [Theory]
        [InlineData("op1", "Engine false outputs(NONE):fr1")]
        [InlineData("ip3", "Gateway false inputs(NONE):fr1")]
        public void EcuMembership_ZeroIsNone(string portId, string expected)
        {
            XElement report = new ReportRun().Report(ReportRun.Project((portId, "CCMembership", "0")));

            Assert.Contains(expected, report.Element("ecus").Elements().Select(Describe));
        }

        [Fact]
        public void Ecus_AreLeftOut_WhenNoPortIsTiedToACommunicationTask()
        {
            XDocument project = ReportRun.Project();
            // With every task link gone, the ecus element is expected to disappear entirely, while
            // frames stays present but empty.
            project.Descendants("IsChildOfBusCfgCommunicationTask").Remove();

            XElement report = new ReportRun().Report(project);
            Assert.Null(report.Element("ecus"));
            Assert.Empty(report.Element("frames").Elements());
        }

        #endregion

        #region Project

        [Fact]
        public void Project_SafetyMarginNotDefined_AndIncludePathOnlyWhenSet()
        {
            XElement project = new ReportRun().Report().Element("project");
            Assert.Null(project.Element("include-path"));

            // A null value removes RXSlotSafetyMarginFactor. The expected attributes are then
            // "50", which matches GdStaticSlot in Model, "Not-Defined" in place of the removed
            // factor, and the TX factor 3.
            project = new ReportRun().Set("IncludePath", "include").Report(ReportRun.Project(("root", "RXSlotSafetyMarginFactor", null))).Element("project");
            Assert.Equal("include", project.Element("include-path").Value);
            XElement safetyMargin = project.Element("safety-margin");
            Assert.Equal(new[] { "50", "Not-Defined", "3" }, safetyMargin.Attributes().Select(attribute => attribute.Value));
        }

        /// <summary>
        /// The configuration id appears only when PreparedForMultipleBussesOnCN is "true" and the
        /// id is present and not 0; every other case reads "-".
        /// </summary>
        [Theory]
        [InlineData("true", "5", "5")]
        [InlineData("true", "0", "-")]
        [InlineData("true", null, "-")]
        [InlineData("false", "5", "-")]
        [InlineData(null, "5", "-")]
        public void Project_ConfigurationId_OnlyWhenPreparedForMultipleBuses(string prepared, string configurationId, string expected)
        {
            XElement report = new ReportRun().Report(ReportRun.Project(("ps", "PreparedForMultipleBussesOnCN", prepared), ("ps", "ConfigurationId", configurationId)));

            Assert.Equal(expected, report.Element("project").Element("configuration-id").Value);
        }

        #endregion

        #region Messages and created files

        [Fact]
        public void Messages_LeaveOutLowOnes_WithPriorityTextsAndSources()
        {
            // The log holds one Normal message from "Loader", then one message with no source for
            // each other priority.
            MessageManager log = new MessageManager();
            log.SendMessage(1, MessagePriority.Normal, "Loader", null);
            foreach (MessagePriority priority in new[] { MessagePriority.Low, MessagePriority.LowImportant, MessagePriority.Warning, MessagePriority.ERROR, MessagePriority.CUSTOMER_INFO })
            {
                log.SendMessage(2, priority, null, null);
            }

            XElement messages = new ReportRun().Set("GenerateMessages", true).Set("Messages", log.AllMessages).Report().Element("messages");
            // Low and LowImportant are expected to be left out. ERROR and CUSTOMER_INFO both read
            // "error", and a null source reads "<None>".
            Assert.Equal(new[] { "normal Loader", "warning <None>", "error <None>", "error <None>" },
                         messages.Elements().Select(message => message.Element("priority").Value + " " + message.Element("source-component").Value));

            // Without GenerateMessages on, the messages element is expected to be missing even
            // though Messages is set.
            Assert.Null(new ReportRun().Set("Messages", log.AllMessages).Report().Element("messages"));
        }

        /// <summary>
        /// Both 303 and 304 are expected to act as markers. Only the files logged after the last
        /// marker count, so old.c and previous.c are dropped.
        /// </summary>
        [Theory]
        [InlineData(303)]
        [InlineData(304)]
        public void CreatedFiles_AreThoseLoggedAfterTheLastMarker_NewestFirst(int marker)
        {
            MessageManager log = new MessageManager();
            foreach (object file in new object[] { "old.c", marker, "previous.c", marker, "com.c", "com.h" })
            {
                // Marker entries use their own number as the message id, and every file entry uses
                // 700. In both cases the value itself is the first parameter.
                log.SendMessage(file is int ? (int)file : 700, MessagePriority.Normal, null, new[] { file });
            }

            // Unlike the Messages setting, MessageProvider hands over the manager itself.
            XElement options = new ReportRun().Set("MessageProvider", log).Report().Element("code-generation-options");
            Assert.Equal(new[] { "com.h", "com.c" }, options.Elements("created-file").Select(file => file.Value));
        }

        #endregion

        #region Options and output

        [Fact]
        public void CodeGenerationOptions_HoldTheFourGeneratorSettingsGroups()
        {
            ReportRun run = new ReportRun();
            foreach (string group in new[] { "TraceFileGenSettings", "SlDataGenSettings", "ComCodeGenSettings", "ChiCodeGenSettings" })
            {
                // Each group holds one entry named after the group, so every expected line shows
                // which group it came from.
                run.Set(group, new Dictionary<string, string> { { group, "on" } });
            }

            XElement options = run.Report().Element("code-generation-options");
            Assert.Equal(new[] { "trace-file-generator-settings TraceFileGenSettings=on", "sl-data-generator-settings SlDataGenSettings=on",
                                 "com-code-generator-settings ComCodeGenSettings=on", "chi-code-generator-settings ChiCodeGenSettings=on" },
                         options.Elements().Skip(4).Select(option => option.Name.LocalName + " " + option.Attribute("name").Value + "=" + option.Attribute("value").Value));
        }

        [Fact]
        public void ViewOptionsAndCrcAlgorithms_OnlyWhenThereIsSomethingToShow()
        {
            XElement report = new ReportRun().Report();
            Assert.Null(report.Element("view-options"));
            Assert.Null(report.Element("crc-algorithms"));

            report = new ReportRun().Set("ViewControllerBuffers", true).Set("CrcHeaderPath", "crc.h")
                                    .Set("CrcAlgorithms", new Dictionary<int, string> { { 1, "CRC_16" } }).Report();
            Assert.Equal("viewControllerBuffers", report.Element("view-options").Element("view").Value);
            // XElement.Value joins the text of all descendants, so key 1 and name CRC_16 read back
            // as "1CRC_16".
            Assert.Equal(new[] { "crc.h", "1CRC_16" }, report.Element("crc-algorithms").Elements().Select(element => element.Value));
        }

        [Fact]
        public void Output_ReportNamesExtensionIsReplaced_AndAnyOutputTypeButHtmlWritesXml()
        {
            // "weekly.v1" loses its extension and becomes weekly.xml. The uppercase "HTML" does
            // not select HTML output, so XML is written.
            ReportRun run = new ReportRun().Set("ReportName", "weekly.v1").Set("OutputType", "HTML");
            run.Generate(ReportRun.Project());

            Assert.Equal(new[] { "weekly.xml" }, Directory.GetFiles(Path.Combine(run.Folder, "report")).Select(Path.GetFileName));
        }

        #endregion
    }
}
