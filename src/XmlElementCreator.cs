/*
 * Builds an XML report tree rooted at a "report" element from a settings object and two data
 * structures, using one XmlDocument to create every element. GetReport is the main entry point. It
 * sets time, user and machine attributes, then appends the project, controllers, frames, ECUs,
 * messages, view-options and CRC-algorithm sections in that fixed order, skipping any section
 * whose builder returns null. Each section is built top-down by small helpers that read named
 * parameters from IElement nodes and turn enum or numeric values into text through GetTextElement.
 * Each frame is written at most once with an id attribute, and buffers and ECUs point back to it
 * through frame-ref elements that carry the same id.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Xml;
using torneTec.FlexRayMM.MessageManager.Interfaces;
using torneTec.FlexRayMM.DataManager.Interfaces;

namespace torneTec.FlexRayMM.ReportGenerator
{
    /// <summary>
    /// Stateless apart from the two injected fields, so one instance can build several reports for
    /// the same document; the built element is returned and never inserted into the document tree
    /// here.
    /// </summary>
    class XmlElementCreator
    {
        /// <summary>
        /// Factory for every element created below; elements from another document could not be
        /// appended to these without importing them.
        /// </summary>
        private XmlDocument document;
        private SendMessage sendMessage;

        public XmlElementCreator(XmlDocument document, SendMessage sendMessage)
        {
            this.document = document;
            this.sendMessage = sendMessage;
        }

        #region Methods to create XmlElements for the controllers

        /// <summary>
        /// Generates the XmlElement for the controllers
        /// </summary>
        /// <param name="hilDataStructure">IDatastructure of the output file</param>
        /// <returns></returns>
        private XmlElement GetControllers(IDataStructure hilDataStructure)
        {
            XmlElement xmlControllers = document.CreateElement("controllers");
            foreach (IElement controller in hilDataStructure.GetElements(EElementType.CC))
            {
                xmlControllers.AppendChild(GetController(controller));
            }
            return xmlControllers;
        }

        /// <summary>
        /// Generates the XmlElement for one controller
        /// </summary>
        /// <param name="controller">IElement with EElementType.CC</param>
        /// <returns></returns>
        private XmlElement GetController(IElement controller)
        {
            XmlElement xmlController = document.CreateElement("controller");

            xmlController.AppendChild(GetTextElement("name", controller.ShortName));
            // Value is converted with ToString, so the text is whatever the stored object prints,
            // for example an enum member name rather than its number.
            xmlController.AppendChild(GetTextElement("type", controller.GetParameter("CCType").Value.ToString()));
            xmlController.AppendChild(GetTextElement("buffer-count", controller.GetParameter("BuffersNumber").Value.ToString()));
            xmlController.AppendChild(GetUsedBuffers(controller));
            xmlController.AppendChild(GetTextElement("membership", GetMembershipString(controller)));

            return xmlController;
        }

        /// <summary>
        /// The cast unboxes Value, so the parameter must hold a boxed int or the cast throws; -1 is
        /// shown as "RX pool" and any other number is written as its invariant text, for example 3
        /// gives "3".
        /// </summary>
        private string GetMembershipString(IElement controller)
        {
            int hilMembership = (int)controller.GetParameter("CCMembership").Value;

            if (hilMembership == -1)
            {
                return "RX pool";
            }
            else
            {
                return XmlConvert.ToString(hilMembership);
            }
        }

        /// <summary>
        /// Lists every BUF child of the controller in the order GetChilds returns them; a
        /// controller without buffers still gets an empty "used-buffers" element.
        /// </summary>
        private XmlElement GetUsedBuffers(IElement controller)
        {
            XmlElement xmlUsedBuffers = document.CreateElement("used-buffers");

            foreach (IElement hilBuffer in controller.GetChilds(EElementType.BUF))
            {
                xmlUsedBuffers.AppendChild(GetBuffer(hilBuffer));
            }

            return xmlUsedBuffers;
        }

        private XmlElement GetBuffer(IElement hilBuffer)
        {
            XmlElement xmlBuffer = document.CreateElement("buffer");

            xmlBuffer.AppendChild(GetTextElement("number", hilBuffer.GetParameter("BufferNumber").Value.ToString()));
            xmlBuffer.AppendChild(GetTextElement("direction", GetDirectionString(hilBuffer)));
            // Each buffer refers to its AF children by id instead of repeating frame details,
            // which GetFrame writes once under "frames".
            xmlBuffer.AppendChild(GetFrameRefs(hilBuffer.GetChilds(EElementType.AF)));

            return xmlBuffer;
        }

        /// <summary>
        /// Only Out and In map to their own strings; any other direction value, including ones
        /// added to the enum later, is reported as "both".
        /// </summary>
        private string GetDirectionString(IElement hilBuffer)
        {
            switch ((EBufferDirection)hilBuffer.GetParameter("BufferDirection").Value)
            {
                case EBufferDirection.Out:
                    return "out";
                case EBufferDirection.In:
                    return "in";
                default:
                    return "both";
            }
        }

        #endregion

        #region Methods to create XmlElements for the frames
        /// <summary>
        /// Generates the XmlElement for the frames
        /// </summary>
        /// <param name="hilDataStructure">IDatastructure of the output file</param>
        /// <returns></returns>
        private XmlElement GetFrames(IDataStructure hilDataStructure)
        {
            XmlElement xmlFrames = document.CreateElement("frames");
            foreach (IElement hilFrame in hilDataStructure.GetElements(EElementType.AF))
            {
                foreach (var port in GetPorts(hilFrame))
                {
                    if (port.GetParents(EElementType.CFG).Count > 0)
                    {
                        xmlFrames.AppendChild(GetFrame(hilFrame));
                        // Stops after the first matching port so a frame shared by several
                        // configured ports is appended once, keeping the id attributes unique for
                        // frame-ref lookups.
                        break;
                    }
                }
            }
            return xmlFrames;
        }

        /// <summary>
        /// Lazy iterator that yields the OPR parents first and then the IPR parents; because it is
        /// lazy, the break in GetFrames stops the remaining GetParents calls from running.
        /// </summary>
        private IEnumerable<IElement> GetPorts(IElement portChild)
        {
            foreach (EElementType type in new EElementType[] {EElementType.OPR,EElementType.IPR })
            {
                foreach (var port in portChild.GetParents(type))
                {
                    yield return port;
                }
            }
        }

        /// <summary>
        /// Generates the XmlElement for one frame
        /// </summary>
        /// <param name="hilFrame">IElement with EElementType.AF</param>
        /// <returns></returns>
        private XmlElement GetFrame(IElement hilFrame)
        {
            IElement ecuFrame = hilFrame.GetParameter("ECUFrameRef").Value as IElement;
            XmlElement xmlFrame = document.CreateElement("frame");
            // This id is the key that GetFrameRefs writes into every "ref" attribute, so buffers
            // and ECUs resolve to this element.
            xmlFrame.SetAttribute("id", hilFrame.Id);

            xmlFrame.AppendChild(GetTextElement("name", ecuFrame.ShortName));
            xmlFrame.AppendChild(GetTextElement("slot-id", ecuFrame.GetParameter("SlotId").Value.ToString()));
            xmlFrame.AppendChild(GetTextElement("base-cycle", ecuFrame.GetParameter("BaseCycle").Value.ToString()));
            xmlFrame.AppendChild(GetTextElement("cycle-repetition", ecuFrame.GetParameter("CycleRepetition").Value.ToString()));
            xmlFrame.AppendChild(GetTextElement("sync-mode", GetSyncModeString(ecuFrame)));
            xmlFrame.AppendChild(GetTextElement("used-sync-mode", GetUsedSyncModeString(hilFrame)));
            xmlFrame.AppendChild(GetTextElement("triggering-type", GetTriggeringType(ecuFrame)));
            xmlFrame.AppendChild(GetTextElement("frame-type", GetFrameType(ecuFrame)));
            // The CRC elements are optional: each is written only when its parameter value is a
            // boxed int, and is omitted for null or any other type.
            object crcAlgIdObj = hilFrame.GetParameter("RXCRCAlgorithmId").Value;
            if (crcAlgIdObj is int)
            {                
                xmlFrame.AppendChild(GetTextElement("rx-crc-algorithm-index", XmlConvert.ToString((int)crcAlgIdObj)));
            }
            crcAlgIdObj = hilFrame.GetParameter("TXCRCAlgorithmId").Value;
            if (crcAlgIdObj is int)
            {  
                xmlFrame.AppendChild(GetTextElement("tx-crc-algorithm-index", XmlConvert.ToString((int)crcAlgIdObj)));
            }
            return xmlFrame;
        }

        /// <summary>
        /// Returns the frame type as a string.
        /// </summary>
        /// <param name="ecuFrame">An IElement representing a frame.</param>
        /// <returns>The frame type as a string.</returns>
        private string GetFrameType(IElement ecuFrame)
        {
            EFrameContentType hilFrameType = (EFrameContentType)ecuFrame.GetParameter("FrameContentType").Value;
            return hilFrameType.ToString();
        }

        /// <summary>
        /// Maps each known triggering type to its name; an unknown value still produces a
        /// "triggering-type" element, with empty text.
        /// </summary>
        private string GetTriggeringType(IElement ecuFrame)
        {
            switch ((EFrameTriggeringType)ecuFrame.GetParameter("FrameTriggeringType").Value)
            {
                case EFrameTriggeringType.DC:
                    return "DC";
                case EFrameTriggeringType.SC:
                    return "SC";
                case EFrameTriggeringType.DEC:
                    return "DEC";
                case EFrameTriggeringType.DE:
                    return "DE";
                case EFrameTriggeringType.SDC:
                    return "SDC";
                case EFrameTriggeringType.SDEC:
                    return "SDEC";                
                case EFrameTriggeringType.SDE:
                    return "SDE";
                default :
                    return "";
            }
        }

        /// <summary>
        /// The startup flag is read only for sync frames: sync and startup gives "startup-sync",
        /// sync alone gives "sync", and a non-sync frame gives "none" whatever its startup flag
        /// says.
        /// </summary>
        private string GetSyncModeString(IElement ecuFrame)
        {
            if ((bool)ecuFrame.GetParameter("IsSyncFrame").Value)
            {
                if ((bool)ecuFrame.GetParameter("IsStartUpFrame").Value)
                {
                    return "startup-sync";
                }
                else 
                {
                    return "sync";
                }
            }
            return "none";
        }

        /// <summary>
        /// Uses the same three strings as GetSyncModeString so the configured and the used sync
        /// mode can be compared directly; values outside the three known members fall back to
        /// "none".
        /// </summary>
        private string GetUsedSyncModeString(IElement hilFrame)
        {
            switch ((EFlexRayKeySlotType)hilFrame.GetParameter("FlexRayKeyFrameType").Value)
            {
                case EFlexRayKeySlotType.None :
                    return "none";
                case EFlexRayKeySlotType.Sync :
                    return "sync";
                case EFlexRayKeySlotType.StartUpSync :
                    return "startup-sync";
                default :
                    return "none";
            }
        }

        /// <summary>
        /// Element name is "frames", the same as the top-level section, but here it holds only
        /// "frame-ref" children with a "ref" attribute; an empty list gives an empty "frames"
        /// element.
        /// </summary>
        private XmlElement GetFrameRefs(IList<IElement> hilFrames)
        {
            XmlElement xmlFrameRefs = document.CreateElement("frames");
            XmlElement frameRef;
            foreach (IElement hilFrame in hilFrames)
            {
                frameRef = document.CreateElement("frame-ref");
                frameRef.SetAttribute("ref", hilFrame.Id);
                xmlFrameRefs.AppendChild(frameRef);
            }
            return xmlFrameRefs;
        }

        #endregion

        #region Methods to create XmlElements for the project

        /// <summary>
        /// Reads board and controller types from torneTecNode, which GetReport passes as the first
        /// SLV element of the HIL structure, and the network file name from the first CL element of
        /// the ECU structure, so both lists must be non-empty.
        /// </summary>
        public XmlElement GetProject(ReportGeneratorSettings settings, IElement torneTecNode, IDataStructure  ecuDataStructure)
        {
            XmlElement project = document.CreateElement("project");

            project.AppendChild(GetTextElement("project-path", settings.ProjectPath));
            project.AppendChild(GetTextElement("fibex-path", ecuDataStructure.GetElements(EElementType.CL)[0].GetParameter("ECUNetworkFileName").Value.ToString()));
            project.AppendChild(GetTextElement("processor-board-type", torneTecNode.GetParameter("BoardType").Value.ToString()));
            project.AppendChild(GetTextElement("io-board-type", torneTecNode.GetParameter("IOBoardType").Value.ToString()));
            project.AppendChild(GetTextElement("controller-module", torneTecNode.GetParameter("CCType").Value.ToString()));
            project.AppendChild(GetTextElement("tool-name", settings.ToolName));
            project.AppendChild(GetTextElement("tool-version", settings.ToolVersion));
            // The include path is optional, so neither null nor an empty string produces an
            // element.
            if (!string.IsNullOrEmpty(settings.IncludePath))
            {
                project.AppendChild(GetTextElement("include-path", settings.IncludePath));
            }
            // Writes one "created-file" element per path, in the order GetCreatedFilePaths returns
            // them.
            foreach (string path in GetCreatedFilePaths(settings))
            {
                project.AppendChild(GetTextElement("created-file", path));
            }
            return project;
        }

        /// <summary>
        /// Walks the message log from its last entry backwards, collecting the first parameter of
        /// every message with ID 700 until a message with ID 303 or 304 is reached; with three 700
        /// messages after the last 304 the result holds three paths, newest-logged first.
        /// </summary>
        private IList<string> GetCreatedFilePaths(ReportGeneratorSettings settings)
        {
            IList<string> ret = new List<string>();
            //need at least the create config message in current rtp, since the creation of the files is done later,
            //messages are not ordered each time, so we need to search the correct one that is added after the current configuration
            List<IMessage> messages = new List<IMessage>(settings.MessageProvider.AllMessages);
            messages.Reverse();
            foreach (IMessage message in messages)
            {
                if ((int)message.MessageID == 700)
                {
                    // The "as" cast gives null when the first parameter is not a string, and that
                    // null still goes into the list.
                    ret.Add(message.Parameters[0] as string);
                }
                // The ID 700 check runs first, but the two tests cannot both match one message;
                // with no 303 or 304 in the log, every ID 700 message is collected.
                if ((int)message.MessageID == 303 || (int)message.MessageID == 304)
                {
                    //current configuration is found
                    break;
                }
            }
            return ret;
        }

        #endregion

        #region Methods to create XmlElements for the ECUs

        /// <summary>
        /// Generates the XmlElements for the ECUS
        /// </summary>
        /// <param name="hilDataStructure">IDatastructure of the output file</param>
        /// <returns></returns>
        private XmlElement GetEcus(IDataStructure hilDataStructure)
        {
            //Creates a dictionary with the ECUs as keys and a list of frames they used for sending as values
            IDictionary<IElement, IList<IElement>> outFrames = new Dictionary<IElement, IList<IElement>>();

            //Creates a dictionary with the ECUs as keys and a list of frames they used for receiving as values
            IDictionary<IElement, IList<IElement>> inFrames = new Dictionary<IElement, IList<IElement>>();

            // Keeps ECUs in first-seen order, output ports before input ports, which decides the
            // order of "ecu" elements; the dictionaries alone would not keep this order.
            IList<IElement> ecus = new List<IElement>();

            foreach (IElement output in hilDataStructure.GetElements(EElementType.OPR))
            {
                // Same filter as GetFrames: only ports that have a CFG parent count, so ECUs
                // linked only to unconfigured ports do not appear.
                if (output.GetParents(EElementType.CFG).Count > 0)
                {
                    // The "as" cast gives null when ECURef is not an IElement, and Dictionary
                    // rejects a null key, so every configured port needs a valid ECU reference.
                    IElement hilEcu = output.GetParameter("ECURef").Value as IElement;

                    if (!ecus.Contains(hilEcu))
                    {
                        ecus.Add(hilEcu);
                    }
                    IList<IElement> hilFrames;

                    if (!outFrames.TryGetValue(hilEcu, out hilFrames))
                    {
                        hilFrames = new List<IElement>();
                        outFrames.Add(hilEcu, hilFrames);
                    }

                    // Contains keeps each frame once per ECU even when several output ports of the
                    // same ECU carry the same frame.
                    foreach (IElement hilFrame in output.GetChilds(EElementType.AF))
                    {
                        if (!hilFrames.Contains(hilFrame))
                        {
                            hilFrames.Add(hilFrame);
                        }
                    }
                }
            }

            // Mirrors the output loop for IPR ports; an ECU that appears only here gets no
            // outFrames entry.
            foreach (IElement input in hilDataStructure.GetElements(EElementType.IPR))
            {
                if (input.GetParents(EElementType.CFG).Count > 0)
                {
                    IElement hilEcu = input.GetParameter("ECURef").Value as IElement;

                    if (!ecus.Contains(hilEcu))
                    {
                        ecus.Add(hilEcu);
                    }
                    IList<IElement> hilFrames;

                    if (!inFrames.TryGetValue(hilEcu, out hilFrames))
                    {
                        hilFrames = new List<IElement>();
                        inFrames.Add(hilEcu, hilFrames);
                    }

                    foreach (IElement hilFrame in input.GetChilds(EElementType.AF))
                    {
                        if (!hilFrames.Contains(hilFrame))
                        {
                            hilFrames.Add(hilFrame);
                        }
                    }
                }
            }

            // Returning null makes GetReport leave out the "ecus" section instead of writing an
            // empty one.
            if (ecus.Count == 0)
            {
                return null;
            }

            XmlElement xmlEcus = document.CreateElement("ecus");

            // Read once here instead of once per ECU, since every ECU is compared against the same
            // id.
            string xcpMaster = GetXCPMaster(hilDataStructure);

            foreach (IElement ecu in ecus)
            {
                IList<IElement> hilOutFrames;
                IList<IElement> hilInFrames;

                // TryGetValue sets the list to null when the ECU has no entry for that direction,
                // and GetEcu treats null as no outputs or no inputs.
                outFrames.TryGetValue(ecu, out hilOutFrames);
                inFrames.TryGetValue(ecu, out hilInFrames);
                xmlEcus.AppendChild(GetEcu(ecu, hilOutFrames, hilInFrames, xcpMaster));
            }

            return xmlEcus;
        }

        /// <summary>
        /// Generates the XmlElement for one ECU
        /// </summary>
        /// <param name="hilEcu">Could be any IElement object</param>
        /// <param name="hilOutFrames">List of the frames this ECU is using for sending</param>
        /// <param name="hilInFrames">List of the frames this ECU is using for receiving</param>
        /// <returns></returns>
        private XmlElement GetEcu(IElement ecu, IList<IElement> hilOutFrames, IList<IElement> hilInFrames, string xcpMasterECUId)
        {
            XmlElement xmlEcu = document.CreateElement("ecu");

            xmlEcu.AppendChild(GetTextElement("name", ecu.ShortName));

            if (ecu.Id.Equals(xcpMasterECUId))
            {
                xmlEcu.SetAttribute("isXCPMaster", "true");
            }
            else
            {
                xmlEcu.SetAttribute("isXCPMaster", "false");
            }

            if (hilOutFrames != null)
            {
                XmlElement xmlOutputs = document.CreateElement("outputs");
                xmlOutputs.AppendChild(GetFrameRefs(hilOutFrames));
                // The membership attribute describes the whole direction but is taken from the
                // first frame only, so a list that has an entry but no frames would fail on index
                // 0.
                string membership = GetMembership(ecu, hilOutFrames[0], true);
                xmlOutputs.SetAttribute("membership", membership);
                xmlEcu.AppendChild(xmlOutputs);
            }

            if (hilInFrames != null)
            {
                XmlElement xmlInputs = document.CreateElement("inputs");
                xmlInputs.AppendChild(GetFrameRefs(hilInFrames));
                string membership = GetMembership(ecu, hilInFrames[0], false);
                xmlInputs.SetAttribute("membership", membership);
                xmlEcu.AppendChild(xmlInputs);
            }

            return xmlEcu;
        }

        /// <summary>
        /// Returns "not used" when no port links the frame to the ECU. The TX branch writes the
        /// output's CCMembership as is, while the RX branch turns the input's "-1" into "RX pool";
        /// for example an input membership of -1 gives "RX pool" and 2 gives "2".
        /// </summary>
        private string GetMembership(IElement ecu, IElement hilFrame, bool getTXMembership)
        {
            string membership = "not used";

            if (getTXMembership)
            {
                // FirstOrDefault uses the ECU's Equals against the raw parameter value, so a value
                // that is not an IElement simply never matches.
                IElement hilOutput = hilFrame.GetParents(EElementType.OPR).FirstOrDefault(output => ecu.Equals(output.GetParameter("ECURef").Value));

                if (hilOutput != null)
                {
                    membership = hilOutput.GetParameter("CCMembership").Value.ToString();
                }
            }
            else
            {
                IList<IElement> inputObjects = hilFrame.GetParents(EElementType.IPR);

                foreach (IElement input in inputObjects)
                {
                    IElement hilEcu = input.GetParameter("ECURef").Value as IElement;

                    // Calls Equals on the referenced ECU, so each IPR parent of the frame needs a
                    // non-null ECURef.
                    if (hilEcu.Equals(ecu))
                    {
                        membership = input.GetParameter("CCMembership").Value.ToString();

                        // Both branches stop at the first input of this ECU, so later inputs of
                        // the same ECU on this frame are never checked.
                        if (!membership.Equals("-1"))
                        {
                            break;
                        }
                        else
                        {
                            membership = "RX pool";
                            break;
                        }
                    }
                }
            }

            return membership;
        }

        /// <summary>
        /// Gets the ECU used as XCP master returns string.Empty if there's no ECU configured as XCP master.
        /// </summary>
        /// <param name="hilContainer"></param>
        /// <returns></returns>
        private string GetXCPMaster(IDataStructure hilContainer)
        {
            string ret = string.Empty;
            //Just one controller possible, since torneTec hardware can only be connected to one cluster
            string objectId = (string)hilContainer.GetElements(EElementType.HCL)[0].GetParameter("XCPMasterNodeId").Value;
            if (objectId != null)
            {
                ret = objectId;
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// Generates the XmlElement for the logged messages
        /// </summary>
        /// <param name="settings">Specifies the object with the logged messages</param>
        /// <returns></returns>
        private XmlElement GetMessages(ReportGeneratorSettings settings)
        {
            if ((settings.Messages.Count == 0) || (!settings.GenerateMessages))
            {
                return null;
            }

            XmlElement xmlMessages = document.CreateElement("messages");

            //Remove all priority 2 Messages, these are added after the creation and will describe parts that have to be described 
            //in the documentation if needed. It is not necessary to make a detailed description of managing the FlexRayMM.

            foreach (IMessage message in settings.Messages)
            {
                // Messages with SuccessInfo or AlwaysLog priority are skipped, so through this
                // path GetPriorityString only sees SuccessInfo when called elsewhere.
                if ((message.Priority != MessagePriority.SuccessInfo) && (message.Priority != MessagePriority.AlwaysLog))
                {
                    xmlMessages.AppendChild(GetXmlMessage(message));
                }

            }
            return xmlMessages;
        }

        /// <summary>
        /// Generates the XmlElement for one message.
        /// </summary>
        /// <param name="message">IMessage object</param>
        /// <returns></returns>
        private XmlElement GetXmlMessage(IMessage message)
        {
            XmlElement hilMessage = document.CreateElement("message");

            // RoundtripKind keeps the DateTime kind in the text, for example a UTC offset for
            // local times or "Z" for UTC, so readers can restore the exact instant.
            hilMessage.AppendChild(GetTextElement("time", XmlConvert.ToString(message.SendingTime, XmlDateTimeSerializationMode.RoundtripKind)));
            hilMessage.AppendChild(GetTextElement("priority", GetPriorityString(message)));
            hilMessage.AppendChild(GetTextElement("source-component", GetSourceModuleName(message)));
            hilMessage.AppendChild(GetTextElement("text", message.MessageText));

            return hilMessage;
        }

        /// <summary>
        /// A missing source module is written as the literal "&lt;None&gt;"; setting it through
        /// InnerText escapes the angle brackets in the output.
        /// </summary>
        private string GetSourceModuleName(IMessage message)
        {
            if (message.SourceModul != null)
            {
                return message.SourceModul.ToString();
            }
            else
            {
                return "<None>";
            }
        }

        /// <summary>
        /// Returns the string for the priority.
        /// </summary>
        /// <param name="message">IMessage object</param>
        /// <returns></returns>
        private string GetPriorityString(IMessage message)
        {
            if ((message.Priority == MessagePriority.Success) || (message.Priority == MessagePriority.SuccessInfo))
            {
                return "normal";
            }
            else if (message.Priority == MessagePriority.Warning)
            {
                return "warning";
            }
            else
            {
                return "error";
            }
        }

        /// <summary>
        /// Generates the root XmlElement for the xml file.
        /// </summary>
        /// <param name="settings">ReportGeneratorSettings object.</param>
        /// <param name="ecuDataStructure">IDataStructure of the output file</param>
        /// <param name="hilDataStructure">IDataStructure of the output file</param>
        /// <returns>XmlElement object</returns>
        public XmlElement GetReport(ReportGeneratorSettings settings, IDataStructure ecuDataStructure, IDataStructure hilDataStructure)
        {
            XmlElement xmlReport = document.CreateElement("report");

            // Uses local time with RoundtripKind, so the attribute carries the machine's UTC
            // offset.
            xmlReport.SetAttribute("time", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
            xmlReport.SetAttribute("user", Environment.UserName);
            // Joins the machine name and the user's domain name with a dot.
            xmlReport.SetAttribute("machine", Environment.MachineName + "." + Environment.UserDomainName);

            // SetAttribute needs a value, so Notes should not be null here.
            xmlReport.SetAttribute("notes", settings.Notes);
            // The order of these calls fixes the section order in the report. Project, controllers
            // and frames always come back as elements, while ecus, messages, view-options and CRC
            // algorithms may be null and are then skipped.
            AppendChildIfNotNull(xmlReport, GetProject(settings, hilDataStructure.GetElements(EElementType.SLV)[0], ecuDataStructure));
            AppendChildIfNotNull(xmlReport, GetControllers(hilDataStructure));
            AppendChildIfNotNull(xmlReport, GetFrames(hilDataStructure));
            AppendChildIfNotNull(xmlReport, GetEcus(hilDataStructure));
            AppendChildIfNotNull(xmlReport, GetMessages(settings));
            AppendChildIfNotNull(xmlReport, GetViewOptions(settings));
            AppendChildIfNotNull(xmlReport, GetCrcAlgorithms(settings));
            return xmlReport;
        }

        /// <summary>
        /// Generates the view options for the xml file.
        /// </summary>
        /// <param name="settings">ReportGeneratorSettings object.</param>
        /// <returns>XmlElement object</returns>
        private XmlElement GetViewOptions(ReportGeneratorSettings settings)
        {
            XmlElement viewOptions = document.CreateElement("view-options");

            if (settings.ViewControllerBuffers)
            {
                viewOptions.AppendChild(GetTextElement("view", "viewControllerBuffers"));
            }
            if (viewOptions.ChildNodes.Count == 0)
            {
                return null;
            }
            else
            {
                return viewOptions;
            }
        }

        /// <summary>
        /// The section appears only for a non-null, non-empty collection; the header path element
        /// comes first, then one "crc-algorithm" per pair in the collection's enumeration order.
        /// </summary>
        private XmlElement GetCrcAlgorithms(ReportGeneratorSettings settings)
        {
            if ((settings.CrcAlgorithms != null) && (settings.CrcAlgorithms.Count > 0))
            {
                XmlElement crcAlgorithms = document.CreateElement("crc-algorithms");
                crcAlgorithms.AppendChild(GetTextElement("crc-header-path", settings.CrcHeaderPath));
                foreach (KeyValuePair<int, string> pair in settings.CrcAlgorithms)
                {
                    crcAlgorithms.AppendChild(GetCrcAlgorithm(pair.Key, pair.Value));
                }
                return crcAlgorithms;
            }
            return null;
        }

        /// <summary>
        /// The index is written with XmlConvert so it always uses invariant digits, for example 5
        /// gives "5".
        /// </summary>
        private XmlElement GetCrcAlgorithm(int index, string name)
        {
            XmlElement hilCrcAlg = document.CreateElement("crc-algorithm");
            
            hilCrcAlg.AppendChild(GetTextElement("index", XmlConvert.ToString(index)));
            hilCrcAlg.AppendChild(GetTextElement("name", name));

            return hilCrcAlg;
        }

        /// <summary>
        /// Adds the child element to the parent element, if the child element is not null
        /// </summary>
        /// <param name="parent">The parent element.</param>
        /// <param name="child">The child element.</param>
        private void AppendChildIfNotNull(XmlElement parent, XmlElement child)
        {
            if (child != null)
            {
                parent.AppendChild(child);
            }
        }

        /// <summary>
        /// Generates a XmlElement with a name and a value.
        /// </summary>
        /// <param name="name">Name of the XmlElement.</param>
        /// <param name="text">The inner Text of the XmlElement.</param>
        /// <returns></returns>
        private XmlElement GetTextElement(string name, string text)
        {
            XmlElement hilElement = document.CreateElement(name);
            hilElement.InnerText = text;
            return hilElement;
        }
    }
}
