// Stand-in for a DTM's custom GUI: one edit box per parameter handle, showing the value that the
// runtime holds when the DTM names that handle; it asks the runtime to monitor its parameters.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using ZallanexElectric.DtmGuiLibrary;

namespace DtmStandIn
{
    public class ParameterGui : DtmFormControl
    {
        private static readonly uint[] s_parameterHandles = { 1u, 2u, 3u };
        private readonly Dictionary<int, TextBox> m_editBoxes = new Dictionary<int, TextBox>();

        public ParameterGui(RuntimeWrapper runtime) : base(runtime)
        {
            for (int i = 0; i < s_parameterHandles.Length; i++)
            {
                int handle = (int)s_parameterHandles[i];
                TextBox editBox = new TextBox();
                editBox.Location = new Point(8, 8 + 28 * i);
                editBox.TabIndex = i;
                Controls.Add(editBox);
                m_editBoxes[handle] = editBox;
                runtime.AddMonitoring(handle, TimeSpan.FromSeconds(1));
            }
        }

        public override ErrorItem UpdateParameterRawValues(int[] handles)
        {
            foreach (int handle in handles)
            {
                TextBox editBox;
                if (m_editBoxes.TryGetValue(handle, out editBox))
                {
                    editBox.Text = Convert.ToString(Runtime.GetParameterValue(handle), CultureInfo.InvariantCulture);
                }
            }
            return null;
        }

        public override object GetGuiParameterHandles()
        {
            return s_parameterHandles.Clone();
        }
    }
}
