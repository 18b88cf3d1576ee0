/*
 * Runs whole jobs of the report generator through ReportRun and checks what each job leaves
 * behind: the files in the run's output folder, the report's content, and the messages sent to the
 * run's MessageManager. Every test builds its own ReportRun, so each gets a fresh temporary folder
 * and an empty message list. Each test either reads the written report back or checks that the
 * folder stayed empty.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using torneTec.FlexRayMM.AbstractGenerator.Interfaces;
using torneTec.FlexRayMM.MessageManager.Interfaces;
using Xunit;

namespace ReportGeneratorTests
{
    /// <summary>
    /// One test a job of the plug-in.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void XmlReport_IsWrittenWithTheModelsValues_AndReported()
        {
            ReportRun run = new ReportRun();
            XElement report = run.Report();

            Assert.Equal("net.xml", report.Element("project").Element("fibex-path").Value);
            Assert.Equal("1006", report.Element("project").Element("processor-board-type").Value);
            XElement controller = report.Element("controllers").Element("controller");
            Assert.Equal("CC1", controller.Element("name").Value);
            // Descendants reaches the BufferNumber values of buf1 and buf2 in Model, in document
            // order: 4, then 7.
            Assert.Equal(new[] { "4", "7" }, controller.Descendants("number").Select(number => number.Value));
            // The ports' CCMembership values are 1, 1, -1 and 2. The expected text holds 1 only
            // once, shows -1 as "RX pool", and brackets the list because the values differ.
            Assert.Equal("[1 RX pool 2]", controller.Element("membership").Value);
            Assert.Equal(new[] { "EngineData", "BrakeData" }, report.Element("frames").Elements().Select(frame => frame.Element("name").Value));
            Assert.Equal(new[] { "10", "20" }, report.Element("frames").Elements().Select(frame => frame.Element("slot-id").Value));
            // The hw ECU (HIL) is in Model but is not expected here; it has no port.
            Assert.Equal(new[] { "Engine", "Brake", "Gateway" }, report.Element("ecus").Elements().Select(ecu => ecu.Element("name").Value));
            // A successful run is expected to send exactly one message, and no other.
            IMessage message = Assert.Single(run.Manager.AllMessages);
            Assert.Equal(MessageIDList.REPORT_GENERATED, message.MessageID);
            // The relative path default @".\report" is joined as text without being normalised, so
            // the expected parameter keeps the ".\" in it.
            Assert.Equal(Path.Combine(run.Folder, @".\report", "report.xml"), message.Parameters[0]);
        }

        [Fact]
        public void HtmlReport_IsWrittenThroughTheStylesheet()
        {
            // The lowercase "html" selects HTML output. ReportRuleTests expects "HTML" to still
            // write XML.
            ReportRun run = new ReportRun().Set("OutputType", "html");
            run.Generate(ReportRun.Project());

            string html = File.ReadAllText(Path.Combine(run.Folder, "report", "report.html"));
            // The HTML file is expected instead of the XML file, not in addition to it.
            Assert.False(File.Exists(Path.Combine(run.Folder, "report", "report.xml")));
            Assert.Contains("<td>CC1</td>", html);
            Assert.Contains("<td>EngineData</td>", html);
            Assert.Contains("<td>BrakeData</td>", html);
        }

        [Fact]
        public void GenerateReportOff_WritesAndSendsNothing()
        {
            ReportRun run = new ReportRun().Set("GenerateReport", false);
            run.Generate(ReportRun.Project());

            // Not even the report subfolder may be created when GenerateReport is off.
            Assert.Empty(Directory.EnumerateFileSystemEntries(run.Folder));
            Assert.Empty(run.Manager.AllMessages);
        }

        [Fact]
        public void NoCommunicationController_IsAnError_AndNothingIsWritten()
        {
            ReportRun run = new ReportRun();
            XDocument project = ReportRun.Project();
            // Removing cc1 is possible because no element in Model refers to it. A dangling ref
            // would make ProjectFileLoader fail on its objectsById lookup.
            ReportRun.Node(project, "cc1").Remove();
            run.Generate(project);

            IMessage message = Assert.Single(run.Manager.AllMessages);
            Assert.Equal(MessageIDList.NO_COMMUNICATION_CONTROLLER, message.MessageID);
            Assert.Equal(MessagePriority.ERROR, message.Priority);
            Assert.Empty(Directory.EnumerateFileSystemEntries(run.Folder));
        }

        [Fact]
        public void UnwritableOutputFolder_ThrowsIncompletedCodeGeneration()
        {
            ReportRun run = new ReportRun();
            // A plain file is placed where the output folder should be, so no directory can be
            // created at that path. The failure is expected as IncompletedCodeGenerationException
            // rather than as a raw I/O exception.
            string file = Path.Combine(run.Folder, "file");
            File.WriteAllText(file, string.Empty);
            run.Set("AbsolutePath", file);

            Assert.Throws<IncompletedCodeGenerationException>(() => run.Generate(ReportRun.Project()));
        }
    }
}
