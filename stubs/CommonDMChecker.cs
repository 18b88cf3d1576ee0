// Stand-in for the host's data model checks (AbstractGenerator.CommonHelpers) that the generators
// share, computed from the bus data model.
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using torneTec.Bus.Common.BusDataAccessSupporter.Interfaces.FlexRayDataModel;

namespace torneTec.FlexRayMM.AbstractGenerator.CommonHelpers
{
    #region CommonDMChecker

    public static class CommonDMChecker
    {
        /// <summary>
        /// The distinct CCMembership values of the out- and in-ports of the frames in the
        /// controller's buffers, in the order found.
        /// </summary>
        public static IEnumerable<int> GetMembershipIdsByController(IObjectBase controller)
        {
            BusCfgCCBufferRelations bufferRelations = new BusCfgCCBufferRelations();
            BusCfgFrameRelations frameRelations = new BusCfgFrameRelations();
            BusCfgPortData portData = new BusCfgPortData();
            return new BusCfgCommunicationControllerRelations().IsParentOfBusCfgCCBuffer.Children(controller)
                .SelectMany(buffer => bufferRelations.IsParentOfBusCfgFrame.Children(buffer))
                .SelectMany(frame => frameRelations.IsChildOfBusCfgOutPort.Children(frame).Concat(frameRelations.IsChildOfBusCfgInPort.Children(frame)))
                .Select(port => portData.CCMembership.GetValue(port))
                .Where(membership => membership.HasValue)
                .Select(membership => membership.Value)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Whether the ports of the network description reach more than one channel.
        /// </summary>
        public static bool MoreThanOneChannelIsUsed(IKMatrixData kMatrixData)
        {
            IKMatrixAbstractPort ports = kMatrixData.Entities.AbstractPort;
            return ports.TopNodes.SelectMany(port => ports.Relations.IsChildOfKMatrixChannel.Children(port)).Distinct().Count() > 1;
        }
    }

    #endregion
}
