/*
 * Checks the program's start and the settings the host keeps with a project. Program.Main runs the
 * generator on a project file and an output folder. SaveSettings and LoadSettings write and read a
 * parameter collection, and ClearDataStructure puts every parameter back to its default. The value
 * arrays in these tests are matched to SavedParameters by position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ReportGeneratorExample;
using torneTec.FlexRayMM.AbstractGenerator.Interfaces;
using Xunit;

namespace ReportGeneratorTests
{
    /// <summary>
    /// The start, and the settings that the host keeps with the project.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The order of these names must match the expected value arrays below, entry by entry.
        /// </summary>
        private static readonly string[] SavedParameters = { "ReportName", "GenerateReport", "ViewControllerBuffers", "GenerateMessages", "Notes", "OutputType", "RelativePath" };

        /// <summary>
        /// sample-project.xml is expected next to the test binaries.
        /// </summary>
        private static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample-project.xml");

        /// <summary>
        /// Sets every saved parameter except GenerateReport, which ReportRun already turns on, to a
        /// value other than its default.
        /// </summary>
        private static ReportRun ChangedSettings()
        {
            return new ReportRun().Set("ReportName", "weekly").Set("ViewControllerBuffers", true).Set("GenerateMessages", true)
                                  .Set("Notes", "checked").Set("OutputType", "html").Set("RelativePath", "out");
        }

        [Fact]
        public void Start_OnTheSample_WritesTheReport_AndKeepsTheSavedSettings()
        {
            string folder = Directory.CreateTempSubdirectory("report-start").FullName;
            // Main takes the project path and then the output folder, and returns 0 on success.
            Assert.Equal(0, Program.Main(new[] { Sample, folder }));
            XElement report = XDocument.Load(Path.Combine(folder, "report", "report.xml")).Root;
            Assert.Equal(new[] { "project", "controllers", "frames", "ecus", "messages", "view-options", "crc-algorithms", "code-generation-options" },
                         report.Elements().Select(element => element.Name.LocalName));

            XDocument project = XDocument.Load(Sample);
            // With the Notes setting removed from the copied project, the test expects the notes
            // attribute to read the sentence checked below.
            project.Root.Element("settings").Element("Notes").Remove();
            project.Save(Path.Combine(folder, "project.xml"));
            Assert.Equal(0, Program.Main(new[] { Path.Combine(folder, "project.xml"), folder }));
            report = XDocument.Load(Path.Combine(folder, "report", "report.xml")).Root;
            Assert.Equal("Sample configuration of the powertrain bus", report.Attribute("notes").Value);

            // The second argument names the copied project file rather than a folder, and the
            // expected exit code is 1.
            Assert.Equal(1, Program.Main(new[] { Sample, Path.Combine(folder, "project.xml") }));
        }

        [Fact]
        public void SavedSettings_LoadTheirValues_AndTheDefaultOfAMissingKey()
        {
            ReportRun run = ChangedSettings();
            // The settings file is written into the run's own temporary folder under the program's
            // fixed file name.
            string path = Path.Combine(run.Folder, Program.SettingsFileName);
            Program.SaveSettings(path, run.Generator.GeneratorSettings);
            IDictionary<string, IGeneratorParameter> loaded = Program.LoadSettings(path, run.Generator.GeneratorSettings.GetType()).GeneratorParametersCollection;
            Assert.Equal(new object[] { "weekly", true, true, true, "checked", "html", "out" }, SavedParameters.Select(id => loaded[id].Value));

            XDocument saved = XDocument.Load(path);
            // Matching on LocalName finds the Notes element whatever namespace it was saved in.
            saved.Root.Elements().Single(element => element.Name.LocalName == "Notes").Remove();
            saved.Save(path);
            // A key missing from the file is expected to load with its default value, the empty
            // string.
            Assert.Equal(string.Empty, Program.LoadSettings(path, run.Generator.GeneratorSettings.GetType()).GeneratorParametersCollection["Notes"].Value);
        }

        [Fact]
        public void ClearDataStructure_BringsBackTheDefaults()
        {
            ReportRun run = ChangedSettings();
            run.Generator.ClearDataStructure();

            IDictionary<string, IGeneratorParameter> parameters = run.Generator.GeneratorSettings.GeneratorParametersCollection;
            // These defaults match the ones ReportRun.Report relies on: name "report", output
            // "xml" and relative path @".\report".
            Assert.Equal(new object[] { "report", false, false, false, string.Empty, "xml", @".\report" }, SavedParameters.Select(id => parameters[id].Value));
        }
    }
}
