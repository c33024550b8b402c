namespace ZallanexElectric.DtmGuiLibrary
{
    /// <summary>
    /// The DTM's state as the custom GUI sees it.
    /// </summary>
    public enum DtmState
    {
        /// <summary>
        /// The names do not follow tagEnumDtmStates: elecNone and elecBus both map to
        /// dtmState_Uploading.
        /// </summary>
        dtmState_Uploading,
        dtmState_Ram,
        dtmState_Comparing,
        dtmState_File,
        dtmState_Monitoring,
        dtmState_Local,
        dtmState_Monitoring_InTest,
        dtmState_Monitoring_InMenuStartTest,
        dtmState_Copy,
        dtmState_Online,
        dtmState_Connected,
        dtmState_Monitoring_Online
    }
}
