// The start: does the host's part around the report generator. It loads a project file's bus
// configuration and network description, keeps the generator's settings beside the output, replays
// the tool's log and runs the generator.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using torneTec.Bus.Common.BusDataAccessSupporter.Interfaces.FlexRayDataModel;
using torneTec.FlexRayMM.AbstractGenerator;
using torneTec.FlexRayMM.AbstractGenerator.Interfaces;
using torneTec.FlexRayMM.MessageManager.Interfaces;
using torneTec.FlexRayMM.ReportGenerator;

namespace ReportGeneratorExample
{
    public static class Program
    {
        /// <summary>
        /// Read from the output folder before a run if present and rewritten after it, so a folder
        /// keeps its generator settings between runs.
        /// </summary>
        public const string SettingsFileName = "ReportGenerator.settings.xml";

        /// <summary>
        /// dotnet run --project example -- PROJECT.xml OUTPUT-FOLDER
        /// </summary>
        public static int Main(string[] args)
        {
            // Any other argument count prints the usage and returns 1 before any file is read.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- PROJECT.xml OUTPUT-FOLDER");
                return 1;
            }
            try
            {
                Run(args[0], args[1]);
                return 0;
            }
            catch (Exception e)
            {
                // Any failure inside Run ends with only its message on standard error and exit
                // code 1.
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        public static void Run(string projectPath, string outputFolder)
        {
            XDocument project = XDocument.Load(projectPath);
            IBusCfgData busCfgData;
            IKMatrixData kMatrixData;
            ProjectFileLoader.Load(project, out busCfgData, out kMatrixData);

            MessageManager manager = new MessageManager();
            // The generator reports through this manager, which is also handed to it below as
            // MessageProvider.
            ReportGenerator generator = new ReportGenerator(manager.SendMessage);
            string settingsPath = Path.Combine(outputFolder, SettingsFileName);
            if (File.Exists(settingsPath))
            {
                // Deserialized as the runtime type of the current settings, so the file must come
                // from that type; it replaces the defaults before any parameter is set.
                generator.GeneratorSettings = LoadSettings(settingsPath, generator.GeneratorSettings.GetType());
            }
            IDictionary<string, IGeneratorParameter> parameters = generator.GeneratorSettings.GeneratorParametersCollection;
            ApplySettings(parameters, project.Root.Elements("settings").Elements());
            // Set after ApplySettings, so these six values override same-named project settings.
            parameters["AbsolutePath"].Value = Path.GetFullPath(outputFolder);
            parameters["ProjectPath"].Value = Path.GetFullPath(projectPath);
            parameters["ToolName"].Value = "FlexRayMM example host";
            parameters["ToolVersion"].Value = typeof(Program).Assembly.GetName().Version.ToString();
            parameters["MessageProvider"].Value = manager;
            parameters["Messages"].Value = (IList<IMessage>)manager.AllMessages;

            // Replays the logged messages before generation: id read as an int, priority parsed by
            // enum member name (case-sensitive), each parameter element's text passed as a string
            // in file order.
            foreach (XElement message in project.Root.Elements("messages").Elements("message"))
            {
                manager.SendMessage((int)message.Attribute("id"), Enum.Parse<MessagePriority>((string)message.Attribute("priority")), null,
                                    message.Elements("parameter").Select(parameter => (object)parameter.Value).ToArray());
            }
            // Subscribed only after the replay, so replayed messages are not printed to the
            // console.
            manager.NewMessageReceived += message => Console.WriteLine(message.Priority + ": " + message.MessageText);
            generator.GenerateCode(kMatrixData, busCfgData);
            // Reached only if generation does not throw, so a failed run leaves the earlier
            // settings file untouched.
            SaveSettings(settingsPath, generator.GeneratorSettings);
        }

        /// <summary>
        /// Sets each parameter named by a settings element from its text, converted to the
        /// parameter's type; the entry elements of a dictionary parameter are added to it.
        /// </summary>
        private static void ApplySettings(IDictionary<string, IGeneratorParameter> parameters, IEnumerable<XElement> settings)
        {
            foreach (XElement setting in settings)
            {
                // An element name that is not a parameter Id throws KeyNotFoundException.
                IGeneratorParameter parameter = parameters[setting.Name.LocalName];
                IDictionary dictionary = parameter.Value as IDictionary;
                if (dictionary != null)
                {
                    // Key type is the first generic argument of the declared type: with
                    // Dictionary<int, string>, key="7" becomes the int 7 and the value stays text.
                    // A repeated key overwrites; existing entries are kept.
                    Type keyType = parameter.Type.GetGenericArguments()[0];
                    foreach (XElement entry in setting.Elements("entry"))
                    {
                        dictionary[Convert.ChangeType((string)entry.Attribute("key"), keyType, CultureInfo.InvariantCulture)] = entry.Value;
                    }
                }
                else
                {
                    // Invariant culture makes "1.5" convert to the double 1.5 whatever the
                    // machine's locale.
                    parameter.Value = Convert.ChangeType(setting.Value, parameter.Type, CultureInfo.InvariantCulture);
                }
            }
        }

        public static GeneratorSettings LoadSettings(string path, Type settingsType)
        {
            using (XmlReader reader = XmlReader.Create(path))
            {
                return (GeneratorSettings)new DataContractSerializer(settingsType).ReadObject(reader);
            }
        }

        public static void SaveSettings(string path, GeneratorSettings settings)
        {
            // Made absolute first because a bare file name has an empty directory part, on which
            // CreateDirectory would throw.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
            {
                new DataContractSerializer(settings.GetType()).WriteObject(writer, settings);
            }
        }
    }
}
