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
        private readonly List<MonitoringValue> m_monitoringValues = new List<MonitoringValue>();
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
            get { return m_monitoringValues.ToArray(); }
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
            m_parameterValues[parameterHandle] = value;
            return null;
        }

        public object GetParameterValue(int parameterHandle)
        {
            object value;
            m_parameterValues.TryGetValue(parameterHandle, out value);
            return value;
        }

        public void AddMonitoring(int parameterHandle, TimeSpan refreshTime)
        {
            MonitoringValue monitoringValue;
            monitoringValue.parameterHandle = parameterHandle;
            monitoringValue.refreshTime = refreshTime;
            m_monitoringValues.Add(monitoringValue);
        }

        public void ClearMonitoring()
        {
            m_monitoringValues.Clear();
        }
        #endregion
    }
}
