/*
 * Keeps the report generator's settings as named parameters registered in the base class's
 * parameter collection and decides which of them are saved. Both constructors first build the
 * unsaved group (messages, provider, paths, CRC and code generation dictionaries, plus Id and
 * Version), which starts from fresh defaults each time. They then create the six saved parameters:
 * from fixed defaults in the ordinary constructor, or from SerializationInfo with the same
 * defaults as fallback when restoring. GetObjectData writes those six after the base data, and the
 * typed properties read each parameter's value back by cast.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;
using torneTec.FlexRayMM.AbstractGenerator;
using torneTec.FlexRayMM.AbstractGenerator.Interfaces;
using torneTec.FlexRayMM.MessageManager.Interfaces;

namespace torneTec.FlexRayMM.ReportGenerator.Internal
{
    /// <summary>
    /// With ISerializable, serialization goes through GetObjectData and the (SerializationInfo,
    /// StreamingContext) constructor instead of copying fields one by one.
    /// </summary>
    [Serializable]
    internal class ReportGeneratorSettings: GeneratorSettings, ISerializable
    {
        /// <summary>
        /// Each field holds the parameter object, not the value; the value lives in the parameter
        /// and the typed properties below read it from there.
        /// </summary>
        private IGeneratorParameter messages;
        private IGeneratorParameter reportName;
        private IGeneratorParameter projectPath;
        private IGeneratorParameter toolName;
        private IGeneratorParameter toolVersion;
        private IGeneratorParameter generateReport;
        private IGeneratorParameter messageProvider;
        private IGeneratorParameter viewControllerBuffers;
        private IGeneratorParameter generateMessages;
        private IGeneratorParameter notes;
        private IGeneratorParameter outputType;
        private IGeneratorParameter crcAlgorithms;
        private IGeneratorParameter crcHeaderPath;
        private IGeneratorParameter includePath;
        private IGeneratorParameter traceFileGenSettings;
        private IGeneratorParameter slDataGenSettings;
        private IGeneratorParameter comCodeGenSettings;
        private IGeneratorParameter chiCodeGenSettings;

        public ReportGeneratorSettings(SendMessage sendMessage)
            : base(sendMessage)
        {
            this.CreateUnsavableParameters();
            
            // Only this constructor sets the relative path; GetFilePath in ReportGenerator
            // combines it under AbsolutePath.
            this.RelativePath = @".\report";
            this.reportName = this.CreateParameter("ReportName",    "report");
            // Defaults to false, so ReportGenerator.GenerateCode writes nothing until this is
            // switched on.
            this.generateReport = this.CreateParameter("GenerateReport", false);
            this.viewControllerBuffers = this.CreateParameter("ViewControllerBuffers", false);
            this.generateMessages = this.CreateParameter("GenerateMessages", false);
            this.notes = this.CreateParameter("Notes", string.Empty);
            // Only the exact value "html" selects the XSLT output in ReportGenerator; "xml" and
            // any other text give raw XML.
            this.outputType = this.CreateParameter("OutputType", "xml");
        }

        #region Construction

        public ReportGeneratorSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { 
            this.CreateUnsavableParameters();

            // Each key falls back to the same default as the ordinary constructor, so data saved
            // without, say, "Notes" restores with an empty string instead of failing.
            this.reportName         = this.CreateParameter("ReportName",    GetString(info, "ReportName", "report"));
            this.generateReport     = this.CreateParameter("GenerateReport", GetBoolean(info, "GenerateReport", false));
            this.viewControllerBuffers = this.CreateParameter("ViewControllerBuffers", GetBoolean(info, "ViewControllerBuffers", false));
            this.generateMessages   = this.CreateParameter("GenerateMessages", GetBoolean(info, "GenerateMessages", false));
            this.notes              = this.CreateParameter("Notes", GetString(info, "Notes", string.Empty));
            this.outputType         = this.CreateParameter("OutputType", GetString(info, "OutputType", "xml"));
        }

        private void CreateUnsavableParameters()
        {
            // Defaults are empty, non-null objects because CreateParameter rejects null; the
            // explicit type registers the interface, for example IList of IMessage, rather than
            // the concrete List.
            this.messages       = this.CreateParameter("Messages", new List<IMessage>(), typeof(IList<IMessage>));
            this.projectPath    = this.CreateParameter("ProjectPath", "");
            this.toolName       = this.CreateParameter("ToolName", "");
            this.toolVersion    = this.CreateParameter("ToolVersion", "");
            // Until another provider is set, messages go nowhere and counts stay zero.
            this.messageProvider = this.CreateParameter("MessageProvider", new NullMessageProvider(), typeof(IMessageManagerMessageProvider));
            this.crcAlgorithms  = this.CreateParameter("CrcAlgorithms", new Dictionary<int,string>(), typeof(IDictionary<int,string>));
            this.crcHeaderPath  = this.CreateParameter("CrcHeaderPath", string.Empty);
            this.includePath     = this.CreateParameter("IncludePath", string.Empty);
            this.traceFileGenSettings  = this.CreateParameter("TraceFileGenSettings", new Dictionary<string,string>(), typeof(IDictionary<string,string>));
            this.slDataGenSettings  = this.CreateParameter("SlDataGenSettings", new Dictionary<string,string>(), typeof(IDictionary<string,string>));
            this.comCodeGenSettings  = this.CreateParameter("ComCodeGenSettings", new Dictionary<string,string>(), typeof(IDictionary<string,string>));
            this.chiCodeGenSettings  = this.CreateParameter("ChiCodeGenSettings", new Dictionary<string,string>(), typeof(IDictionary<string,string>));

            // Id and Version are set after the base constructor on every construction, so restored
            // settings report the four-part version of the assembly now running rather than a
            // saved one.
            this.Id     = "ReportGenerator";
            AssemblyName assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            this.Version = assemblyName.Version.ToString();
        }
        
        #endregion
        
        #region Helper methods

        /// <summary>
        /// Returns the stored string, or the given default when the entry is missing
        /// (SerializationException), cannot be converted (InvalidCastException) or the name is null
        /// (ArgumentNullException); other exceptions still propagate.
        /// </summary>
        private static string GetString(SerializationInfo info, string name, string defaultValue)
        {
            try
            {
                return info.GetString(name);
            }
            catch (ArgumentNullException)
            {
                return defaultValue;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
            catch (SerializationException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Same fallback rule as GetString for booleans: data saved without "ViewControllerBuffers"
        /// restores it as false.
        /// </summary>
        private static bool GetBoolean(SerializationInfo info, string name, bool defaultValue)
        {
            try
            {
                return info.GetBoolean(name);
            }
            catch (ArgumentNullException)
            {
                return defaultValue;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
            catch (SerializationException)
            {
                return defaultValue;
            }
        }

        #endregion
        
        #region ISerializable Members

        /// <summary>
        /// The keys written here must match those read in the deserialization constructor; a
        /// renamed key would silently fall back to its default on load.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("ReportName",     this.reportName.Value as string);
            // The bool casts throw InvalidCastException if the parameter's value was replaced with
            // a non-boolean.
            info.AddValue("GenerateReport", (bool)this.generateReport.Value);
            info.AddValue("ViewControllerBuffers", (bool)this.viewControllerBuffers.Value);
            info.AddValue("GenerateMessages",  (bool)this.generateMessages.Value);
            info.AddValue("Notes",          this.notes.Value as string);
            info.AddValue("OutputType",     this.outputType.Value as string);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// The parameter type is the runtime type of the value, so "report" registers as String and
        /// false as Boolean.
        /// </summary>
        private IGeneratorParameter CreateParameter(string name, object value)
        {
            return this.CreateParameter(name, value, value.GetType());
        }

        private IGeneratorParameter CreateParameter(string name, object value, Type type) 
        {
            // Parameters created through the shorter overloads are always marked configurable.
            return this.CreateParameter(name, value, type, true);
        }

        /// <summary>
        /// Rejects a null value, builds the parameter with the base class's message callback and
        /// adds it to the base collection under the parameter's Id.
        /// </summary>
        private IGeneratorParameter CreateParameter(string name, object value, Type type, bool configurable) 
        {
            if (value == null)
                throw new ArgumentNullException("value");

            IGeneratorParameter p = new GeneratorParameter(name, type, value, configurable, this.m_SendMessage);
            this.m_GeneratorParametersCollection.Add(p.Id, p);
            return p;
        }
        #endregion

        #region IGenericGeneratorSettings Members
        
        /// <summary>
        /// Id, Version, AbsolutePath and RelativePath read and write parameters owned by the base
        /// class rather than fields of this class.
        /// </summary>
        public string Id
        {
            get { return this.m_Id.Value as string; }
            set { this.m_Id.Value = value; }
        }
        
        public string Version
        {
            get { return this.m_Version.Value as string; }
            set { this.m_Version.Value = value; }
        }
        
        public string AbsolutePath
        {
            get { return this.m_AbsolutePath.Value as string; }
        }
        
        public string RelativePath
        {
            get { return this.m_RelativePath.Value as string; }
            set { this.m_RelativePath.Value = value; }
        }

        /// <summary>
        /// The as casts return null instead of throwing if a parameter's value no longer has the
        /// expected type.
        /// </summary>
        public IList<IMessage> Messages
        {
            get { return this.messages.Value as IList<IMessage>; }
        }

        /// <summary>
        /// These read-only properties change only when the value held by the parameter object
        /// itself is changed.
        /// </summary>
        public string ProjectPath
        {
            get { return this.projectPath.Value as string; }
        }

        public string ToolName
        {
            get { return this.toolName.Value as string; }
        }

        public string ReportName
        {
            get { return this.reportName.Value as string; }
        }
        
        public string ToolVersion
        {
            get { return this.toolVersion.Value as string; }
        }
        
        /// <summary>
        /// A direct cast, so a non-boolean value throws here rather than yielding a default.
        /// </summary>
        public bool GenerateReport
        {
            get { return (bool) this.generateReport.Value; }
        }

        public IMessageManagerMessageProvider MessageProvider
        {
            get { return this.messageProvider.Value as IMessageManagerMessageProvider; }
        }
        
        public bool ViewControllerBuffers
        {
            get { return (bool)this.viewControllerBuffers.Value; }
        }
        
        public bool GenerateMessages
        {
            get { return (bool)this.generateMessages.Value; }
        }
        
        public string Notes
        {
            get { return this.notes.Value as string; }
        }

        public string OutputType
        {
            get { return this.outputType.Value as string; }
        }

        /// <summary>
        /// Maps int keys to strings; starts empty and is not written by GetObjectData.
        /// </summary>
        public IDictionary<int, string> CrcAlgorithms
        {
            get { return this.crcAlgorithms.Value as IDictionary<int,string>; }
        }

        public string CrcHeaderPath
        {
            get { return this.crcHeaderPath.Value as string; }
        }

        public string IncludePath
        {
            get { return this.includePath.Value as string; }
        }

        /// <summary>
        /// The four settings dictionaries all start empty on each construction and are left out of
        /// GetObjectData.
        /// </summary>
        public IDictionary<string, string> TraceFileGenSettings
        {
            get { return this.traceFileGenSettings.Value as IDictionary<string,string>; }
        }

        public IDictionary<string, string> SlDataGenSettings
        {
            get { return this.slDataGenSettings.Value as IDictionary<string,string>; }
        }

        public IDictionary<string, string> ComCodeGenSettings
        {
            get { return this.comCodeGenSettings.Value as IDictionary<string,string>; }
        }

        public IDictionary<string, string> ChiCodeGenSettings
        {
            get { return this.chiCodeGenSettings.Value as IDictionary<string,string>; }
        }
        
        #endregion
    }
}
