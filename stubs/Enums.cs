// Stand-in for the host's FlexRay data model enums.
using System.ComponentModel;

namespace torneTec.FlexRayMM.FlexRayDataModel.Interfaces
{
    public enum EBufferDirection
    {
        Transmit,
        Receive,
        TransmitReceive
    }

    public enum EFlexRayKeySlotType
    {
        non,
        sync,
        startup
    }

    public enum EFrameTriggeringType
    {
        [Description("PSE")]
        PSE_Triggering,
        DC,
        SC,
        DEC,
        DE,
        SDC,
        SDEC,
        SDE
    }
}
