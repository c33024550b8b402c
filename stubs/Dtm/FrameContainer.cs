// Stand-in for the FDT frame's container of an ActiveX control: it writes the user messages
// to the console and keeps them, and closes the window of an ActiveX control registered with it.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ISFDTTEMPLATE4Lib;
using Jigfdt.Fdt100;

namespace DtmStandIn
{
    public class FrameContainer : IFdtContainer, IisFdtActiveXContainer
    {
        public readonly List<string> Messages = new List<string>();
        public readonly Dictionary<string, Control> ActiveXControls = new Dictionary<string, Control>();

        public void UserMessage(string text, string caption, uint flags)
        {
            string message = caption + ": " + text;
            Console.WriteLine(message);
            Messages.Add(message);
        }

        public void SendCloseActiveX(string invokeId)
        {
            Control activeX;
            Form form = ActiveXControls.TryGetValue(invokeId, out activeX) ? activeX.FindForm() : null;
            if (form != null)
            {
                form.Close();
            }
        }
    }
}
