using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DtmStandIn;
using ISFDTTEMPLATE4Lib;
using Jigfdt.Fdt100;
using Xunit;
using ZallanexElectric.DtmGuiLibrary;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WFCLControlTests
{
    /// <summary>
    /// Init takes form 2 from this functionId, and the constructor maps form 2 to RecordingGui.
    /// </summary>
    private const string FunctionCall = "<FunctionCall functionId=\"2\"/>";
    private readonly Dtm m_dtm = new Dtm();
    private readonly FrameContainer m_container = new FrameContainer();
    private readonly WFCLControl m_control = new WFCLControl();

    private class PlainDtm : IDtm
    {
    }

    /// <summary>
    /// This DTM has ActiveX management but no IisCompanion, while PlainDtm has neither. Since
    /// PlainDtm gets the management error, that check comes before the isCompanion one.
    /// </summary>
    private class NoCompanionDtm : FrameContainer, IDtm, IisFdtActiveXManagement
    {
        public void RegisterActiveX(string invokeId, object activeX, int flags)
        {
        }

        public void UnregisterActiveX(string invokeId)
        {
        }
    }

    public WFCLControlTests()
    {
        m_dtm.GuiForms[2] = new string[] { "WFCLControl.Tests.dll", "RecordingGui" };
        m_control.SetContainer(m_container);
    }

    private RecordingGui Init()
    {
        Assert.True(m_control.Init("7", FunctionCall, m_dtm));
        // Fails unless exactly one RecordingGui is a direct child of the control.
        return m_control.Controls.OfType<RecordingGui>().Single();
    }

    private string ErrorText()
    {
        // When the GUI cannot be created, the control shows the reason in its first direct
        // TextBox; the GUI's own boxes sit one level deeper and are not counted.
        return m_control.Controls.OfType<TextBox>().First().Text;
    }

    private void Send(tagE_isFDTMessages message, object data)
    {
        m_control.ActiveXMessage((int)message, data);
    }

    private Form Show()
    {
        Form form = new Form();
        form.Controls.Add(m_control);
        form.Show();
        form.Activate();
        Application.DoEvents();
        return form;
    }

    [Fact]
    public void Init_CreatesTheDtmsGuiDockedWithTheRuntime()
    {
        // Set before Init so that the state read during Init makes the GUI start online.
        m_dtm.State = tagEnumDtmStates.elecOnline;
        RecordingGui gui = Init();
        Assert.Equal(DockStyle.Fill, gui.Dock);
        Assert.Same(m_dtm, gui.Runtime.Dtm);
        Assert.Equal("7", gui.Runtime.InvokeId);
        Assert.Equal(FunctionCall, gui.Runtime.FunctionCall);
        Assert.Same(m_container, gui.Runtime.FdtContainer);
        Assert.True(gui.Online);
        Assert.Same(m_control, m_dtm.ActiveXControls["7"]);
        Assert.Contains(m_control, WFCLControl.s_ControlHandles);
        // Of the recorded handlers, Init calls only DtmInitBeforeReturn, and calls it once.
        Assert.Equal(new[] { "DtmInitBeforeReturn" }, gui.Calls);
    }

    [Fact]
    public void GuiFolders_BesideTheDtmThenBinDebugThenBinRelease()
    {
        // From C:\Dtms\Pressure\bin\Debug\Pressure.dll, the runtime case puts the GUI beside the
        // DTM. Both development cases go up past bin\Debug to C:\Dtms\Pressure and look under
        // Gui\bin\Debug or Gui\bin\Release.
        string[] dtmPath = @"C:\Dtms\Pressure\bin\Debug\Pressure.dll".Split('\\');
        Assert.Equal(@"C:\Dtms\Pressure\bin\Debug\Gui.dll", m_control.GUIRuntimeCase(dtmPath, "Gui.dll"));
        Assert.Equal(@"C:\Dtms\Pressure\Gui\bin\Debug\Gui.dll", m_control.GUIDevelopmentCase(dtmPath, "Gui.dll"));
        Assert.Equal(@"C:\Dtms\Pressure\Gui\bin\Release\Gui.dll", m_control.GUIDevelopmentCaseRelease(dtmPath, "Gui.dll"));
    }

    /// <summary>
    /// The rows cover a dll that is not found, a dll without the named type, and a file that is
    /// found but cannot be loaded as a managed assembly, whose exception text is shown.
    /// </summary>
    [Theory]
    [InlineData("Missing.dll", "RecordingGui", "CustomGUI not found: ")]
    [InlineData("DtmStandIn.dll", "NoSuchGui", "CustomGUI does not contain the DtmFormObject: NoSuchGui")]
    [InlineData("libuser32.so", "RecordingGui", "System.BadImageFormatException")]
    public void Init_ShowsWhyTheGuiCannotBeCreated(string dllName, string guiName, string error)
    {
        m_dtm.GuiForms[2] = new string[] { dllName, guiName };
        m_control.Init("7", FunctionCall, m_dtm);
        Assert.StartsWith(error, ErrorText());
    }

    [Fact]
    public void Init_ShowsADtmWithoutIsCompanionOrActiveXManagement()
    {
        m_control.Init("7", FunctionCall, new NoCompanionDtm());
        Assert.Equal("This DTM doesn't support the isCompanion interface!", ErrorText());
        m_control.Init("7", FunctionCall, new PlainDtm());
        Assert.Equal("No access to ISFDTTEMPLATE4Lib::IisFdtActiveXManagement.", ErrorText());
    }

    [Fact]
    public void CloseButton_AsksTheDtmToCloseTheControl()
    {
        // A missing dll brings up the error view. Its close button asks the DTM, where the control
        // was registered at Init under invoke id 7, to close the control; the stub then closes the
        // form holding it, which disposes a form shown this way.
        m_dtm.GuiForms[2] = new string[] { "Missing.dll", "RecordingGui" };
        m_control.Init("7", FunctionCall, m_dtm);
        Form form = Show();
        ((Button)m_control.Controls.Find("buttonClose", true)[0]).PerformClick();
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void Init_ChecksTheFunctionCallAgainstTheSchemas()
    {
        string schemaPath = Path.Combine(Path.GetTempPath(), "WFCLControl.Tests.schemas");
        Directory.CreateDirectory(schemaPath);
        File.WriteAllText(Path.Combine(schemaPath, "FunctionCall.xsd"),
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='FunctionCall'><xs:complexType>" +
            "<xs:attribute name='functionId' type='xs:int' use='required'/></xs:complexType></xs:element></xs:schema>");
        // The schema folder reaches the control through the XML_SCHEMA_PATH line of
        // CET_Environment, whose lines are split by \n.
        m_dtm.CET_Environment = "LANGUAGE=en\nXML_SCHEMA_PATH=" + schemaPath;
        string invalidCall = "<FunctionCall functionId=\"2\" unit=\"bar\"/>";
        // The extra unit attribute is not in the schema, so Init fails; the plain call in Init()
        // then passes.
        Assert.False(m_control.Init("7", invalidCall, m_dtm));
        Init();
        m_dtm.InterfaceVersion = "0.1";
        // With interface version 0.1 the same invalid call is accepted, so the schema check
        // depends on the DTM's interface version.
        Assert.True(m_control.Init("7", invalidCall, m_dtm));
    }

    [Fact]
    public void ActiveXMessage_RelaysTheDtmsMessagesToTheGui()
    {
        RecordingGui gui = Init();
        // Integer data becomes the GUI's language string, here "1031".
        Send(tagE_isFDTMessages.E_isFDTActiveXPropertyChangeLanguage, 1031);
        Send(tagE_isFDTMessages.E_isFDTActiveXParameterDataSetLocked, true);
        Send(tagE_isFDTMessages.E_isFDTActiveXAllowPrivateDialogs, true);
        // The DTM state message carries an integer: 3, the position of ElecOnline, sets Online,
        // and 5 below clears it.
        Send(tagE_isFDTMessages.E_isFDTActiveXPropertyChangeDtmState, (int)tagE_isFDTMessages.E_isFDTActiveXPropertyChangeElecOnline);
        Assert.Equal("1031", gui.Language);
        Assert.True(gui.DataSetLocked);
        Assert.True(gui.PrivateDialogsAllowed);
        Assert.True(gui.Online);
        Send(tagE_isFDTMessages.E_isFDTActiveXPropertyChangeDtmState, (int)tagE_isFDTMessages.E_isFDTActiveXParameterRawValues);
        Assert.False(gui.Online);

        // Raw values arrive as handle-value pairs, here 4.25 for handle 1 and "bar" for handle 3.
        // The raw message stores them in the runtime. The converted message then makes the GUI
        // refresh its boxes for handles 1, 2 and 3, and handle 2, never set, shows an empty
        // string.
        object[] values = { 1u, 4.25, 3u, "bar" };
        Send(tagE_isFDTMessages.E_isFDTActiveXParameterRawValues, values);
        Assert.Equal(4.25, gui.Runtime.GetParameterValue(1));
        Send(tagE_isFDTMessages.E_isFDTActiveXConvertedParameterRawValues, values);
        Assert.Equal(new[] { "4.25", "", "bar" }, gui.Controls.Cast<Control>().Select(editBox => editBox.Text));

        // Messages the control knows end with Post told handled is true. The unknown id 99 goes to
        // the GUI's own handler and then to Post with false.
        m_control.ActiveXMessage(99, null);
        Assert.Equal(new[] { "post True", "own 99", "post False" }, gui.Calls.Skip(gui.Calls.Count - 3));
    }

    [Fact]
    public void ActiveXMessage_ThePreHandlerCanTakeAMessage()
    {
        RecordingGui gui = Init();
        // A true from the Pre handler makes the control skip its own handling, so Language stays
        // null, yet Post still runs with handled true.
        gui.TakeMessages = true;
        Send(tagE_isFDTMessages.E_isFDTActiveXPropertyChangeLanguage, 1031);
        Assert.Null(gui.Language);
        Assert.Equal("post True", gui.Calls.Last());
    }

    /// <summary>
    /// The control names the user level by its highest set bit, with 131072, 65536, 8, 4, 2 and 1
    /// in falling rank. So 8 | 4 = 12 gives Planning Engineer, and 0 gives Unknown.
    /// </summary>
    [Theory]
    [InlineData(131072u | 65536u, "OEM Service")]
    [InlineData(65536u | 8u, "Administrator")]
    [InlineData(8u | 4u, "Planning Engineer")]
    [InlineData(4u | 2u, "Maintenance")]
    [InlineData(2u | 1u, "Operator")]
    [InlineData(1u, "Observer")]
    [InlineData(0u, "Unknown")]
    public void UserLevel_TheHighestRoleBitWins(uint userLevel, string expected)
    {
        RecordingGui gui = Init();
        Send(tagE_isFDTMessages.E_isFDTActiveXPropertyChangeUserLevel, userLevel);
        Assert.Equal(expected, gui.UserLevel);
    }

    [Fact]
    public void RawValues_AreKeptOutWhileUploadingOrPrevented()
    {
        // Either flag keeps raw values out of the runtime, so neither 1.0 nor 2.0 is stored for
        // handle 1.
        RecordingGui gui = Init();
        gui.IsInUploadAndCompare = true;
        Send(tagE_isFDTMessages.E_isFDTActiveXParameterRawValues, new object[] { 1u, 1.0 });
        gui.IsInUploadAndCompare = false;
        gui.PreventFromOnlineUpdate = true;
        Send(tagE_isFDTMessages.E_isFDTActiveXParameterRawValues, new object[] { 1u, 2.0 });
        Assert.Null(gui.Runtime.GetParameterValue(1));
    }

    /// <summary>
    /// Each row fixes the control's pairing of a DTM state with a GUI state, and the pairing does
    /// not follow the names: elecNone and elecBus both give dtmState_Uploading, and elecUploading
    /// gives dtmState_Online.
    /// </summary>
    [Theory]
    [InlineData(tagEnumDtmStates.elecNone, DtmState.dtmState_Uploading)]
    [InlineData(tagEnumDtmStates.elecRawOnly, DtmState.dtmState_Ram)]
    [InlineData(tagEnumDtmStates.elecBus, DtmState.dtmState_Uploading)]
    [InlineData(tagEnumDtmStates.elecCommunication, DtmState.dtmState_Comparing)]
    [InlineData(tagEnumDtmStates.elecMemory, DtmState.dtmState_File)]
    [InlineData(tagEnumDtmStates.elecMemoryAssigned, DtmState.dtmState_Monitoring)]
    [InlineData(tagEnumDtmStates.elecMemoryConnected, DtmState.dtmState_Local)]
    [InlineData(tagEnumDtmStates.elecTest, DtmState.dtmState_Monitoring_InTest)]
    [InlineData(tagEnumDtmStates.elecTestStartTest, DtmState.dtmState_Monitoring_InMenuStartTest)]
    [InlineData(tagEnumDtmStates.elecTestWrapUp, DtmState.dtmState_Copy)]
    [InlineData(tagEnumDtmStates.elecUploading, DtmState.dtmState_Online)]
    [InlineData(tagEnumDtmStates.elecConnected, DtmState.dtmState_Connected)]
    [InlineData(tagEnumDtmStates.elecOnline, DtmState.dtmState_Monitoring_Online)]
    public void SetDTMState_MapsTheDtmsStateForTheGui(tagEnumDtmStates state, DtmState expected)
    {
        RecordingGui gui = Init();
        m_control.SetDTMState(state);
        Assert.Equal(expected, gui.State);
    }

    [Fact]
    public void ErrorDevParResponse_ReachesTheGui()
    {
        RecordingGui gui = Init();
        // The parameter id is sent as a uint and reaches the GUI as the int 3.
        m_control.ErrorDevParResponse(3u, "out of range", null);
        Assert.Equal(3, gui.ParameterErrorHandle);
        Assert.Equal("out of range", gui.ParameterErrorMessage);
    }

    [Fact]
    public void Output_GoesToTheContainerBeforeInitThenToTheDtm()
    {
        // Before Init, output goes to the container given by SetContainer; after Init it goes to
        // the DTM, which the stub records with the caption OutputString. ActiveX_Release reports
        // itself as not implemented by the same path.
        m_control.SetOutputString("before");
        Init();
        m_control.SetOutputString("after");
        m_control.ActiveX_Release();
        Assert.Equal(new[] { "OutputString: before" }, m_container.Messages);
        Assert.Equal(new[] { "OutputString: after", "OutputString: Not implemented: ISFDTTEMPLATE4Lib.IisFdtActiveX4::ActiveX_Release" }, m_dtm.Messages);
    }

    [Fact]
    public void GetActiveXInformation_GivesTheFunctionCallHandlesAndMonitoring()
    {
        Init();
        // Info type 1 gives the function call and 16 gives the GUI's handles. Type 32 gives one
        // pair per monitored parameter, the handle and the refresh time in milliseconds, so handle
        // 3 at one second becomes { 3u, 1000u }. Both int and uint info types are taken.
        Assert.Equal(FunctionCall, m_control.GetActiveXInformation(1));
        Assert.Equal(new uint[] { 1, 2, 3 }, m_control.GetActiveXInformation(16u));
        object[] monitoring = (object[])m_control.GetActiveXInformation(32);
        Assert.Equal(3, monitoring.Length);
        Assert.Equal(new object[] { 3u, 1000u }, monitoring[2]);
    }

    [Fact]
    public void SetContainer_ReachesTheRuntime()
    {
        RecordingGui gui = Init();
        FrameContainer container = new FrameContainer();
        // A container set after Init also replaces the one held by the GUI's runtime.
        m_control.SetContainer(container);
        Assert.Same(container, gui.Runtime.FdtContainer);
    }

    [Fact]
    public void Tab_TheHookMovesToTheNextTabStopAndWrapsRound()
    {
        RecordingGui gui = Init();
        // The form is shown and activated so that the edit boxes can take the focus.
        using (Show())
        {
            Control[] editBoxes = gui.Controls.Cast<Control>().ToArray();
            editBoxes[1].Select();
            // MSG { hwnd, message, wParam, ... }
            IntPtr msg = Marshal.AllocHGlobal(8 * IntPtr.Size);
            // Only message and wParam are written, at the offsets the hook's MSG layout gives
            // them. nCode 0 lets the hook act, and it moves the focus from box 1 to box 2.
            Marshal.WriteInt32(msg, IntPtr.Size, (int)NativeMethods.WM_KEYUP);
            Marshal.WriteIntPtr(msg, 2 * IntPtr.Size, (IntPtr)NativeMethods.VK_TAB);
            NativeMethods.s_hookProc(0, IntPtr.Zero, msg);
            Marshal.FreeHGlobal(msg);
            Assert.True(editBoxes[2].Focused);
            // Called directly, the Tab handling wraps from the last box back to the first.
            m_control.ApplyTabKeyUp();
            Assert.True(editBoxes[0].Focused);
        }
    }

    [Fact]
    public void PrepareToRelease_DisposesTheGuiAndUnregisters_UnlessTheGuiRefuses()
    {
        RecordingGui gui = Init();
        gui.RefuseDispose = true;
        // A false from GlobalDispose stops the release before monitoring is cleared or the control
        // is unregistered.
        Assert.False(m_control.PrepareToRelease());
        Assert.NotEmpty(gui.Runtime.MonitoringValues);
        Assert.True(m_dtm.ActiveXControls.ContainsKey("7"));

        gui.RefuseDispose = false;
        // Mono cannot release the managed DTM stand-in as a COM object: all before that is done.
        Assert.Throws<ArgumentException>(() => m_control.PrepareToRelease());
        Assert.True(gui.IsDisposed);
        Assert.Empty(gui.Runtime.MonitoringValues);
        Assert.False(m_dtm.ActiveXControls.ContainsKey("7"));
    }
}
