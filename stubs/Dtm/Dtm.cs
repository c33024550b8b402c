// Stand-in for a DTM made with the isFDT template 4: it names the custom GUI of each form id
// (ParameterGui, in this assembly), reports its state, and keeps the ActiveX controls registered with it.
using System.Collections.Generic;
using System.Windows.Forms;

using ISFDTTEMPLATE4Lib;
using Jigfdt.Fdt100;
using ZallanexElectric.IsCompanionLib;

namespace DtmStandIn
{
    public class Dtm : FrameContainer, IDtm, IisCompanion, IisFdtBaseDTM, IisFdtActiveXManagement
    {
        // form id -> { GUI dll, GUI type }
        public readonly Dictionary<int, string[]> GuiForms = new Dictionary<int, string[]>();
        public string InterfaceVersion = "1.0";
        public string SystemTag = "TT-101";
        public tagEnumDtmStates State = tagEnumDtmStates.elecMemory;

        public Dtm()
        {
            GuiForms[1] = new string[] { "DtmStandIn.dll", "ParameterGui" };
        }

        public string CET_Environment { get; set; }

        public void GetGuiDllPath(int formId, out string dtmPath, out string dllName, out string guiName)
        {
            // The DTM's own path, the Windows way.
            dtmPath = typeof(Dtm).Assembly.Location.Replace('/', '\\');
            dllName = GuiForms[formId][0];
            guiName = GuiForms[formId][1];
        }

        public string GetInterfaceVersion()
        {
            return InterfaceVersion;
        }

        public string GetSystemTag()
        {
            return SystemTag;
        }

        public tagEnumDtmStates GetDTMState()
        {
            return State;
        }

        public void RegisterActiveX(string invokeId, object activeX, int flags)
        {
            ActiveXControls[invokeId] = (Control)activeX;
        }

        public void UnregisterActiveX(string invokeId)
        {
            ActiveXControls.Remove(invokeId);
        }
    }
}
