using System;
using System.Windows.Forms;

using DtmStandIn;
using ISFDTTEMPLATE4Lib;

/// <summary>
/// The FDT frame's part: hosts a WFCLControl for the stand-in DTM's form 1 and sends it the DTM's parameter values.
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main()
    {
        Form form = new Form();
        form.Text = "WFCLControl";
        WFCLControl control = new WFCLControl();
        control.Dock = DockStyle.Fill;
        form.Controls.Add(control);

        control.SetContainer(new FrameContainer());
        control.Init("1", "<FunctionCall functionId=\"1\"/>", new Dtm());

        object[] values = { 1u, 4.25, 2u, "mbar", 3u, 100 };
        control.ActiveXMessage((int)tagE_isFDTMessages.E_isFDTActiveXParameterRawValues, values);
        control.ActiveXMessage((int)tagE_isFDTMessages.E_isFDTActiveXConvertedParameterRawValues, values);

        Application.Run(form);
    }
}
