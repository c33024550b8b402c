using System.Windows.Forms;

namespace ZallanexElectric.DtmGuiLibrary
{
    /// <summary>
    /// The base of a DTM's custom GUI. WFCLControl creates it with the runtime's arguments,
    /// docks it and relays the DTM's calls and messages to it.
    /// </summary>
    public class DtmFormControl : UserControl, IDtmFormControlEvents
    {
        /// <summary>
        /// A derived GUI needs a constructor taking just a RuntimeWrapper, matching GetRuntimeArgs.
        /// </summary>
        public DtmFormControl(RuntimeWrapper runtime)
        {
            Runtime = runtime;
        }

        #region - Properties -
        public RuntimeWrapper Runtime { get; private set; }
        public bool Online { get; private set; }
        public string Language { get; private set; }
        public string UserLevel { get; private set; }
        public bool DataSetLocked { get; private set; }
        public bool PrivateDialogsAllowed { get; private set; }
        /// <summary>
        /// Before SetDtmState is called this is dtmState_Uploading, the enum's zero value.
        /// </summary>
        public DtmState State { get; private set; }
        public int ParameterErrorHandle { get; private set; }
        public string ParameterErrorMessage { get; private set; }

        /// <summary>
        /// Set by the GUI while it uploads or compares, and when it takes no online updates:
        /// the DTM's raw values are then not taken into the runtime.
        /// </summary>
        public bool IsInUploadAndCompare { get; set; }
        public bool PreventFromOnlineUpdate { get; set; }
        #endregion

        #region - IDtmFormControlEvents -
        /// <summary>
        /// An override that does not call the base leaves the matching property unset.
        /// </summary>
        public virtual void SetOnline(bool online)
        {
            Online = online;
        }

        public virtual void SetLanguage(string language)
        {
            Language = language;
        }

        public virtual void SetUserLevel(string userLevel)
        {
            UserLevel = userLevel;
        }

        public virtual void DataSetIsLocked(bool locked)
        {
            DataSetLocked = locked;
        }

        public virtual void SetPrivateDialogsAllowed(bool allowed)
        {
            PrivateDialogsAllowed = allowed;
        }

        public virtual void SetDtmState(DtmState dtmState)
        {
            State = dtmState;
        }

        /// <summary>
        /// errorData is not kept.
        /// </summary>
        public virtual void ErrorDevParResponse(int parameterHandle, string errorMessage, object errorData)
        {
            ParameterErrorHandle = parameterHandle;
            ParameterErrorMessage = errorMessage;
        }

        /// <summary>
        /// The runtime holds new values for these handles.
        /// </summary>
        public virtual ErrorItem UpdateParameterRawValues(int[] handles)
        {
            // Null means no error, since a null ErrorItem converts to false.
            return null;
        }

        /// <summary>
        /// The handles of the parameters that the GUI shows, as the DTM sends them (uint).
        /// </summary>
        public virtual object GetGuiParameterHandles()
        {
            // Empty by default: the GUI names no parameters.
            return new uint[0];
        }

        public virtual void DtmInitBeforeReturn()
        {
        }
        #endregion

        #region - ActiveX Messages -
        /// Returns True when the GUI has handled the message itself.
        public virtual bool IisFdtActiveX4_ActiveXMessage_Pre(object vMessage, object vData)
        {
            // False by default, so the control handles every message itself.
            return false;
        }

        public virtual void IisFdtActiveX4_ActiveXMessage(object vMessage, object vData)
        {
        }

        public virtual void IisFdtActiveX4_ActiveXMessage_Post(object vMessage, object vData, bool handled)
        {
        }
        #endregion

        /// Returns True when the GUI is disposed and may be released.
        public virtual bool GlobalDispose(bool disposing)
        {
            // An override returning false keeps the GUI, and PrepareToRelease then returns false.
            Dispose(disposing);
            return true;
        }
    }
}
