/*
 * Carries one option's label, label ID, value and a callback taking the option.
 */
using System;

namespace Ixtarex.Engine.UI.Controls
{
    public struct OptionData
    {
        public string Label { get; set; }
        public string LabelID { get; set; }
        public object Value { get; set; }
        public Action<OptionData> SelectCallback { get; set; }
    }
}
