// Stand-in for the isFDT template 4 interop assembly ISFDTTEMPLATE4Lib: only what WFCLControl uses.
namespace ISFDTTEMPLATE4Lib
{
    public enum tagEnumDtmStates
    {
        elecNone,
        elecRawOnly,
        elecBus,
        elecCommunication,
        elecMemory,
        elecMemoryAssigned,
        elecMemoryConnected,
        elecTest,
        elecTestStartTest,
        elecTestWrapUp,
        elecUploading,
        elecConnected,
        elecOnline
    }

    public enum tagE_isFDTMessages
    {
        E_isFDTActiveXPropertyChangeLanguage,
        E_isFDTActiveXPropertyChangeUserLevel,
        E_isFDTActiveXPropertyChangeDtmState,
        E_isFDTActiveXPropertyChangeElecOnline,
        E_isFDTActiveXParameterDataSetLocked,
        E_isFDTActiveXParameterRawValues,
        E_isFDTActiveXConvertedParameterRawValues,
        E_isFDTActiveXAllowPrivateDialogs
    }

    public interface IisFdtActiveX2
    {
        void ErrorDevParResponse(object vParID, string bsErrorMsg, object vErrorData);
        void SetDTMState(tagEnumDtmStates State);
        void SetOutputString(string bstrText);
    }

    public interface IisFdtActiveX4 : IisFdtActiveX2
    {
        void ActiveXMessage(object vMessage, object vData);
        bool ActiveX_Initialize(object pParamHandlerUnk);
        bool ActiveX_Release();
        void SetContainer(object pUnkContainer);
    }

    public interface IisFdtActiveXInfo
    {
        object GetActiveXInformation(object vInfoType);
        void SetActiveXInformation(object vInfoType, object vInformation);
    }

    public interface IisFdtActiveXContainer
    {
        void UserMessage(string text, string caption, uint flags);
        void SendCloseActiveX(string invokeId);
    }

    public interface IisFdtActiveXManagement
    {
        void RegisterActiveX(string invokeId, object activeX, int flags);
        void UnregisterActiveX(string invokeId);
    }

    public interface IisFdtBaseDTM
    {
        string GetSystemTag();
        tagEnumDtmStates GetDTMState();
    }
}
