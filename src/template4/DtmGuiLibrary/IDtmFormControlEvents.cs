namespace ZallanexElectric.DtmGuiLibrary
{
    /// <summary>
    /// The calls and messages of the DTM that WFCLControl relays to the custom GUI.
    /// </summary>
    public interface IDtmFormControlEvents
    {
        void SetOnline(bool online);
        void SetLanguage(string language);
        void SetUserLevel(string userLevel);
        void DataSetIsLocked(bool locked);
        void SetPrivateDialogsAllowed(bool allowed);
        void SetDtmState(DtmState dtmState);
        void ErrorDevParResponse(int parameterHandle, string errorMessage, object errorData);
        /// <summary>
        /// Returns null, or an item with a null Message, when the update went through.
        /// </summary>
        ErrorItem UpdateParameterRawValues(int[] handles);
        object GetGuiParameterHandles();
        /// <summary>
        /// Called once at the end of Init, before it returns.
        /// </summary>
        void DtmInitBeforeReturn();
    }
}
