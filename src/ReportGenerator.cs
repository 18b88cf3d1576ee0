/*
 * Builds an XML report of the bus configuration and KMatrix data and writes it through the base
 * class's code file creator, either as XML or as HTML made with an embedded XSLT. GenerateCode
 * stops unless GenerateReport is set and at least one communication controller exists; it then
 * assembles a document with declaration, stylesheet instruction, comment and the report element
 * from XmlElementCreator. WriteDocumentToFile turns that document into a stream, copies it line by
 * line into a code file, flushes it and then deletes the code file entry. Settings come from
 * ClearDataStructure, which the constructor calls.
 */
using System;
using System.Collections.Generic;
using torneTec.FlexRayMM.AbstractGenerator;
using torneTec.FlexRayMM.AbstractGenerator.Interfaces;
using torneTec.Bus.Common.BusDataAccessSupporter.Interfaces.FlexRayDataModel;
using torneTec.FlexRayMM.MessageManager.Interfaces;
using System.Xml;
using torneTec.FlexRayMM.ReportGenerator.Internal;
using System.Xml.Xsl;
using System.IO;

namespace torneTec.FlexRayMM.ReportGenerator
{
    #region Public interface - ReportGenerator

    public class ReportGenerator : Generator
    {   
        #region Constructor

        public ReportGenerator(SendMessage sendMessage)
            : base(sendMessage)
        {
            this.ClearDataStructure();
        }

        #endregion

        #region Helper methods

        public override void ClearDataStructure()
        {
            // Replaces the settings with a new default instance, so every earlier change is lost.
            this.m_GeneratorSettings = new ReportGeneratorSettings(this.m_SendMessage);
        }

        public override void GenerateCode(IKMatrixData kMatrixData, IBusCfgData busCfgData)
        {
            // The accessors are built before the GenerateReport check, so their construction,
            // which can throw on a KMatrix without top nodes, runs even when the report is off.
            BDASAccessors accessorObj = new BDASAccessors(busCfgData, kMatrixData);
            // Short-circuit order means IsDataValid, and its error message, runs only when the
            // report is enabled.
            if ((!this.Settings.GenerateReport) || (!this.IsDataValid(accessorObj)))
            {
                return;
            }
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmlDec = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDoc.AppendChild(xmlDec);
            // Names the same stylesheet that html output applies from the assembly's resources.
            XmlProcessingInstruction stylesheetPI = xmlDoc.CreateProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"frctreport_small.xsl\"");
            xmlDoc.AppendChild(stylesheetPI);
            XmlComment copyrightComment = xmlDoc.CreateComment(Strings.CopyrightText);
            xmlDoc.AppendChild(copyrightComment);
            XmlElementCreator xmlElementCreator = new XmlElementCreator(xmlDoc, this.m_SendMessage, accessorObj);
            XmlElement reportElement = xmlElementCreator.GetReport(this.Settings, kMatrixData, busCfgData);
            // Appended last as the single root element, after the declaration, instruction and
            // comment.
            xmlDoc.AppendChild(reportElement);
            this.WriteDocumentToFile(xmlDoc);
        }

        private void WriteDocumentToFile(XmlDocument document)
        {
            Stream resultStream;
            string fileType;
            // A case-sensitive exact match: "HTML" or "htm" falls through to XML.
            if (this.Settings.OutputType.Equals("html"))
            {
                resultStream = this.transformWithXslt(document, "frctreport_small");
                fileType = ".html";
            }
            else
            {
                resultStream = new MemoryStream();
                document.Save(resultStream);
                fileType = ".xml";
            }
            // Save leaves the stream at its end; without rewinding, the reader would copy no
            // lines.
            resultStream.Seek(0L, SeekOrigin.Begin);


            ICodeFile codeFile = this.m_CodeFileCreator.InstantiateCodeFile(EFileType.ART_EXPORT, this.GetFilePath(fileType));
            WriteStreamToCodeFile(resultStream, codeFile);
            try
            {
                this.m_CodeFileCreator.FlushCode();
                // Sent only after FlushCode returns without exception.
                this.m_SendMessage(MessageIDList.REPORT_GENERATED, MessagePriority.CUSTOMER_INFO, this, new object[] { this.GetFilePath(fileType) });

            }
            catch (IncompletedCodeGenerationException e)
            {
                throw new IncompletedCodeGenerationException(e);

            }
            finally
            {
                // Runs whether or not the flush succeeded, so the code file entry is removed in
                // both cases.
                this.m_CodeFileCreator.DeleteCodeFile(codeFile);
            }
        }

        /// <summary>
        /// Line endings are dropped and each line becomes one code line in the GENERATOR_HEADER
        /// section.
        /// </summary>
        private static void WriteStreamToCodeFile(Stream stream, ICodeFile codeFile)
        {
            StreamReader sr = new StreamReader(stream);
            string readLine = sr.ReadLine();
            while (readLine != null)
            {
                codeFile.AddCodeLine(ECodeSection.GENERATOR_HEADER, readLine);
                readLine = sr.ReadLine();
            }
        }

        /// <summary>
        /// Example: AbsolutePath "C:\proj", RelativePath ".\report" and ReportName "report" with
        /// ".html" give "C:\proj\.\report\report.html"; ChangeExtension also replaces any dot
        /// suffix already in ReportName, so "v1.final" becomes "v1.html".
        /// </summary>
        private string GetFilePath(string fileExtension)
        {
            string filePath = Path.Combine(this.Settings.AbsolutePath, this.Settings.RelativePath);
            filePath = Path.Combine(filePath, this.Settings.ReportName);
            filePath = Path.ChangeExtension(filePath, fileExtension);
            return filePath;
        }

        private Stream transformWithXslt(XmlDocument sourceDocument, string xsltName)
        {
            XslCompiledTransform transformer = new XslCompiledTransform();
            transformer.Load(this.GetXsltDocumentFromName(xsltName));

            MemoryStream result = new MemoryStream();
            XmlTextWriter textWriter = new XmlTextWriter(result, null);
            transformer.Transform(sourceDocument, textWriter);
            result.Seek(0L, SeekOrigin.Begin);

            return result;
        }

        private XmlDocument GetXsltDocumentFromName(string xsltName)
        {
            // The resource name is the fixed namespace prefix plus the name and ".xsl"; an unknown
            // name gives a null stream, and loading it fails.
            Stream xslt = this.GetType().Assembly.GetManifestResourceStream("torneTec.FlexRayMM.ReportGenerator.Internal.XsltResources." + xsltName + ".xsl");
            XmlDocument xsltDoc = new XmlDocument();
            xsltDoc.Load(xslt);
            return xsltDoc;
        }

        #endregion

        #region Properties

        private ReportGeneratorSettings Settings
        {
            get { return this.m_GeneratorSettings as ReportGeneratorSettings; }
        }

        /// <summary>
        /// The loop returns true on the first controller node, so it only tests that the sequence
        /// is non-empty; null or empty sends NO_COMMUNICATION_CONTROLLER as an error and returns
        /// false.
        /// </summary>
        private bool IsDataValid(BDASAccessors accessorObj)
        {
            IEnumerable<TorneTec.Hbc.Data.IObjectBase> ccNodes = accessorObj.BusCfgDataCcIfc.TopNodes;
            if (ccNodes != null)
            {
                foreach (TorneTec.Hbc.Data.IObjectBase ccNode in ccNodes)
                {                        
                    return true;
                }
            }

            this.m_SendMessage(MessageIDList.NO_COMMUNICATION_CONTROLLER, MessagePriority.ERROR, this, null);
            return false;
        }

        #endregion
    }
    #endregion
}
