/*
 * Hosts a custom .NET form inside a COM ActiveX control for a DTM and relays the DTM's calls to
 * that form. Init parses a form id from the function call and asks the DTM's companion interface
 * for the GUI folder, DLL and type name. It then looks for the DLL in a runtime folder or a
 * Debug/Release build folder, creates the named type by reflection and docks it in place of the
 * hidden error panels. Later messages, state changes, error responses and information queries are
 * converted and forwarded to that form, and PrepareToRelease tears it down. A lock-guarded static
 * list tracks registered instances so the shared message hook is removed only when none remain;
 * Tab navigation is handled by walking the control tree in tab order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Jigfdt.Fdt100;
using ISFDTTEMPLATE4Lib;
using System.Reflection;
using System.Globalization;

using ZallanexElectric.DtmGuiLibrary;
using ZallanexElectric.IsCompanionLib;

[ComVisibleAttribute(true), Guid("723F2DC8-FC51-4C9F-B505-5F4241801ADD"), ClassInterfaceAttribute(ClassInterfaceType.None)]
public partial class WFCLControl : UserControl, Jigfdt.Fdt100.IDtmActiveXControl, ISFDTTEMPLATE4Lib.IisFdtActiveX4, ISFDTTEMPLATE4Lib.IisFdtActiveXInfo
{
    /// <summary>
    /// Instances registered with a DTM through Init; added by AddControlHandle, removed by
    /// RemoveControlHandle, and read by RemoveMessageHook to decide whether the shared hook can go.
    /// </summary>
    public static readonly List<WFCLControl> s_ControlHandles = new List<WFCLControl>();
    /// <summary>
    /// Lock object that serializes every access to s_ControlHandles and to the shared hook handle.
    /// </summary>
    public static object s_hHookLock = new object();

    #region - Private Fields -
    /// <summary>
    /// Set by GetGuiComponentName through the companion's GetGuiDllPath; together with dtmFullPath
    /// it is used to build the candidate assembly paths.
    /// </summary>
    private string dllName;
    /// <summary>
    /// Simple type name (not namespace-qualified) that LoadDtmFormControl compares against
    /// type.Name to find the form class.
    /// </summary>
    private string guiName;
    /// <summary>
    /// Folder reported by the companion; InternalInit splits it on backslashes to build the runtime
    /// and development paths.
    /// </summary>
    private string dtmFullPath;
    /// <summary>
    /// Identifier passed to Init; used later to unregister the control and to ask the DTM to close
    /// it.
    /// </summary>
    private string m_invokeId;
    /// <summary>
    /// Function call text from Init, returned by GetActiveXInformation for info type 1.
    /// </summary>
    private string m_functionCall;
    private IDtm m_dtm;
    /// <summary>
    /// Frame container given by SetContainer; may arrive before or after Init, so both paths copy
    /// it into m_runtime.
    /// </summary>
    private IFdtContainer m_pUnkContainer;
    private string m_systemTag;

    /// <summary>
    /// Loaded custom form; stays null when loading fails, and most interface methods then do
    /// nothing.
    /// </summary>
    private DtmFormControl m_embeddedCustomGUI = null;
    /// <summary>
    /// Runtime wrapper created in InternalInit only after the GUI DLL is found; it supplies the
    /// constructor arguments for the form and handles parameter writes and monitoring.
    /// </summary>
    private RuntimeWrapper m_runtime = null;

    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.TextBox textBox1;
    private System.Windows.Forms.TextBox textBoxHeader2;
    private System.Windows.Forms.TextBox textBoxHeader1;
    private System.Windows.Forms.Button buttonClose;

    /// <summary>
    /// Controls already tried during one Tab key press; cleared in ApplyTabKeyUp so that each press
    /// starts fresh.
    /// </summary>
    private readonly List<Control> tryList;
    #endregion


    #region - Constructor / Destructor
    public WFCLControl()
    {
        tryList = new List<Control>();
        // success stays false when InitializeComponent or CreateMessageHook throws, so the finally
        // block disposes the half-built control before the exception propagates.
        bool success = false;
        try
        {
            InitializeComponent();
            CreateMessageHook();
            success = true;
        }
        finally
        {
            if (!success) base.Dispose(true);
        }
    }

    
    #endregion

    #region - Public Method -
    public void DisplayOutputString(string text)
    {
        // The DTM is tried first and the container second as the receiver of the message; a null
        // reference casts to null and moves the message on to the next receiver, and with neither
        // present a message box is shown.
        IisFdtActiveXContainer fdtActiveXContainer = (IisFdtActiveXContainer)m_dtm;
        if (fdtActiveXContainer != null)
        {
            fdtActiveXContainer.UserMessage(text, "OutputString", 20u);
        }
        else
        {
            fdtActiveXContainer = (IisFdtActiveXContainer)m_pUnkContainer;
            if (fdtActiveXContainer != null)
            {
                fdtActiveXContainer.UserMessage(text, "OutputString", 20u);
            }
            else
            {
                MessageBox.Show(text);
            }
        }
    }
    #endregion


    #region - Private Method -
    /// <summary>
    /// Reads the form id from the function call, asks the companion for the GUI location, and
    /// returns folder plus backslash plus DLL name. The out parameters also fill the dtmFullPath,
    /// dllName and guiName fields that InternalInit and LoadDtmFormControl read later. Returns null
    /// and shows an error when the DTM lacks IisCompanion.
    /// </summary>
    private string GetGuiComponentName(IDtm dtm, String functionCall)
    {

        string guiComponentName = null;

        IisCompanion companion = dtm as IisCompanion;
        if (companion != null)
        {
            // The id stays 0 when "functionId" is absent, when it starts the string (position 0),
            // or when no closing quote is found.
            int dtmFormId = 0;
            int position = functionCall.IndexOf("functionId");
            if (position > 0)
            {
                int pos = 0;
                int pcheck = 0;
                int checker = position;
                if (position < functionCall.Length)
                {
                    // Scans forward from the keyword for the first quote, either double or single,
                    // and remembers the position after it; the next quote ends the value. Example:
                    // for functionId="12", pos points at '1', pcheck at the closing quote, and
                    // Substring(pos, 2) gives "12".
                    while (pcheck == 0)
                    {

                        if ((functionCall[checker] == '"') || (functionCall[checker] == '\''))
                        {
                            if (pos == 0)
                            {
                                pos = checker + 1;
                            }
                            else
                            {
                                pcheck = checker;
                            }
                        }

                        ++checker;



                        if (checker >= functionCall.Length)
                        {
                            break;
                        }
                    }

                    if (pcheck > 0)
                    {
                        // A non-numeric value makes int.Parse throw; the exception leaves
                        // InternalInit and is caught and shown by Init.
                        dtmFormId = int.Parse(functionCall.Substring(pos, pcheck - pos));
                    }
                }
            }


            companion.GetGuiDllPath(dtmFormId, out dtmFullPath, out dllName, out guiName);
            guiComponentName = dtmFullPath + "\\" + dllName;

        }
        else
        {
            ShowTextBoxFull("This DTM doesn't support the isCompanion interface!");
        }

        return guiComponentName;
    }

    /// <summary>
    /// Loads the assembly from the resolved path and creates the first type whose simple name
    /// equals guiName, passing the runtime's constructor arguments. Any failure is shown in the
    /// error panel and null is returned, so callers must check for null.
    /// </summary>
    private DtmFormControl LoadDtmFormControl(string guiComponentName, RuntimeWrapper runtime)
    {
        // LoadFrom(dll) -> loads the assembly containing this type. 

        DtmFormControl retValue = null;
        try
        {
            Assembly assembly = Assembly.LoadFrom(guiComponentName);
            Module[] modules = assembly.GetModules();
            int index = 0;
            while (index < modules.Length)
            {
                // typeFound is reset for each module, so the "does not contain" message is shown
                // for every module searched without a match, even if another module holds the
                // type.
                bool typeFound = false;
                Module subModule = modules[index];
                Type[] types = subModule.GetTypes();
                int subIndex = 0;
                while (subIndex < types.Length)
                {
                    Type type = types[subIndex];
                    if (type.Name.Equals(this.guiName))
                    {

                        retValue = (DtmFormControl)Activator.CreateInstance(
                            type, 
                            runtime.GetRuntimeArgs()
                            );
                        typeFound = true;

                        break;
                    }
                    subIndex++;
                }
                if (!typeFound)
                {
                    ShowTextBoxFull("CustomGUI does not contain the DtmFormObject: " + this.guiName + " (File=" + guiComponentName + ")");
                }
                index++;
            }
        }
        catch (Exception exception)
        {
            string text = exception.GetType().ToString();
            // The exception is a ReflectionTypeLoadException when GetTypes cannot load some types;
            // each loader exception message is appended on its own line, because the outer message
            // alone does not say which dependency failed.
            if (text.EndsWith("ReflectionTypeLoadException"))
            {
                ReflectionTypeLoadException ex = (ReflectionTypeLoadException)exception;
                int k = 0;
                if (0 < ex.LoaderExceptions.Length)
                {
                    do
                    {
                        text = text + '\n' + ex.LoaderExceptions[k].Message;
                        k++;
                    } while (k < ex.LoaderExceptions.Length);
                }
            }
            text = AddInnerException(exception, text, 0);
            ShowTextBoxFull(text + "\r\n (File: " + guiComponentName + ")");
        }

        return retValue;
    }
    /// <summary>
    /// Appends the message and source of ex and of each inner exception, numbered by depth, and
    /// then the stack trace of the innermost one only. Example: an outer exception wrapping one
    /// inner gives Message0, then Message1, then the inner stack trace.
    /// </summary>
    private string AddInnerException(System.Exception ex, string message, int depth)
    {
        message += "\r\n\r\nMessage" + depth.ToString() + ": " + ex.Message + ", Source: " + ex.Source;

        if (ex.InnerException != null)
        {
            message = AddInnerException(ex.InnerException, message, depth + 1);
        }
        else
        {
            message += "\r\n\r\nStackTrace:\r\n" + ex.StackTrace;
        }

        return message;
    }
    /// <summary>
    /// Returns false only when schema validation rejects the function call; in that case none of
    /// the fields are stored. Any other problem is shown in the error panel and the method still
    /// returns true.
    /// </summary>
    private bool InternalInit(string invokeId, string functionCall, IDtm dtm)
    {
        bool retValue = true;
        string schemaPath = null;
        try
        {
            IisCompanion companion = dtm as IisCompanion;
            if (companion != null)
            {
                string interfaceVersion = companion.GetInterfaceVersion();
                // LCID 1033 (en-US) is used so that the version string parses with a dot as the
                // decimal separator whatever the user's culture is.
                CultureInfo culture = new CultureInfo(1033);
                double version = Convert.ToDouble(interfaceVersion, culture);
                // Only companion interfaces newer than 0.1 are asked for CET_Environment; older
                // ones skip schema validation.
                if (version > 0.1)
                {
                    string environment = companion.CET_Environment;
                    if (environment != null && environment.Length > 0)
                    {
                        string schemaKey = "XML_SCHEMA_PATH=";
                        // The environment is newline-separated KEY=value text; the first
                        // XML_SCHEMA_PATH= entry supplies the schema path.
                        string[] entries = environment.Split("\n".ToCharArray());
                        for (int i = 0; i < entries.Length; i++)
                        {
                            string entry = entries[i];
                            if (entry.StartsWith(schemaKey))
                            {
                                schemaPath = entry.Substring(schemaKey.Length);
                                break;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        // Validation runs only when a schema path was found; a non-null result from IsValidXml
        // counts as a rejection.
        if (schemaPath != null && XmlValidator.IsValidXml(functionCall, schemaPath) != null)
        {
            retValue = false;
        }
        else
        {
            m_invokeId = invokeId;
            m_functionCall = functionCall;
            m_dtm = dtm;
            string guiComponentName;
            if ((guiComponentName = GetGuiComponentName(dtm, functionCall)) != null)
            {
                // The candidate paths are tried in a fixed order: the runtime folder first, then
                // the Debug build output, then the Release build output. The first file that
                // exists wins.
                string[] pathparts = dtmFullPath.Split('\\');
                string path = GUIRuntimeCase(pathparts, dllName);

                if (!System.IO.File.Exists(path))
                {
                    path = GUIDevelopmentCase(pathparts, dllName);
                    if (!System.IO.File.Exists(path))
                    {
                        path = GUIDevelopmentCaseRelease(pathparts, dllName);
                    }
                }

                if (System.IO.File.Exists(path))
                {
                    // The runtime is filled with the DTM, invoke id, function call and current
                    // container before ExtraInitialization, because the form's constructor
                    // receives its arguments from this object.
                    m_runtime = new RuntimeWrapper();
                    m_runtime.Dtm = dtm;
                    m_runtime.InvokeId = invokeId;
                    m_runtime.FunctionCall = functionCall;
                    m_runtime.FdtContainer = m_pUnkContainer;

                    // This is the first time that we have acces to all
                    // relevant properties that the user needs to initialize
                    // the custom GUI (= FormControl instance)
                    m_runtime.ExtraInitialization(dtmFullPath, dllName, guiName);
                    if (path != null)
                    {
                        DtmFormControl dtmFormControl = LoadDtmFormControl(path, m_runtime);
                        m_embeddedCustomGUI = dtmFormControl;
                        if (dtmFormControl != null)
                        {
                            dtmFormControl.Dock = DockStyle.Fill;
                            IisFdtBaseDTM baseDTM = dtm as IisFdtBaseDTM;
                            if (baseDTM != null)
                            {
                                this.m_systemTag = baseDTM.GetSystemTag();
                                // A DTM that is already online when the form loads is told so at
                                // once, since no later state message may arrive.
                                if (baseDTM.GetDTMState() == tagEnumDtmStates.elecOnline)
                                {
                                  m_embeddedCustomGUI.SetOnline(true);
                                }
                            }
                            //initialize display panels
                            this.Controls.Remove(this.textBox1);
                            this.Controls.Remove(this.panel2);
                            this.Controls.Remove(this.panel1);
                            this.Controls.Add(dtmFormControl);
                        }
                    }
                }
                else
                {
                    ShowTextBoxFull("CustomGUI not found: " + path);
                }
            }
        }
        return retValue;
    }
    #endregion


    #region - ActiveX Interface -
    /* vText = Hard coded function name: Init / PrepareToRelease */

    /// Returns True if app should continue processing, False if it should stop
    /* vText = Init */
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool Init(string invokeId, string functionCall, IDtm dtm)
    {
        // bContinue matters only when InternalInit throws; a normal return passes InternalInit's
        // result through. The finally block runs in both cases.
        bool bContinue = true;
        try
        {
            return InternalInit(invokeId, functionCall, dtm);
        }
        catch (Exception exception)
        {
            bContinue = false;
            ShowTextBoxFull(exception.GetType().ToString() + ": " + exception.Message);
        }
        finally
        {
            //  Register the active X control with the DTM dll
            IisFdtActiveXManagement activeXManagement = dtm as IisFdtActiveXManagement;
            // Registration happens even when loading failed, so the DTM can still address the
            // control and show its error text.
            if (activeXManagement != null)
            {
                activeXManagement.RegisterActiveX(invokeId, this, 0);
                this.AddControlHandle();

                // Let the user GUI do there own tricks
                if ((this.m_pUnkContainer != null) && ((this.m_embeddedCustomGUI) != null))
                {
                  this.m_embeddedCustomGUI.DtmInitBeforeReturn();
                }
            }
            else
            {
                ShowTextBoxFull("No access to ISFDTTEMPLATE4Lib::IisFdtActiveXManagement.");
            }
        }
        return bContinue;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool PrepareToRelease()
    {
        // Without a loaded form there is nothing to release, so the method returns true at once.
        // When GlobalDispose returns false, the form vetoes the release and nothing is
        // unregistered.
        bool success = true;
        if (m_embeddedCustomGUI != null)
        {
            success = m_embeddedCustomGUI.GlobalDispose(true);
            if (success)
            {
              if (m_runtime != null)
              {
                m_runtime.ClearMonitoring();
              }
              IisFdtActiveXManagement activeXManagement = m_dtm as IisFdtActiveXManagement;
              if (activeXManagement!=null)
              {
                activeXManagement.UnregisterActiveX(m_invokeId);
                // The reference to the DTM's COM object is released here, after unregistering;
                // m_dtm must not be used by this control afterwards.
                Marshal.ReleaseComObject(m_dtm);
                this.RemoveControlHandle();
              }
            }
        }
        return success;
    }
    #endregion

    #region Methods from interface ISFDTTEMPLATE4Lib.IisFdtActiveX4
    /// <summary>
    /// Each message first goes to the form's Pre hook; if the hook does not handle it, known
    /// message ids are translated here, unknown ones go to the form's generic handler, and the Post
    /// hook always runs last with the final handled flag.
    /// </summary>
    public virtual void ActiveXMessage(object vMessage, object vData)
    {
        DtmFormControl dtmFormControl = m_embeddedCustomGUI;
        if (dtmFormControl != null)
        {
            int[] handles;
            bool handled = dtmFormControl.IisFdtActiveX4_ActiveXMessage_Pre(vMessage, vData);
            
            if (!handled)
            {
                tagE_isFDTMessages message;
                // A message arriving as a boxed int is cast directly; any other boxed type is
                // converted with Convert.ToInt32 before the enum cast.
                if (vMessage.GetType().Equals(typeof(int)))
                {
                    message = (tagE_isFDTMessages)vMessage;
                }
                else
                {
                    message = (tagE_isFDTMessages)Convert.ToInt32(vMessage);
                }
                handled = true;
                switch (message)
                {
                    case tagE_isFDTMessages.E_isFDTActiveXPropertyChangeLanguage:
                        {
                            int languageId = Convert.ToInt32(vData);
                            m_embeddedCustomGUI.SetLanguage(languageId.ToString());
                            break;
                        }
                    case tagE_isFDTMessages.E_isFDTActiveXConvertedParameterRawValues:
                        {
                            // vData is a flat array of handle/value pairs; only the handles at
                            // even indexes are used. Example: 6 elements give 3 handles taken from
                            // indexes 0, 2 and 4, and an odd trailing element is dropped by the
                            // integer division.
                            object[] values = (object[])vData;
                            handles = new int[values.Length/2];
                            int i = 0;
                            if (0 < handles.Length)
                            {
                                uint handle;
                                do
                                {
                                    // Each handle must be a boxed uint for this unboxing cast; it
                                    // is then reinterpreted as int for the form.
                                    handle = (uint)values[i*2];
                                    handles[i] = (int)handle;
                                    i++;
                                } while (i < handles.Length);
                            }
                            ErrorItem errorItem = m_embeddedCustomGUI.UpdateParameterRawValues(handles);
                            // errorItem tests true when the update reported a failure, and its
                            // message goes to the output string.
                            if (errorItem)
                            {
                                DisplayOutputString("ActiveXMessage: UpdateParameterRawValues failed: " + errorItem.Message);
                            }
                            break;
                        }
                    case tagE_isFDTMessages.E_isFDTActiveXPropertyChangeUserLevel:
                        {
                            uint userLevel = Convert.ToUInt32(vData);
                            IDtmFormControlEvents formEvents = m_embeddedCustomGUI;
                            // Bits are tested from the highest rank down, so the highest set bit
                            // wins. Example: 12 (bits 8 and 4) gives "Planning Engineer", and 0
                            // gives "Unknown".
                            if ((userLevel & 131072u)!=0u)
                            {
                                formEvents.SetUserLevel("OEM Service");
                            }
                            else if ((userLevel & 65536u)!=0u)
                            {
                                formEvents.SetUserLevel("Administrator");
                            }
                            else if ((userLevel & 8u)!=0u)
                            {
                                formEvents.SetUserLevel("Planning Engineer");
                            }
                            else if ((userLevel & 4u)!=0u)
                            {
                                formEvents.SetUserLevel("Maintenance");
                            }
                            else if ((userLevel & 2u)!=0u)
                            {
                                formEvents.SetUserLevel("Operator");
                            }
                            else if ((userLevel & 1u)!=0u)
                            {
                                formEvents.SetUserLevel("Observer");
                            }
                            else
                            {
                                formEvents.SetUserLevel("Unknown");
                            }
                            break;
                        }
                    case tagE_isFDTMessages.E_isFDTActiveXParameterDataSetLocked:
                        {
                            bool locked = Convert.ToBoolean(vData);
                            m_embeddedCustomGUI.DataSetIsLocked(locked);
                            break;
                        }
                    case tagE_isFDTMessages.E_isFDTActiveXParameterRawValues:
                        {
                            // While the form is uploading and comparing, or has blocked online
                            // updates, incoming values are dropped rather than written.
                            if (m_embeddedCustomGUI.IsInUploadAndCompare || m_embeddedCustomGUI.PreventFromOnlineUpdate)
                            {
                                break;
                            }
                            // Same pair layout as the converted-values case, but the value at each
                            // odd index is kept as well, and each pair is written separately
                            // through the runtime.
                            object[] rawValues = (object[])vData;
                            int count = rawValues.Length/2;
                            handles = new int[count];
                            object[] values = new object[count];
                            int i = 0;
                            uint handle;
                            int j;
                            ErrorItem errorItem;
                            if (0 < handles.Length)
                            {
                                do
                                {
                                    handle = (uint)rawValues[i*2];
                                    handles[i] = (int)handle;
                                    values[i] = rawValues[i*2 + 1];
                                    i++;
                                } while (i < handles.Length);
                            }
                            RuntimeWrapper runtime = m_runtime;
                            if (runtime != null)
                            {
                                j = 0;
                                if (0 < handles.Length)
                                {
                                    do
                                    {
                                        errorItem = runtime.SetParameterValue(handles[j], values[j]);
                                        if (errorItem)
                                        {
                                            DisplayOutputString("ActiveXMessage: SetParameterValue failed: " + errorItem.Message);
                                        }
                                        j++;
                                    } while (j < handles.Length);
                                }
                            }
                            break;
                        }
                    case tagE_isFDTMessages.E_isFDTActiveXAllowPrivateDialogs:
                        {
                            bool allowed = Convert.ToBoolean(vData);
                            m_embeddedCustomGUI.SetPrivateDialogsAllowed(allowed);
                            break;
                        }
                    case tagE_isFDTMessages.E_isFDTActiveXPropertyChangeDtmState:
                        {
                            bool online = false;
                            tagE_isFDTMessages state;
                            if (vData.GetType().Equals(typeof(int)))
                            {
                                // The state inside vData is read as the same message enum; only
                                // the ElecOnline value counts as online, and every other state
                                // sets the form offline.
                                state = (tagE_isFDTMessages)vData;
                            }
                            else
                            {
                                state = (tagE_isFDTMessages)Convert.ToInt32(vData);
                            }
                            if (state == tagE_isFDTMessages.E_isFDTActiveXPropertyChangeElecOnline)
                            {
                              online = true;
                            }
                            m_embeddedCustomGUI.SetOnline(online);
                            break;
                        }
                    default:
                        handled = false;
                        break;
                }
                if (!handled)
                {
                    DtmFormControl formControl = m_embeddedCustomGUI;
                    if (formControl != null)
                    {
                      formControl.IisFdtActiveX4_ActiveXMessage(vMessage, vData);
                    }
                }
            }
            // This line runs even when the form handled the message in its Pre hook, so the form
            // always sees the outcome.
            m_embeddedCustomGUI.IisFdtActiveX4_ActiveXMessage_Post(vMessage, vData, handled);
        }
    }

    /* vText = ActiveX_Initialize, ISFDTTEMPLATE4Lib.IisFdtActiveX4 */
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool ActiveX_Initialize(object pParamHandlerUnk)
    {
      // Informational only; it reports the call and returns true so the caller continues.
      DisplayOutputString("Not implemented: ISFDTTEMPLATE4Lib.IisFdtActiveX4::ActiveX_Initialize");
      return true;
    }

    /* vText = ActiveX_Release, ISFDTTEMPLATE4Lib.IisFdtActiveX4 */
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool ActiveX_Release()
    {
      DisplayOutputString("Not implemented: ISFDTTEMPLATE4Lib.IisFdtActiveX4::ActiveX_Release");
      return true;
    }

    #endregion

    #region Methods from interface ISFDTTEMPLATE4Lib.IisFdtActiveX2
    public virtual void ErrorDevParResponse(object vParID, string bsErrorMsg, object vErrorData)
    {
        DtmFormControl dtmFormControl = m_embeddedCustomGUI;
        if (dtmFormControl != null)
      {
        // vParID must be a boxed uint; it is unboxed and converted to the int handle the form
        // uses.
        int parameterHandle = Convert.ToInt32((uint)vParID);
        dtmFormControl.ErrorDevParResponse(parameterHandle, bsErrorMsg, vErrorData);
      }
    }

    public virtual void SetDTMState(tagEnumDtmStates State)
    {
        DtmFormControl dtmFormControl = m_embeddedCustomGUI;
        if (dtmFormControl != null)
        {
            // States not listed in the switch keep the default of dtmState_Uploading.
            DtmState dtmState = DtmState.dtmState_Uploading;
            switch (State)
            {
                case tagEnumDtmStates.elecNone:
                    dtmState = DtmState.dtmState_Uploading;
                    break;
                case tagEnumDtmStates.elecRawOnly:
                    dtmState = DtmState.dtmState_Ram;
                    break;
                case tagEnumDtmStates.elecBus:
                    dtmState = DtmState.dtmState_Uploading;
                    break;
                case tagEnumDtmStates.elecCommunication:
                    dtmState = DtmState.dtmState_Comparing;
                    break;
                case tagEnumDtmStates.elecMemory:
                    dtmState = DtmState.dtmState_File;
                    break;
                case tagEnumDtmStates.elecMemoryAssigned:
                    dtmState = DtmState.dtmState_Monitoring;
                    break;
                case tagEnumDtmStates.elecMemoryConnected:
                    dtmState = DtmState.dtmState_Local;
                    break;
                case tagEnumDtmStates.elecTest:
                    dtmState = DtmState.dtmState_Monitoring_InTest;
                    break;
                case tagEnumDtmStates.elecTestStartTest:
                    dtmState = DtmState.dtmState_Monitoring_InMenuStartTest;
                    break;
                case tagEnumDtmStates.elecTestWrapUp:
                    dtmState = DtmState.dtmState_Copy;
                    break;
                case tagEnumDtmStates.elecUploading:
                    dtmState = DtmState.dtmState_Online;
                    break;
                case tagEnumDtmStates.elecConnected:
                    dtmState = DtmState.dtmState_Connected;
                    break;
                case tagEnumDtmStates.elecOnline:
                    dtmState = DtmState.dtmState_Monitoring_Online;
                    break;
            }
            dtmFormControl.SetDtmState(dtmState);
        }
    }

    public virtual void SetOutputString(string bstrText)
    {
        DisplayOutputString(bstrText);
    }
    #endregion


    #region Methods from interface ISFDTTEMPLATE4Lib.IisFdtActiveXInfo
    /* vText = GetActiveXInformation, ISFDTTEMPLATE4Lib.IisFdtActiveXInfo */
    public virtual object GetActiveXInformation(object vInfoType)
    {
      uint activeXInformationType;
      // The info type may arrive as a boxed int or a boxed uint; both are read as uint before the
      // switch.
      if (vInfoType.GetType().Equals(typeof(int)))
      {
        activeXInformationType = Convert.ToUInt32((int)vInfoType);
      }
      else
      {
        activeXInformationType = (uint)vInfoType;
      }
      object retVal = null;

    switch (activeXInformationType)
      {
      case 1u:
      // E_isFDTActiveXInformationTypeFunctionCall
        retVal = m_functionCall;
          break;
      case 16u:
      // E_isFDTActiveXInformationTypeConvertedParameterHandles
        retVal = this.m_embeddedCustomGUI.GetGuiParameterHandles();
          break;
      // Builds one two-element array per monitored parameter, holding the handle and its refresh
      // time in whole milliseconds. Example: a refresh of 1.5 seconds gives 1500.
      case 32u:
      {
      // E_isFDTActiveXMonitoringInformation
        int length = m_runtime.MonitoringValues.Length;
        object[] array = new object[length];

        for (int i = 0; i < length; i++)
        {
          object[] element= {(uint)m_runtime.MonitoringValues[i].parameterHandle, (uint)m_runtime.MonitoringValues[i].refreshTime.TotalMilliseconds};
          array[i] = element;
        }

        retVal = array;
        break;
      }
      // Unknown info types return null.
      default:
      break;
      }

      return retVal;
    }

    /* vText = SetActiveXInformation, ISFDTTEMPLATE4Lib.IisFdtActiveXInfo */
    public virtual void SetActiveXInformation(object vInfoType, object vInformation)
    {
      DisplayOutputString("Not implemented: ISFDTTEMPLATE4Lib.IisFdtActiveInfo::SetActiveXInformation");
    }


    #endregion

    #region - Private Method -
    /* vText = SetContainer, ISFDTTEMPLATE4Lib.IisFdtActiveX4 */
    public virtual void SetContainer(object pUnkContainer)
    {
      // A container set after Init is also passed to an existing runtime, so the runtime sees it
      // whichever call comes first.
      IFdtContainer fdtContainer = (IFdtContainer)pUnkContainer;
      m_pUnkContainer = fdtContainer;
      RuntimeWrapper runtime = m_runtime;
      if (runtime != null)
      {
        runtime.FdtContainer = fdtContainer;
      }

    }

    /// <summary>
    /// Drops the last path segment and appends the DLL name. Example: dtmFullPath "C:\a\b\c\d" with
    /// "Gui.dll" gives "C:\a\b\c\Gui.dll".
    /// </summary>
    public string GUIRuntimeCase(string[] pathparts, string dllName)
    {
        //Run-Time Case
        string path = pathparts[0];
        for (int i = 1; i < pathparts.Length - 1; i++)
        {
            path += "\\" + pathparts[i];
        }
        return path += "\\" + dllName;
    }
    /// <summary>
    /// Drops the last three segments and then adds a folder named after the DLL without its
    /// extension, plus bin\Debug. Example: "C:\a\b\c\d" with "Gui.dll" gives
    /// "C:\a\Gui\bin\Debug\Gui.dll". dllName must contain ".dll" in any case, or Substring receives
    /// -1 and throws.
    /// </summary>
    public string GUIDevelopmentCase(string[] pathparts, string dllName)
    {
        //Development-Time Case
        string path = pathparts[0];
        for (int i = 1; i < pathparts.Length - 3; i++)
        {
            path += "\\" + pathparts[i];
        }

        int index = dllName.ToLower().IndexOf(".dll");
        path += "\\" + dllName.Substring(0, index);
        path += "\\bin\\Debug";

        return path += "\\" + dllName;
    }

    /// <summary>
    /// Same layout as GUIDevelopmentCase but with bin\Release. Example: "C:\a\b\c\d" with "Gui.dll"
    /// gives "C:\a\Gui\bin\Release\Gui.dll".
    /// </summary>
    public string GUIDevelopmentCaseRelease(string[] pathparts, string dllName)
    {
        //Development-Time Case
        string path = pathparts[0];
        for (int i = 1; i < pathparts.Length - 3; i++)
        {
            path += "\\" + pathparts[i];
        }

        int index = dllName.ToLower().IndexOf(".dll");
        path += "\\" + dllName.Substring(0, index);
        path += "\\bin\\Release";

        return path += "\\" + dllName;
    }

    /// <summary>
    /// Registers this control in the list of active controls.
    /// </summary>
    protected void AddControlHandle()
    {
        // Called from Init after RegisterActiveX, so the list holds only controls registered with
        // a DTM.
        System.Threading.Monitor.Enter(s_hHookLock);
        s_ControlHandles.Add(this);
        System.Threading.Monitor.Exit(s_hHookLock);
    }

    /// <summary>
    /// Removes this control from the list of active controls.
    /// </summary>
    protected void RemoveControlHandle()
    {
        System.Threading.Monitor.Enter(s_hHookLock);
        s_ControlHandles.Remove(this);
        System.Threading.Monitor.Exit(s_hHookLock);
    }

    /// <summary>
    /// Runs only from Dispose(false); it tries to remove the shared hook.
    /// </summary>
    private void FinalizeControl()
    {
        RemoveMessageHook();
    }
    #endregion


    protected unsafe void RemoveMessageHook()
    {
        System.Threading.Monitor.Enter(s_hHookLock);

        // The hook is shared by all instances, so it is unhooked only when no registered control
        // remains; the handle is then reset to zero.
        if (s_ControlHandles.Count == 0 && NativeMethods.g_hHook != null)
        {
            NativeMethods.UnhookWindowsHookEx(NativeMethods.g_hHook);
            NativeMethods.g_hHook = IntPtr.Zero;
        }
        System.Threading.Monitor.Exit(s_hHookLock);
    }

    /// <summary>
    /// Makes the hidden header, button and red read-only text panels visible and shows the message.
    /// A later call replaces the earlier text instead of adding to it.
    /// </summary>
    private void ShowTextBoxFull(string errorMessage)
    {
        this.panel1.Show();
        this.panel2.Show();
        this.textBox1.Show();
        this.textBox1.Text = errorMessage;
    }

    #region Windows Form Designer generated code
    /// <summary> 
    /// Erforderliche Methode für die Designerunterstützung. 
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    protected void InitializeComponent()
    {
        this.panel1 = new System.Windows.Forms.Panel();
        this.panel2 = new System.Windows.Forms.Panel();
        this.textBox1 = new System.Windows.Forms.TextBox();
        this.buttonClose = new System.Windows.Forms.Button();
        this.textBoxHeader1 = new System.Windows.Forms.TextBox();
        this.textBoxHeader2 = new System.Windows.Forms.TextBox();
        this.panel1.SuspendLayout();
        this.panel2.SuspendLayout();
        this.SuspendLayout();
        // 
        // panel1
        // 
        this.panel1.Controls.Add(this.textBoxHeader2);
        this.panel1.Controls.Add(this.textBoxHeader1);
        this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
        this.panel1.Location = new System.Drawing.Point(0, 0);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(463, 59);
        this.panel1.TabIndex = 0;
        this.panel1.Visible = false;
        // 
        // panel2
        // 
        this.panel2.Controls.Add(this.buttonClose);
        this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.panel2.Location = new System.Drawing.Point(0, 312);
        this.panel2.Name = "panel2";
        this.panel2.Size = new System.Drawing.Size(463, 33);
        this.panel2.TabIndex = 1;
        this.panel2.Visible = false;
        // 
        // textBox1
        // 
        this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textBox1.ForeColor = System.Drawing.Color.Red;
        this.textBox1.Location = new System.Drawing.Point(0, 59);
        this.textBox1.Multiline = true;
        this.textBox1.Name = "textBox1";
        this.textBox1.ReadOnly = true;
        this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        this.textBox1.Size = new System.Drawing.Size(463, 253);
        this.textBox1.TabIndex = 2;
        this.textBox1.Visible = false;
        // 
        // buttonClose
        // 
        this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.buttonClose.Location = new System.Drawing.Point(383, 5);
        this.buttonClose.Name = "buttonClose";
        this.buttonClose.Size = new System.Drawing.Size(75, 23);
        this.buttonClose.TabIndex = 0;
        this.buttonClose.Text = "Close";
        this.buttonClose.UseVisualStyleBackColor = true;
        this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
        // 
        // textBoxHeader1
        // 
        this.textBoxHeader1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.textBoxHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.textBoxHeader1.Location = new System.Drawing.Point(3, 3);
        this.textBoxHeader1.Name = "textBoxHeader1";
        this.textBoxHeader1.ReadOnly = true;
        this.textBoxHeader1.Size = new System.Drawing.Size(455, 20);
        this.textBoxHeader1.TabIndex = 0;
        // 
        // textBoxHeader2
        // 
        this.textBoxHeader2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.textBoxHeader2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.textBoxHeader2.Location = new System.Drawing.Point(3, 29);
        this.textBoxHeader2.Name = "textBoxHeader2";
        this.textBoxHeader2.ReadOnly = true;
        this.textBoxHeader2.Size = new System.Drawing.Size(455, 20);
        this.textBoxHeader2.TabIndex = 1;
        // 
        // WFCLControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.textBox1);
        this.Controls.Add(this.panel2);
        this.Controls.Add(this.panel1);
        this.Name = "WFCLControl";
        this.Size = new System.Drawing.Size(463, 345);
        this.panel1.ResumeLayout(false);
        this.panel1.PerformLayout();
        this.panel2.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    /// <summary>
    /// Asks the DTM to close this control by its invoke id; nothing happens if the DTM lacks
    /// IisFdtActiveXContainer.
    /// </summary>
    private void buttonClose_Click(object sender, EventArgs e)
    {
        IisFdtActiveXContainer fdtActiveXContainer = m_dtm as IisFdtActiveXContainer;
        if (fdtActiveXContainer != null)
        {
            fdtActiveXContainer.SendCloseActiveX(m_invokeId);
        }
    }
    #region - Keyboard Support -
    /// <summary>
    /// Comparison for sorting by TabIndex; null sorts before any control.
    /// </summary>
    private static int CompareByTabOrder(Control x, Control y)
    {
        int iCompare;
        if (x == null)
        {
            iCompare = (y == null) ? 0 : -1;
        }
        else if (y == null)
        {
            iCompare = 1;
        }
        else
        {
            iCompare = x.TabIndex - y.TabIndex;
        }
        return iCompare;
    }

    /// <summary>
    /// Returns the visible children of parent ordered by TabIndex. List.Sort is not stable, so
    /// children with equal TabIndex may come in any order.
    /// </summary>
    private List<Control> SortedTabs(Control parent)
    {
        List<Control> sorted = new List<Control>();
        int iControls;
        if ((parent != null) && (parent.Controls != null))
        {
            Control control;
            int count = parent.Controls.Count;
            for (iControls = 0; iControls < count; ++iControls)
            {
                control = parent.Controls[iControls];
                if (control.Visible)
                {
                    sorted.Add(control);
                }
            }
            sorted.Sort(CompareByTabOrder);
        }
        return sorted;
    }

    /// <summary>
    /// Tries to focus a selectable tab stop once per key press and reports whether it took focus. A
    /// control already in tryList counts as success, which ends the search instead of letting the
    /// recursive walk loop forever.
    /// </summary>
    private bool SetMyFocus(Control current)
    {
        int i;
        bool retValue = false;
        for (i = 0; i < tryList.Count; ++i)
            if (tryList[i] == current)
            {
                retValue = true;
                break;
            }
        if ((current.CanSelect) && (current.TabStop) && (retValue==false))
        {
            tryList.Add(current);
            current.Select();

            retValue = current.Focused;
        }
        return retValue;
    }
    /// <summary>
    /// Forward order is the control itself, then its children in tab order, then the controls that
    /// follow it.
    /// </summary>
    private bool SetForwardFocus(Control current, Control topmost)
    {
        bool success = false;
        if (current != null)
        {
            success = SetMyFocus(current);
            if (!success)
            {
                success = SetForwardChildFocus(current, topmost);
                if (!success)
                {
                  success = SetNextFocus(current, topmost, true);
                }
            }
        }
        return success;
    }

    /// <summary>
    /// Reverse order is, when deep, the children from last to first, then the control itself, then
    /// the controls before it.
    /// </summary>
    private bool SetReverseFocus(Control current, Control topmost, bool deep)
    {
        bool success = false;
        if (current != null)
        {
            if (deep)
            {
                success = SetReverseChildFocus(current, topmost);
                if (success)
                return success;
            }
            success = SetMyFocus(current);

            // Jump twice (to SplitContainer1.Panel1 AND SplitContainer1.Panel2)
            if (current.GetType() == typeof(SplitContainer))
            {
                if (success)
                    return success;
                success = SetPrevFocus(current, topmost);
                if (success)
                    success = SetMyFocus(current);
            }
            if (success)
            return success;
            success = SetPrevFocus(current, topmost);
        }
        return success;
    }

    private bool SetForwardChildFocus(Control current, Control topmost)
    {
        bool success = false;
        int iControl;
        List<Control> sortedTabs = SortedTabs(current);
        int iControls = sortedTabs.Count;
        for (iControl = 0; iControl < iControls; iControl++)
        {
            Control control = sortedTabs[iControl];
            success = SetForwardFocus(control, topmost);
            if (success)
            {
                break;
            }
        }
        return success;
    }

    private bool SetReverseChildFocus(Control current, Control topmost)
    {
        bool success = false;
        int iControl;
        List<Control> sortedTabs = SortedTabs(current);
        for (iControl = (sortedTabs.Count - 1); iControl >= 0; --iControl)
        {
            Control control = sortedTabs[iControl];
            success = SetReverseFocus(control, topmost, true);
            if (success)
            {
                break;
            }
        }
        return success;
    }

    #region - Operation for Forward and Backward focus key's press -
    private bool SetNextFocus(Control current, Control topmost, bool deep)
    {
      // The scroll bar types are cached in static fields on first use.
      if ((s_hScrollBarType == null) || (s_vScrollBarType == null))
      {
        s_hScrollBarType = typeof(HScrollBar);
        s_vScrollBarType = typeof(VScrollBar);
      }
        
      // Scroll bars are never entered during forward navigation.
      if (current.GetType().Equals(s_hScrollBarType))
      {
            return false;
      }

      if (current.GetType().Equals(s_vScrollBarType))
      {
            return false;
      }  
            
      bool success = false;
      int iControl;
        // When deep, the children are tried first; when the method climbs to a parent, deep is
        // false so the subtree just left is not entered again.
        if (deep)
        {
            success = SetForwardChildFocus(current, topmost);
            if (success)
          return success;
        }
        Control parent = current.Parent;
        if (parent != null)
        {
            List<Control> sortedTabs = SortedTabs(parent);
            int iControls = sortedTabs.Count;
            for (iControl = 0; iControl < iControls; iControl++)
            {
                if (sortedTabs[iControl] == current)
                {
                    int offset = (iControl + 1);
                    if (offset < sortedTabs.Count)
                    {
                        success = SetForwardFocus(sortedTabs[offset], topmost);
                        if (success)
                            return success;
                    }
                    break;
                }
            }
            // At the topmost control the search wraps to its first child; below it the search
            // climbs one level and continues after the parent.
            if (parent == topmost)
            {
              if (sortedTabs.Count > 0)
              {
                success = SetForwardFocus(sortedTabs[0], topmost);
              }
            }
            else
            {
              success = SetNextFocus(parent, topmost, false);
            }
        }
        return success;
    }

    private bool SetPrevFocus(Control current, Control topmost)
    {
        bool success = false;
        int iControl;
        List<Control> sortedTabs;
        Control parent = current.Parent;
        if (parent != null)
        {
            sortedTabs = SortedTabs(parent);
            int iControls = sortedTabs.Count;
            for (iControl = 0; iControl < iControls; iControl++)
            {
                if (sortedTabs[iControl] == current)
                {
                    int offset = (iControl - 1);
                    if (offset >= 0)
                    {
                        success = SetReverseFocus(sortedTabs[offset], topmost, true);
                        if (success)
                            return success;
                    }
                    break;
                }
            }
            // At the topmost control the search wraps to its last child; below it the parent
            // itself is the next stop backwards, tried without re-entering its children.
            if (parent == topmost)
            {
              if (sortedTabs.Count > 0)
              {
                success = SetReverseFocus(sortedTabs[sortedTabs.Count - 1], topmost, true);
              }
            }
            else
            {
              success = SetReverseFocus(parent, topmost, false);
            }
        }
        return success;
    }
    #endregion

    #region - Advanced Shift - KEYUP + KEYPRESS -
    /// <summary>
    /// Depth-first search for the control that actually holds focus, starting from current; returns
    /// null if none is focused.
    /// </summary>
    private Control GetFocusedControl(Control current)
    {
        int iControl;
        Control focused = null;
        if (current.Focused)
        {
            focused = current;
        }
        else if (current.Controls != null)
        {
            int iControls = current.Controls.Count;
            for (iControl = 0; iControl < iControls; ++iControl)
            {
                focused = GetFocusedControl(current.Controls[iControl]);
                if (focused != null)
                {
                    break;
                }
            }
        }
        return focused;
    }

    public void ApplyTabKeyUp()
    {
        Control control;
        // Only Shift alone reverses the direction; Shift combined with other modifiers does not
        // equal Keys.Shift and moves forward.
        int modifiers = (((ModifierKeys == System.Windows.Forms.Keys.Shift) || (ModifierKeys == System.Windows.Forms.Keys.ShiftKey)) ? 1 : 0);
        control = GetFocusedControl(this.ActiveControl);
        if (control != null)
        {
            // tryList is cleared here so that each key press starts a new walk with this control
            // as the wrap-around root.
            tryList.Clear();
            if (modifiers != 0)
            {
                SetPrevFocus(control, this);
            }
            else
            {
                SetNextFocus(control, this, true);
            }
        }
    }
    #endregion
    #endregion

    #region ActiveXFunctions
    protected override void Dispose(bool disposing)
    {
        // Only the finalizer path (disposing false) runs FinalizeControl to remove the hook; an
        // explicit Dispose goes straight to the base class.
        if(disposing)
        {
            base.Dispose(true);
        }
        else
        {
            try
            {
                FinalizeControl();
            }
            finally
            {
                base.Dispose(false);
            }
        }
    }
    #endregion
    // Private static variables

    private static System.Type s_hScrollBarType = null;
    /// <summary>
    /// Cached by SetNextFocus on first use; shared by all instances.
    /// </summary>
    private static System.Type s_vScrollBarType = null;
}
