// Stand-in for the host's generator framework (AbstractGenerator): the base classes of a generator
// plug-in and of its settings, the settings' parameters, the code files and the messages a
// generator sends.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTec.Bus.Common.BusDataAccessSupporter.Interfaces.FlexRayDataModel;
using torneTec.FlexRayMM.AbstractGenerator.Interfaces;
using torneTec.FlexRayMM.AbstractGenerator.Interfaces.GenInterfaces;
using torneTec.FlexRayMM.MessageManager.Interfaces;

namespace torneTec.FlexRayMM.AbstractGenerator.Interfaces
{
    #region Interfaces

    /// <summary>
    /// One setting of a generator, kept by its Id.
    /// </summary>
    public interface IGeneratorParameter
    {
        string Id { get; }
        Type Type { get; }
        object Value { get; set; }
    }

    /// <summary>
    /// A file that a generator writes, line by line.
    /// </summary>
    public interface ICodeFile
    {
        void AddCodeLine(ECodeSection section, string line);
    }

    public enum EFileType
    {
        ART_EXPORT
    }

    /// <summary>
    /// The parts of a code file, written in this order.
    /// </summary>
    public enum ECodeSection
    {
        GENERATOR_HEADER
    }

    /// <summary>
    /// A generator could not write all that it made.
    /// </summary>
    public class IncompletedCodeGenerationException : Exception
    {
        public IncompletedCodeGenerationException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }

    /// <summary>
    /// The IDs of the messages that the generators send.
    /// </summary>
    public static class MessageIDList
    {
        public const int REPORT_GENERATED = 1000;
        public const int NO_COMMUNICATION_CONTROLLER = 1001;
    }

    #endregion
}

namespace torneTec.FlexRayMM.AbstractGenerator.Interfaces.GenInterfaces
{
    #region ICodeFileCreator

    /// <summary>
    /// Keeps the code files that a generator makes until they are written.
    /// </summary>
    public interface ICodeFileCreator
    {
        ICodeFile InstantiateCodeFile(EFileType fileType, string path);
        void FlushCode();
        void DeleteCodeFile(ICodeFile codeFile);
    }

    #endregion
}

namespace torneTec.FlexRayMM.AbstractGenerator
{
    #region Generator

    /// <summary>
    /// Base of a generator plug-in: the host creates it with its message manager's send method,
    /// hands it the settings kept with the project and calls GenerateCode.
    /// </summary>
    public abstract class Generator
    {
        protected SendMessage m_SendMessage;
        protected GeneratorSettings m_GeneratorSettings;
        protected ICodeFileCreator m_CodeFileCreator;

        protected Generator(SendMessage sendMessage)
        {
            this.m_SendMessage = sendMessage;
            this.m_CodeFileCreator = new CodeFileCreator();
        }

        /// <summary>
        /// The host reads the settings to save them with the project, and replaces them with the
        /// ones it loads.
        /// </summary>
        public GeneratorSettings GeneratorSettings
        {
            get { return this.m_GeneratorSettings; }
            set { this.m_GeneratorSettings = value; }
        }

        public abstract void ClearDataStructure();

        public abstract void GenerateCode(IKMatrixData kMatrixData, IBusCfgData busCfgData);
    }

    #endregion

    #region GeneratorSettings

    /// <summary>
    /// Base of a generator's settings: its parameters by Id. Id, Version and RelativePath are
    /// saved with the project; AbsolutePath, the project's output folder, is set by the host.
    /// </summary>
    [Serializable]
    public abstract class GeneratorSettings : ISerializable
    {
        protected SendMessage m_SendMessage;
        protected IDictionary<string, IGeneratorParameter> m_GeneratorParametersCollection = new Dictionary<string, IGeneratorParameter>();
        protected IGeneratorParameter m_Id;
        protected IGeneratorParameter m_Version;
        protected IGeneratorParameter m_AbsolutePath;
        protected IGeneratorParameter m_RelativePath;

        protected GeneratorSettings(SendMessage sendMessage)
        {
            this.m_SendMessage = sendMessage;
            this.CreateBaseParameters(string.Empty, string.Empty, string.Empty);
        }

        protected GeneratorSettings(SerializationInfo info, StreamingContext context)
        {
            this.CreateBaseParameters(info.GetString("Id"), info.GetString("Version"), info.GetString("RelativePath"));
        }

        private void CreateBaseParameters(string id, string version, string relativePath)
        {
            this.m_Id = this.AddParameter("Id", id);
            this.m_Version = this.AddParameter("Version", version);
            this.m_AbsolutePath = this.AddParameter("AbsolutePath", string.Empty);
            this.m_RelativePath = this.AddParameter("RelativePath", relativePath);
        }

        private IGeneratorParameter AddParameter(string id, string value)
        {
            IGeneratorParameter parameter = new GeneratorParameter(id, typeof(string), value, false, this.m_SendMessage);
            this.m_GeneratorParametersCollection.Add(id, parameter);
            return parameter;
        }

        /// <summary>
        /// Every parameter of the settings by its Id.
        /// </summary>
        public IDictionary<string, IGeneratorParameter> GeneratorParametersCollection
        {
            get { return this.m_GeneratorParametersCollection; }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", this.m_Id.Value as string);
            info.AddValue("Version", this.m_Version.Value as string);
            info.AddValue("RelativePath", this.m_RelativePath.Value as string);
        }
    }

    #endregion

    #region GeneratorParameter

    public class GeneratorParameter : IGeneratorParameter
    {
        /// <summary>
        /// configurable tells the host's settings dialog whether the user may change the value;
        /// the stand-in has no dialog.
        /// </summary>
        public GeneratorParameter(string id, Type type, object value, bool configurable, SendMessage sendMessage)
        {
            this.Id = id;
            this.Type = type;
            this.Value = value;
        }

        public string Id { get; private set; }
        public Type Type { get; private set; }
        public object Value { get; set; }
    }

    #endregion
}
