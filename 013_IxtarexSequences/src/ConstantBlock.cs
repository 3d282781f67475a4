/*
 * Value block that returns a constant parsed from a string property and shows the raw text as the
 * block's label. Setting ConstantValue stores the text, converts it through processValue and
 * raises the change notification, whose handler re-runs Init to refresh the label.
 */
using System;

namespace Ixtarex.Sequences
{
    [SequenceBlock("Constant", "Value")]
	public class ConstantBlock : ValueBlock
	{
		private String constantValueStr;
		private Object constantValue;

		public ConstantBlock()
		{
			AddResult("get", null);

			constantValueStr = "";
			constantValue = null;

			Changed += ConstantBlock_Changed;
		}

		public override void Init()
		{
			base.Init();
			Text = ConstantValue;
		}

		public override object Get(IScriptContext context)
		{
			return constantValue;
		}

		/// <summary>
		/// Reports the runtime type of the parsed value, or Object while the parsed value is null.
		/// </summary>
		public override Type DataType
		{
			get
			{
				if (constantValue==null)
				{
					return typeof(Object);
				}
				return constantValue.GetType();
			}
		}

		private void ConstantBlock_Changed(object sender, EventArgs e)
		{
			Changed -= ConstantBlock_Changed;

			Init();

			Changed += ConstantBlock_Changed;
		}

        [BlockProperty(Exposable = true)]
		public String ConstantValue
		{
			get
			{
				return constantValueStr;
			}
			set
			{
				constantValueStr = value;
				constantValue = processValue(value);
				OnChanged();
			}
		}

		[BlockProperty()]
		public override String Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
				OnChanged();
			}
		}
	}
}
