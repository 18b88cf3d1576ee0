/*
 * Builds the XML elements of a FlexRay configuration report from bus-configuration and KMatrix
 * data, read through the shared accessor object. GetReport is the public entry. It creates the
 * root "report" element, stamps it with time, user, machine and notes, and then appends the
 * project, controllers, frames, ECUs, messages, view-options, CRC and code-generation sections in
 * that fixed order. Every builder creates its nodes from the same XmlDocument, so the nodes can be
 * appended to one another. Builders for optional sections return null, and AppendChildIfNotNull
 * drops those sections. Frames are described in full once in the frames section; buffers and ECUs
 * point to them through "frame-ref" elements whose ref attribute holds the frame Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using TorneTec.Hbc.Data;
using torneTec.Bus.Common.BusDataAccessSupporter.Interfaces.FlexRayDataModel;
using torneTec.Bus.Common.BusDataAccessSupporterBase.Interfaces.Common;
using torneTec.FlexRayMM.AbstractGenerator.CommonHelpers;
using torneTec.FlexRayMM.AbstractGenerator.Interfaces.GenInterfaces;
using torneTec.FlexRayMM.FlexRayDataModel.Interfaces;
using torneTec.FlexRayMM.MessageManager.Interfaces;

namespace torneTec.FlexRayMM.ReportGenerator.Internal
{
    /// <summary>
    /// An instance is bound to one XmlDocument because an XmlElement created by one document cannot
    /// be appended into the tree of another. The elements it returns are created by that document
    /// but stay unattached until a caller appends them.
    /// </summary>
    internal class XmlElementCreator 
    {
        /// <summary>
        /// Factory for every element built here; GetReport does not insert its result into this
        /// document, so the caller has to do that.
        /// </summary>
        private XmlDocument document;
        private SendMessage sendMessage;
        /// <summary>
        /// Single source of all configuration reads: each "...Ifc" member exposes Data accessors
        /// that read attribute values and Relations accessors that navigate parent/child links
        /// between objects.
        /// </summary>
        private BDASAccessors accessorObj;

        /// <summary>
        /// The references are stored as given and not checked here; a null document or accessor
        /// surfaces only when the first builder method dereferences it.
        /// </summary>
        public XmlElementCreator(XmlDocument document, SendMessage sendMessage, BDASAccessors p_accessorObj)
        {
            this.document = document;
            this.sendMessage = sendMessage;
            this.accessorObj = p_accessorObj;
        }

        /// <summary>
        /// Emits one controller element per top node of the controller interface, in the order the
        /// accessor yields them; with no controllers the "controllers" element is still returned
        /// empty, so this section always appears in the report.
        /// </summary>
        private XmlElement GetControllers()
        {
			XmlElement controllers = document.CreateElement("controllers");
			foreach (var topNode in accessorObj.BusCfgDataCcIfc.TopNodes) 
			{
				controllers.AppendChild(GetController(topNode));
			}
            return controllers;
        }

        /// <summary>
        /// Child order is fixed as name, type, buffer-count, used-buffers, membership; anything
        /// reading the report by position depends on it.
        /// </summary>
        private XmlElement GetController(IObjectBase controller)
        {
            XmlElement xmlController = document.CreateElement("controller");
            xmlController.AppendChild(GetTextElement("name", accessorObj.BusCfgDataCcIfc.Data.ShortName.GetValue(controller)));
            xmlController.AppendChild(GetTextElement("type", accessorObj.BusCfgDataCcIfc.Data.CCType.GetValue(controller)
                                                                                .ToString()));
            xmlController.AppendChild(GetTextElement("buffer-count",
														accessorObj.BusCfgDataCcIfc.Data.BuffersNumber.GetValue(controller)
                                                                        .ToString()));
            xmlController.AppendChild(GetUsedBuffers(controller));
            xmlController.AppendChild(GetTextElement("membership", GetMembershipString(controller)));
            return xmlController;
        }

        /// <summary>
        /// Formats the membership ids of the controller. A single id maps -1 to "RX pool", 0 to
        /// "NONE" and any other value to its number. Several ids are joined inside brackets, e.g.
        /// {-1, 3, 5} gives "[RX pool 3 5]". No ids leaves the empty string.
        /// </summary>
        private string GetMembershipString(IObjectBase controller)
        {
            string membership = ""; 
            var ccMemberShipIds = CommonDMChecker.GetMembershipIdsByController(controller);
            if (ccMemberShipIds.Count() == 1)
            {
                if (ccMemberShipIds.First() == -1)
                {
                    membership = "RX pool";
                }
                else if (ccMemberShipIds.First() == 0)
                {
                    membership = "NONE";
                }
                else
                {
                    membership = ccMemberShipIds.First().ToString();
                }
            }
            else if (ccMemberShipIds.Count() > 1)
            {
                membership = "[";
                foreach (var memberShip in ccMemberShipIds)
                {
                    if (memberShip == -1)
                    {
                        membership += "RX pool ";
                    }
                    else if (memberShip == 0)
                    {
                        membership += "NONE ";
                    }
                    else if (memberShip > 0)
                    {
                        membership += memberShip + " ";
                    }
                }
                // Every list item is written with a trailing space, so the last character is cut
                // before closing: "[RX pool 3 " becomes "[RX pool 3]".
                membership = membership.Substring(0, membership.Length - 1) + "]";
            }
            return membership;
        }

        /// <summary>
        /// Lists the buffers that the controller-to-buffer relation gives as children of this
        /// controller, each rendered by GetBuffer.
        /// </summary>
        private XmlElement GetUsedBuffers(IObjectBase controller)
        {
            XmlElement usedBuffers = document.CreateElement("used-buffers");
            IEnumerable<IObjectBase> hilBuffers = accessorObj.BusCfgDataCcIfc.Relations.IsParentOfBusCfgCCBuffer.Children(controller);
            foreach (var hilBuffer in hilBuffers)
            {
                usedBuffers.AppendChild(GetBuffer(hilBuffer));
            }
            return usedBuffers;
        }

        /// <summary>
        /// Requires a buffer number on every buffer: a null number makes .Value throw
        /// InvalidOperationException. Frames are written here only as references into the frames
        /// section.
        /// </summary>
        private XmlElement GetBuffer(IObjectBase hilBuffer)
        {
            XmlElement buffer = document.CreateElement("buffer");
            buffer.AppendChild(GetTextElement("number",
                                              accessorObj.BusCfgCcBufferIfc.Data.BufferNumber.GetValue(hilBuffer).Value.
                                                  ToString()));
            buffer.AppendChild(GetTextElement("direction", GetDirectionString(hilBuffer)));
            buffer.AppendChild(GetFrameRefs(accessorObj.BusCfgCcBufferIfc.Relations.IsParentOfBusCfgFrame.Children(hilBuffer)));
			buffer.AppendChild(GetTextElement("channelId", accessorObj.BusCfgCcBufferIfc.Data.Channel.GetValue(hilBuffer)));
            return buffer;
        }

        /// <summary>
        /// Transmit maps to "out", Receive to "in" and every other enum value to "both"; a null
        /// direction makes .Value throw.
        /// </summary>
        private string GetDirectionString(IObjectBase hilBuffer)
        {
            EBufferDirection? direction = accessorObj.BusCfgCcBufferIfc.Data.BufferDirection.GetValue(hilBuffer);
            switch (direction.Value)
            {
                case EBufferDirection.Transmit:
                    return "out";
                case EBufferDirection.Receive:
                    return "in";
                default:
                    return "both";
            }
        }

        /// <summary>
        /// A bus-config frame is written only if at least one of its ports has a communication
        /// task. The break after the first such port makes sure each frame is appended at most
        /// once, however many of its ports qualify.
        /// </summary>
        private XmlElement GetFrames(IBusCfgData lbusCfgData, IKMatrixData lKMatrixData)
        {
            XmlElement frames = document.CreateElement("frames");
            foreach (var hilFrame in accessorObj.BusCfgFrameIfc.TopNodes)
            {
                IEnumerable<IObjectBase> ports = GetPorts(hilFrame);
                foreach (var port in ports)
                {
                    IEnumerable<IObjectBase> communicationTasks = accessorObj.BusCfgAbstractPortIfc.Relations.IsChildOfBusCfgCommunicationTask.Children(port);
                    if (communicationTasks.Count() > 0)
                    {
                        XmlElement frame = GetFrame(hilFrame, lKMatrixData);
                        frames.AppendChild(frame);
                        break;
                    }
                }
            }
            return frames;
        }

		/// <summary>
		/// Yields the frame's related ports lazily, so the relation is queried again each time the
		/// result is enumerated.
		/// </summary>
		private IEnumerable<IObjectBase> GetPorts(IObjectBase portChild)
        {
           foreach (var child in accessorObj.BusCfgFrameIfc.Relations.IsChildOfBusCfgAbstractPort.Children(portChild))
            {
                yield return child;
            }
        }

		/// <summary>
		/// Merges two views of one frame. The bus-config frame supplies the id, the key-slot mode
		/// and the CRC indices. The first KMatrix frame it references supplies the name, slot,
		/// cycles, sync flags, triggering and content type. First() throws if the frame has no
		/// KMatrix frame reference.
		/// </summary>
		private XmlElement GetFrame(IObjectBase hilFrame, IKMatrixData lkMatrixData)
        {
			var ecuFrame = accessorObj.BusCfgFrameIfc.Relations.ECUFrameRef.Children(hilFrame).First();
          	// The channel string has to be known before the triggering type, because the channel-2
          	// triggering value is used only for a frame on channel "B".
          	string channelID = GetChannelID(ecuFrame);
            XmlElement frame = document.CreateElement("frame");
            frame.SetAttribute("id", accessorObj.BusCfgFrameIfc.Data.Id.GetValue(hilFrame));
            frame.AppendChild(GetTextElement("name", accessorObj.KMatrixFrameIfc.Data.ShortName.GetValue(ecuFrame)));
			frame.AppendChild(GetTextElement("slot-id", accessorObj.KMatrixFrameIfc.Data.SlotId.GetValue(ecuFrame).ToString()));
            frame.AppendChild(GetTextElement("base-cycle", accessorObj.KMatrixFrameIfc.Data.BaseCycle.GetValue(ecuFrame).ToString()));
            frame.AppendChild(GetTextElement("cycle-repetition", accessorObj.KMatrixFrameIfc.Data.CycleRepetition.GetValue(ecuFrame).ToString()));
            frame.AppendChild(GetTextElement("sync-mode", GetSyncModeString(ecuFrame)));
            frame.AppendChild(GetTextElement("used-sync-mode", GetUsedSyncModeString(hilFrame)));
			frame.AppendChild(GetTextElement("triggering-type", GetTriggeringType(ecuFrame, lkMatrixData, channelID)));
			frame.AppendChild(GetTextElement("frame-type", GetFrameType(ecuFrame)));
			// CRC index elements are written only when the index is set; XmlConvert formats the
			// number without culture-specific characters.
			if (accessorObj.BusCfgFrameIfc.Data.RXCRCAlgorithmId.GetValue(hilFrame).HasValue)
				frame.AppendChild(GetTextElement("rx-crc-algorithm-index", XmlConvert.ToString(accessorObj.BusCfgFrameIfc.Data.RXCRCAlgorithmId.GetValue(hilFrame).Value)));
			if (accessorObj.BusCfgFrameIfc.Data.TXCRCAlgorithmId.GetValue(hilFrame).HasValue)
				frame.AppendChild(GetTextElement("tx-crc-algorithm-index", XmlConvert.ToString(accessorObj.BusCfgFrameIfc.Data.TXCRCAlgorithmId.GetValue(hilFrame).Value)));
            return frame;
        }

		private string GetFrameType(IObjectBase ecuFrame)
		{
			return accessorObj.KMatrixFrameIfc.Data.FrameContentType.GetValue(ecuFrame).ToString();
		}

		/// <summary>
		/// Starts from PSE_Triggering and replaces it with FrameTriggeringType when that value is
		/// set. It then switches to FrameTriggeringTypeCh2 only if that is set, the channel string
		/// is exactly "B" and more than one channel is in use. A frame whose channel string joins
		/// two names never equals "B", so it keeps the first value.
		/// </summary>
		private string GetTriggeringType(IObjectBase ecuFrame, IKMatrixData lKmatrixData, string channelID)
		{
			EFrameTriggeringType frameTriggeringType = EFrameTriggeringType.PSE_Triggering;
            if (accessorObj.KMatrixFrameIfc.Data.FrameTriggeringType.GetValue(ecuFrame).HasValue)
            {
            	frameTriggeringType = accessorObj.KMatrixFrameIfc.Data.FrameTriggeringType.GetValue(ecuFrame).Value;
            }

            if (accessorObj.KMatrixFrameIfc.Data.FrameTriggeringTypeCh2.GetValue(ecuFrame).HasValue &&
                channelID.Equals("B") && CommonDMChecker.MoreThanOneChannelIsUsed(lKmatrixData))
            {
                frameTriggeringType = accessorObj.KMatrixFrameIfc.Data.FrameTriggeringTypeCh2.GetValue(ecuFrame).Value;
            }

            return EnumToString(frameTriggeringType);
        }
        /// <summary>
        /// Returns the Description of the enum member's DescriptionAttribute, or the member name
        /// when there is none. The member is found by its ToString name, so the argument must be a
        /// defined member of an enum; otherwise GetField returns null and the next line throws.
        /// </summary>
        private string EnumToString(object enumeration)
        {
            Type type = enumeration.GetType();
            FieldInfo fi = type.GetField(enumeration.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0) { return attributes[0].Description; }
            else { return enumeration.ToString(); }
        }

        /// <summary>
        /// IsStartUpFrame is read only for sync frames, so a startup flag on a non-sync frame is
        /// ignored and the result is "none". IsSyncFrame itself must be set, or .Value throws.
        /// </summary>
        private string GetSyncModeString(IObjectBase ecuFrame)
        {
            bool isSyncFrame = accessorObj.KMatrixFrameIfc.Data.IsSyncFrame.GetValue(ecuFrame).Value;
            if (isSyncFrame)
            {
                bool isStartupSync = accessorObj.KMatrixFrameIfc.Data.IsStartUpFrame.GetValue(ecuFrame).Value;
                if (isStartupSync)
                {
                    return "startup-sync";
                }
                return "sync";
            }
            return "none";
        }

        /// <summary>
        /// Reports the key-slot usage configured on the bus-config frame, as opposed to the KMatrix
        /// frame's own sync flags reported by GetSyncModeString. An enum value not listed in the
        /// switch also yields "none".
        /// </summary>
        private string GetUsedSyncModeString(IObjectBase hilFrame)
        {
            EFlexRayKeySlotType eFlexRayKeySlotType = accessorObj.BusCfgFrameIfc.Data.FlexRayKeyFrameType.GetValue(hilFrame).Value;
            switch (eFlexRayKeySlotType)
            {
                case EFlexRayKeySlotType.non:
                    return "none";
                case EFlexRayKeySlotType.sync:
                    return "sync";
                case EFlexRayKeySlotType.startup:
                    return "startup-sync";
            }
            return "none";
        }

        /// <summary>
        /// Writes only the Id of each frame as a ref attribute pointing into the frames section; an
        /// empty sequence gives an empty "frames" element.
        /// </summary>
        private XmlElement GetFrameRefs(IEnumerable<IObjectBase> hilFrames)
        {
            XmlElement frames = document.CreateElement("frames");
            foreach (var hilFrame in hilFrames)
            {
                XmlElement frameRef = document.CreateElement("frame-ref");
                frameRef.SetAttribute("ref", accessorObj.BusCfgFrameIfc.Data.Id.GetValue(hilFrame));
                frames.AppendChild(frameRef);
            }
            return frames;
        }

        /// <summary>
        /// Reads the first top node of the KMatrix root, bus-config root, node, cluster and
        /// project-settings interfaces; First() throws if any of them is empty. The board types,
        /// controller module and static slot length are read with .Value, so each must be set.
        /// </summary>
        public XmlElement GetProject(ReportGeneratorSettings settings, IKMatrixData lkMatrixData, IBusCfgData lbusCfgData)
        {
            XmlElement project = document.CreateElement("project");
            project.AppendChild(GetTextElement("project-path", settings.ProjectPath));
            // The FIBEX path is read from KMatrixRootData, while format and version below are read
            // from the first KMatrix root top node.
            project.AppendChild(GetTextElement("fibex-path",accessorObj.KMatrixRootIfc.Data.ECUNetworkFileName.GetValue(accessorObj.KMatrixRootData).ToString()));
			var kMatrixRoot = accessorObj.KMatrixRootIfc.TopNodes.First();
			var busCfgRoot = accessorObj.BusCfgRootIfc.TopNodes.First();
			// Format and version are joined with one space; an unset part leaves only the space
			// around it.
			project.AppendChild(GetTextElement("fibex-type-and-version", 
                accessorObj.KMatrixRootIfc.Data.ECUNetworkFileFormat.GetValue(kMatrixRoot) +
                " " + accessorObj.KMatrixRootIfc.Data.ECUNetworkFileVersion.GetValue(kMatrixRoot)));

		    var node = accessorObj.BusCfgDatadSPACENodeIfc.TopNodes.First();
			project.AppendChild(GetTextElement("processor-board-type",
				                               accessorObj.BusCfgDatadSPACENodeIfc.Data.BoardType.GetValue(node).Value.
					                               ToString()));
			project.AppendChild(GetTextElement("io-board-type",
				                               accessorObj.BusCfgDatadSPACENodeIfc.Data.IOBoardType.GetValue(node).Value.
					                               ToString()));

			project.AppendChild(GetTextElement("controller-module",
				                               accessorObj.BusCfgDatadSPACENodeIfc.Data.CCType.GetValue(node).Value.
					                               ToString()));
            project.AppendChild(GetTextElement("tool-name", settings.ToolName));
            project.AppendChild(GetTextElement("tool-version", settings.ToolVersion));
			
            XmlElement safetyMargin = document.CreateElement("safety-margin");
            // Each margin keeps "Not-Defined" unless its factor has a value, in which case the
            // factor's text form is written.
            string rxSafetyMargin = "Not-Defined";
            string txSafetyMargin = "Not-Defined";
            if (accessorObj.BusCfgRootIfc.Data.RXSlotSafetyMarginFactor.GetValue(busCfgRoot).HasValue)
            {
                rxSafetyMargin = accessorObj.BusCfgRootIfc.Data.RXSlotSafetyMarginFactor.GetValue(busCfgRoot).ToString();
            }

            if (accessorObj.BusCfgRootIfc.Data.TXSlotSafetyMarginFactor.GetValue(busCfgRoot).HasValue)
            {
                txSafetyMargin = accessorObj.BusCfgRootIfc.Data.TXSlotSafetyMarginFactor.GetValue(busCfgRoot).ToString();
            }

		    var top = accessorObj.KMatrixClusterIfc.TopNodes.First();
			// The slot length and both margins go into attributes of a single "safety-margin"
			// element.
			safetyMargin.SetAttribute("slot-length", accessorObj.KMatrixClusterIfc.Data.GdStaticSlot.GetValue(top).Value.ToString());
            safetyMargin.SetAttribute("in-slot-multiples-rx", rxSafetyMargin);
            safetyMargin.SetAttribute("in-slot-multiples-tx", txSafetyMargin);
            project.AppendChild(safetyMargin);

            // The include-path element is left out when the path is null or empty.
            if (!string.IsNullOrEmpty(settings.IncludePath))
            {
                project.AppendChild(GetTextElement("include-path", settings.IncludePath));
            }

            project.AppendChild(GetTextElement("configuration-id", GetConfigurationId()));

            return project;
        }


        /// <summary>
        /// Copies the provider's messages and reverses them, then walks that list and collects the
        /// first parameter of every message with ID 700. It stops at the first message with ID 303
        /// or 304. Example: provider order [303, 700(a), 304, 700(b), 700(c)] gives [c, b]. A first
        /// parameter that is not a string is added as null.
        /// </summary>
        private IList<string> GetCreatedFilePaths(ReportGeneratorSettings settings)
        {
            IList<string> createdFiles = new List<string>();
            List<IMessage> messageList = new List<IMessage>(settings.MessageProvider.AllMessages);
            messageList.Reverse();
            foreach (IMessage message in messageList)
            {
                if (message.MessageID == 700)
                {
                    createdFiles.Add(message.Parameters[0] as string);
                }
                if (message.MessageID == 303 || message.MessageID == 304)
                {
                    break;
                }
            }
            return createdFiles;
        }

        /// <summary>
        /// Adds one element per pair, named by the category, with the key and value as the name and
        /// value attributes, in the dictionary's enumeration order.
        /// </summary>
        public void AppendCodeGenXMLInstance(IDictionary<string, string> genSettings, string xmlCategory, XmlElement codeGenOptions)
        {
            foreach (KeyValuePair<string, string> pair in genSettings)
            {
                XmlElement xmlInstance = document.CreateElement(xmlCategory);
                xmlInstance.SetAttribute("name", pair.Key);
                xmlInstance.SetAttribute("value", pair.Value);
                codeGenOptions.AppendChild(xmlInstance);
            }
        }

        /// <summary>
        /// Writes four fixed report-generator settings, then the trace-file, sl-data, com-code and
        /// chi-code generator dictionaries, then one "created-file" element per collected path.
        /// </summary>
        public XmlElement GetCodeGenerationOptions(ReportGeneratorSettings settings)
        {
            XmlElement codeGenOptions = document.CreateElement("code-generation-options");
            XmlElement reportGenGeneralOptions = document.CreateElement("report-generator-settings");

            reportGenGeneralOptions.SetAttribute("name", "Generate log messages");
            reportGenGeneralOptions.SetAttribute("value", settings.GenerateMessages.ToString());
            codeGenOptions.AppendChild(reportGenGeneralOptions);

            // Each setting needs a freshly created element: appending the same node again would
            // move it instead of adding a second entry.
            reportGenGeneralOptions = document.CreateElement("report-generator-settings");
            reportGenGeneralOptions.SetAttribute("name", "Notes");
            // Notes and ReportName are converted with ToString(), so a null value throws here.
            reportGenGeneralOptions.SetAttribute("value", settings.Notes.ToString());
            codeGenOptions.AppendChild(reportGenGeneralOptions);

            reportGenGeneralOptions = document.CreateElement("report-generator-settings");
            reportGenGeneralOptions.SetAttribute("name", "Report name");
            reportGenGeneralOptions.SetAttribute("value", settings.ReportName.ToString());
            codeGenOptions.AppendChild(reportGenGeneralOptions);

            reportGenGeneralOptions = document.CreateElement("report-generator-settings");
            reportGenGeneralOptions.SetAttribute("name", "View controller buffers");
            reportGenGeneralOptions.SetAttribute("value", settings.ViewControllerBuffers.ToString());
            codeGenOptions.AppendChild(reportGenGeneralOptions);

            AppendCodeGenXMLInstance(settings.TraceFileGenSettings, "trace-file-generator-settings", codeGenOptions);
            AppendCodeGenXMLInstance(settings.SlDataGenSettings, "sl-data-generator-settings", codeGenOptions);
            AppendCodeGenXMLInstance(settings.ComCodeGenSettings, "com-code-generator-settings", codeGenOptions);
            AppendCodeGenXMLInstance(settings.ChiCodeGenSettings, "chi-code-generator-settings", codeGenOptions);

            foreach (string path in GetCreatedFilePaths(settings))
            {
                codeGenOptions.AppendChild(GetTextElement("created-file", path));
            }

            return codeGenOptions;
        }

		/// <summary>
		/// Collects the ECUs whose ports take part in a communication task, keeping first-seen
		/// order with out-ports scanned before in-ports. Each ECU is mapped to its distinct
		/// out-frames and in-frames. Returns null when no ECU qualifies, so the report leaves out
		/// the ecus section.
		/// </summary>
		private XmlElement GetEcus(IBusCfgData lbusCfgData)
        {
			IDictionary<IObjectBase, IList<IObjectBase>> outFrames = new Dictionary<IObjectBase, IList<IObjectBase>>();
			IDictionary<IObjectBase, IList<IObjectBase>> inFrames = new Dictionary<IObjectBase, IList<IObjectBase>>();
			IList<IObjectBase> hilECUs = new List<IObjectBase>();

			foreach (var port in lbusCfgData.Entities.OutPort.TopNodes)
            {	
				// The relations object is cast to the out-port relation interface because the
				// communication-task, ECU and frame links used here are taken from it.
				var communicationTasks = ((IBusCfgOutPortRelations)accessorObj.BusCfgOutPortIfc.Relations).IsChildOfBusCfgCommunicationTask.Children(port);
				if (communicationTasks.Count() > 0)
                {
					// Each port's first ECU reference decides its owner; First() throws for a port
					// without one.
					var ecu = ((IBusCfgOutPortRelations)accessorObj.BusCfgOutPortIfc.Relations).ECURef.Children(port).First();
					if (!hilECUs.Contains(ecu))
                        hilECUs.Add(ecu);

					// Get-or-create lets all ports of one ECU share one list, and the Contains
					// check keeps frames unique: two out-ports of ECU E carrying F and F, G give
					// [F, G].
					IList<IObjectBase> outFrameList;
					if (!outFrames.TryGetValue(ecu, out outFrameList))
					{
						outFrameList = new List<IObjectBase>();
						outFrames.Add(ecu, outFrameList);
					}
					var frames = ((IBusCfgOutPortRelations)accessorObj.BusCfgOutPortIfc.Relations).IsParentOfBusCfgFrame.Children(port);
					foreach (var frame in frames)
						if (!outFrameList.Contains(frame))
							outFrameList.Add(frame);
				}
            }

			foreach (var port in lbusCfgData.Entities.InPort.TopNodes)
            {
				var communicationTasks = ((IBusCfgInPortRelations)accessorObj.BusCfgInPortIfc.Relations).IsChildOfBusCfgCommunicationTask.Children(port);
				if (communicationTasks.Count() > 0)
                {
					var ecu = ((IBusCfgInPortRelations)accessorObj.BusCfgInPortIfc.Relations).ECURef.Children(port).First();
					if (!hilECUs.Contains(ecu))
                        hilECUs.Add(ecu);

					IList<IObjectBase> inFrameList;
					if (!inFrames.TryGetValue(ecu, out inFrameList))
					{
						inFrameList = new List<IObjectBase>();
						inFrames.Add(ecu, inFrameList);
					}

					var frames = ((IBusCfgInPortRelations)accessorObj.BusCfgInPortIfc.Relations).IsParentOfBusCfgFrame.Children(port);
					foreach (var frame in frames)
						if (!inFrameList.Contains(frame))
							inFrameList.Add(frame);
                }
            }

            if (hilECUs.Count == 0)
                return null;

            XmlElement ecus = document.CreateElement("ecus");
            // The XCP master id is looked up once and compared against every ECU below.
            string xcpMasterECUId = GetXCPMaster();

            foreach (var hilECU in hilECUs)
            {
			    IList<IObjectBase> hilOutFrames;
				// TryGetValue leaves the list null for an ECU that has only in-ports or only
				// out-ports; GetEcu uses that null to leave out the matching outputs or inputs
				// element.
				outFrames.TryGetValue(hilECU, out hilOutFrames);
			    IList<IObjectBase> hilInFrames;
				inFrames.TryGetValue(hilECU, out hilInFrames);

                ecus.AppendChild(GetEcu(hilECU, hilOutFrames, hilInFrames, xcpMasterECUId));
            }
            return ecus;
        }

        /// <summary>
        /// The membership attribute of outputs and inputs is taken from the first frame of each
        /// list only, so every frame in one direction is reported with that single value.
        /// </summary>
        private XmlElement GetEcu(IObjectBase ecu, IList<IObjectBase> hilOutFrames, IList<IObjectBase> hilInFrames, string xcpMasterECUId)
        {
            XmlElement xmlEcu = document.CreateElement("ecu");
            xmlEcu.AppendChild(
                GetTextElement("name", accessorObj.BusCfgEcuIfc.Data.ShortName.GetValue(ecu)));
			// Every ECU gets the isXCPMaster attribute; it is "true" only when the ECU Id equals
			// the master id from GetXCPMaster.
			if (accessorObj.BusCfgEcuIfc.Data.Id.GetValue(ecu).Equals(xcpMasterECUId))
                xmlEcu.SetAttribute("isXCPMaster", "true");
			else
                xmlEcu.SetAttribute("isXCPMaster", "false");

            if (hilOutFrames != null)
            {
                XmlElement xmlOutputs = document.CreateElement("outputs");

                xmlOutputs.AppendChild(GetFrameRefs(hilOutFrames));
                string txMembership = GetMembership(ecu, hilOutFrames[0], true);
                xmlOutputs.SetAttribute("membership", txMembership);

                xmlEcu.AppendChild(xmlOutputs);
            }
            if (hilInFrames != null)
            {
                XmlElement xmlInputs = document.CreateElement("inputs");

                xmlInputs.AppendChild(GetFrameRefs(hilInFrames));
                string rxMembership = GetMembership(ecu, hilInFrames[0], false);
                xmlInputs.SetAttribute("membership", rxMembership);

                xmlEcu.AppendChild(xmlInputs);
            }
            return xmlEcu;
        }

        /// <summary>
        /// TX and RX membership are read from this control unit's out-port or in-port of the frame,
        /// because several control units may send or receive the same frame. "not used" remains
        /// when no matching port is found. The values 0 and -1 are mapped to NONE and RX pool the
        /// same way as for controllers.
        /// </summary>
        private string GetMembership(IObjectBase ecu, IObjectBase hilFrame, bool getTXMembership)
        {
            string membership = "not used";
            if (getTXMembership)
            {
                // Finds the out-port of this frame whose first ECU reference is the given ECU;
                // with none, the default "not used" stays.
                IObjectBase hilOutPort = accessorObj.BusCfgFrameIfc.Relations.IsChildOfBusCfgOutPort.Children(hilFrame)
                    .FirstOrDefault(outPort => ((IBusCfgOutPortRelations)accessorObj.BusCfgOutPortIfc.Relations).ECURef.Children(outPort).First().Equals(ecu));
                if (hilOutPort != null)
                {
                    membership = accessorObj.BusCfgOutPortIfc.Data.CCMembership.GetValue(hilOutPort).ToString();
                    // On the transmit side only 0 is renamed; any other value, including -1, is
                    // written as its number.
                    if (membership.Equals("0"))
                    {
                        membership = "NONE";
                    }
                }
            }
            else
            {//get RXMembership
                var hilInPorts = accessorObj.BusCfgFrameIfc.Relations.IsChildOfBusCfgInPort.Children(hilFrame);
                // Uses the first in-port of this frame that belongs to the ECU: every path through
                // the match ends in break, so later in-ports of the same ECU are not read.
                foreach (var hilInPort in hilInPorts)
                {
                    var inPortECU = ((IBusCfgInPortRelations)accessorObj.BusCfgInPortIfc.Relations).ECURef.Children(hilInPort).First();
                    if (inPortECU.Equals(ecu))
                    {
					    membership = accessorObj.BusCfgInPortIfc.Data.CCMembership.GetValue(hilInPort).ToString();
                        if (membership.Equals("-1"))
                        {
                            membership = "RX pool";
                            break;
                        }
                        if (membership.Equals("0"))
                        {
                            membership = "NONE";
                            break;
                        }
                        break;
                    }
                }
            }
            

            return membership;
        }

        /// <summary>
        /// Returns XCPMasterNodeId of the first cluster, or the empty string when it is null, so
        /// GetEcu can call Equals on it without a null check.
        /// </summary>
        private string GetXCPMaster()
        {
            string xcpMasterId = string.Empty;

            var topNode = accessorObj.BusCfgDataIfc.Entities.Cluster.TopNodes.First();
			string masterNodeId = accessorObj.BusCfgClusterIfc.Data.XCPMasterNodeId.GetValue(topNode);

            if (masterNodeId != null)
            {
                xcpMasterId = masterNodeId;
            }
            return xcpMasterId;
        }
        

        /// <summary>
        /// Returns null when there are no messages or message output is switched off. Messages of
        /// Low and LowImportant priority are skipped, so an element with no children can still be
        /// returned.
        /// </summary>
        private XmlElement GetMessages(ReportGeneratorSettings settings)
        {
            if (settings.Messages.Count == 0 || !settings.GenerateMessages)
                return null;

            XmlElement messages = document.CreateElement("messages");

            foreach (IMessage message in settings.Messages)
            {
                if (message.Priority != MessagePriority.Low && message.Priority != MessagePriority.LowImportant)
                    messages.AppendChild(GetXmlMessage(message));
            }

            return messages;
        }

        /// <summary>
        /// The round-trip format keeps the DateTimeKind of the sending time, writing "Z" for UTC or
        /// the offset for local time.
        /// </summary>
        private XmlElement GetXmlMessage(IMessage message)
        {
            XmlElement xmlMessage = document.CreateElement("message");
            xmlMessage.AppendChild(GetTextElement("time", XmlConvert.ToString(message.SendingTime, XmlDateTimeSerializationMode.RoundtripKind)));
            xmlMessage.AppendChild(GetTextElement("priority", GetPriorityString(message)));
            xmlMessage.AppendChild(GetTextElement("source-component", GetSourceModuleName(message)));
            xmlMessage.AppendChild(GetTextElement("text", message.MessageText));
            return xmlMessage;
        }

        /// <summary>
        /// A message without a source module is labelled "&lt;None&gt;".
        /// </summary>
        private string GetSourceModuleName(IMessage message)
        {
            if (message.SourceModul != null)
            {
                return message.SourceModul.ToString();
            }
            return "<None>";
        }

        /// <summary>
        /// Normal and Low map to "normal", Warning to "warning", and every other priority to
        /// "error".
        /// </summary>
        private string GetPriorityString(IMessage message)
        {
            if (message.Priority == MessagePriority.Normal || message.Priority == MessagePriority.Low)
                return "normal";
            if (message.Priority == MessagePriority.Warning)
                return "warning";

            return "error";
        }

        /// <summary>
        /// The time attribute uses the local clock in round-trip form, so it carries the local
        /// offset. The machine attribute joins machine name and user domain name with a dot.
        /// Sections are appended in a fixed order, and null sections are skipped.
        /// </summary>
        public XmlElement GetReport(ReportGeneratorSettings settings, IKMatrixData kMatrixData, IBusCfgData busCfgData)
        {
            XmlElement report = document.CreateElement("report");
            report.SetAttribute("time", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
            report.SetAttribute("user", Environment.UserName);
            report.SetAttribute("machine", Environment.MachineName + "." + Environment.UserDomainName);
            report.SetAttribute("notes", settings.Notes);

            AppendChildIfNotNull(report, GetProject(settings, kMatrixData, busCfgData));
            AppendChildIfNotNull(report, GetControllers());
            AppendChildIfNotNull(report, GetFrames(busCfgData, kMatrixData));
            AppendChildIfNotNull(report, GetEcus(busCfgData));
            AppendChildIfNotNull(report, GetMessages(settings));
            AppendChildIfNotNull(report, GetViewOptions(settings));
            AppendChildIfNotNull(report, GetCrcAlgorithms(settings));
            AppendChildIfNotNull(report, GetCodeGenerationOptions(settings));
            return report;
        }

        /// <summary>
        /// Returns null rather than an empty element when no view option is enabled, so the section
        /// is omitted.
        /// </summary>
        private XmlElement GetViewOptions(ReportGeneratorSettings settings)
        {
            XmlElement viewOption = document.CreateElement("view-options");
            if (settings.ViewControllerBuffers)
            {
                viewOption.AppendChild(GetTextElement("view", "viewControllerBuffers"));
            }
            if (viewOption.ChildNodes.Count == 0)
                return null;
            
            return viewOption;
        }

        /// <summary>
        /// Returns null when the CRC dictionary is null or empty. Otherwise the header path comes
        /// first, then one entry per pair, with the key written as the index and the value as the
        /// name.
        /// </summary>
        private XmlElement GetCrcAlgorithms(ReportGeneratorSettings settings)
        {            
            if (settings.CrcAlgorithms != null && settings.CrcAlgorithms.Count > 0)
            {
                XmlElement element = document.CreateElement("crc-algorithms");
                element.AppendChild(GetTextElement("crc-header-path", settings.CrcHeaderPath));
                foreach (var crc in settings.CrcAlgorithms)
                    element.AppendChild(GetCrcAlgorithm(crc.Key, crc.Value));

                return element;
            }
            return null;
        }

        private XmlElement GetCrcAlgorithm(int index, string name)
        {
            XmlElement element = document.CreateElement("crc-algorithm");
            element.AppendChild(GetTextElement("index", XmlConvert.ToString(index)));
            element.AppendChild(GetTextElement("name", name));
            return element;
        }

        /// <summary>
        /// Lets optional section builders signal "omit" by returning null.
        /// </summary>
        private void AppendChildIfNotNull(XmlElement parent, XmlElement element)
        {
            if (element != null)
                parent.AppendChild(element);
        }

        /// <summary>
        /// InnerText stores the value as text, so characters such as "&lt;" or "&amp;" are escaped
        /// on output instead of forming markup.
        /// </summary>
        private XmlElement GetTextElement(string name, string text)
        {
            XmlElement element = document.CreateElement(name);
            element.InnerText = text;
            return element;
        }

        /// <summary>
        /// Gathers the distinct channels reached through every KMatrix port of the frame, in
        /// first-seen order.
        /// </summary>
        private IList<IObjectBase> GetConnectedChannels(IObjectBase ecuFrame)
        {
            IList<IObjectBase> channels = new List<IObjectBase>();
            IEnumerable<IObjectBase> ports = accessorObj.KMatrixFrameIfc.Relations.IsChildOfKMatrixAbstractPort.Children(ecuFrame);
            foreach (var port in ports)
            {
                IEnumerable<IObjectBase> portChannels = accessorObj.KMatrixAbstractPortIfc.Relations.IsChildOfKMatrixChannel.Children(port);
                foreach (var portChannel in portChannels)
                {
                    if (!channels.Contains(portChannel))
                    {
                        channels.Add(portChannel);
                    }
                }
            }
            return channels;
        }

        /// <summary>
        /// Concatenates the channel names with no separator, so channels named A and B give "AB"
        /// and no channels give "". GetTriggeringType compares this string with "B".
        /// </summary>
        private string GetChannelID(IObjectBase ecuFrame)
        {
            IList<IObjectBase> channels = GetConnectedChannels(ecuFrame);
            StringBuilder channelIDs = new StringBuilder();
            foreach (var channel in channels)
            {
            	channelIDs.Append(accessorObj.KMatrixChannelIfc.Data.FlexRayChannelName.GetValue(channel).ToString());
            }
            return channelIDs.ToString();
        }

	    /// <summary>
	    /// Yields "-" unless PreparedForMultipleBussesOnCN is true and ConfigurationId is set and
	    /// not 0: true with id 7 gives "7", and true with id 0 gives "-". First() throws if there
	    /// are no project settings.
	    /// </summary>
	    private string GetConfigurationId()
	    {
		    string configId = "-";
		    var top = accessorObj.BusCfgDataPrjSettingsIfc.TopNodes.First();

		    bool? multiConf = accessorObj.BusCfgDataPrjSettingsIfc.Data.PreparedForMultipleBussesOnCN.GetValue(top);
		    if (multiConf.HasValue)
		    {
			    if (accessorObj.BusCfgDataPrjSettingsIfc.Data.PreparedForMultipleBussesOnCN.GetValue(top).Value)
			    {
				    uint? id = accessorObj.BusCfgDataPrjSettingsIfc.Data.ConfigurationId.GetValue(top);
				    if (id.HasValue)
				    {
					    configId = accessorObj.BusCfgDataPrjSettingsIfc.Data.ConfigurationId.GetValue(top).ToString();
					    if (configId.Equals("0"))
					    {
						    configId = "-";
					    }
				    }
			    }
		    }
		    return configId;
	    }
    }
}
