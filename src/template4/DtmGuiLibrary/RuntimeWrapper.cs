/*
 * Carries what a custom GUI gets from WFCLControl: the DTM, invoke id, function call and
 * container, the paths set once through ExtraInitialization, a table of parameter values by
 * handle, and the list of parameters to monitor. GetRuntimeArgs hands over the wrapper itself as
 * the only constructor argument, so a GUI type needs a constructor that takes a RuntimeWrapper, as
 * DtmFormControl has.
 */
using System;
using System.Collections.Generic;

using Jigfdt.Fdt100;

namespace ZallanexElectric.DtmGuiLibrary
{
    /// <summary>
    /// A parameter that the custom GUI asks the DTM to monitor.
    /// </summary>
    public struct MonitoringValue
    {
        public int parameterHandle;
        public TimeSpan refreshTime;
    }

    /// <summary>
    /// What WFCLControl hands the custom GUI: the DTM, the function call and the values of the DTM's parameters.
    /// </summary>
    public class RuntimeWrapper
    {
        #region - Private Fields -
        private readonly Dictionary<int, object> m_parameterValues = new Dictionary<int, object>();
        private MonitoringValue[] m_monitoringValues = new MonitoringValue[0];
        #endregion

        #region - Properties -
        public IDtm Dtm { get; set; }
        public string InvokeId { get; set; }
        public string FunctionCall { get; set; }
        public IFdtContainer FdtContainer { get; set; }
        public string DtmFullPath { get; private set; }
        public string DllName { get; private set; }
        public string GuiName { get; private set; }

        public MonitoringValue[] MonitoringValues
        {
            // Returns the live array, not a copy. AddMonitoring and ClearMonitoring replace it, so
            // an array fetched earlier does not see later changes.
            get { return m_monitoringValues; }
        }
        #endregion

        #region - Public Method -
        public void ExtraInitialization(string dtmFullPath, string dllName, string guiName)
        {
            DtmFullPath = dtmFullPath;
            DllName = dllName;
            GuiName = guiName;
        }

        /// <summary>
        /// The arguments of the custom GUI's constructor.
        /// </summary>
        public object[] GetRuntimeArgs()
        {
            return new object[] { this };
        }

        public ErrorItem SetParameterValue(int parameterHandle, object value)
        {
            // A second write to the same handle overwrites the first; the null return counts as no
            // error through ErrorItem's bool conversion.
            m_parameterValues[parameterHandle] = value;
            return null;
        }

        public object GetParameterValue(int parameterHandle)
        {
            object value;
            // An unknown handle gives null, the same as a stored null.
            m_parameterValues.TryGetValue(parameterHandle, out value);
            return value;
        }

        public void AddMonitoring(int parameterHandle, TimeSpan refreshTime)
        {
            // Each call appends one entry, with no check for a repeated handle; ParameterGui's
            // three handles give a length of 3.
            int index = m_monitoringValues.Length;
            Array.Resize(ref m_monitoringValues, index + 1);
            m_monitoringValues[index].parameterHandle = parameterHandle;
            m_monitoringValues[index].refreshTime = refreshTime;
        }

        public void ClearMonitoring()
        {
            m_monitoringValues = new MonitoringValue[0];
        }
        #endregion
    }
}
