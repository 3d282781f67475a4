/*
 * A block with one input and one output whose Text shows its Name, defaulting to "Jump". Setting
 * Name raises OnChanged, and the Changed handler calls Init to refresh Text.
 */
using System;

namespace Ixtarex.Sequences
{
	[SequenceBlock("Jump", null)]
	public class JumpBlock : Block
	{
		public Connection InConnection { get; private set; }
		public Connection OutConnection { get; private set; }

		public JumpBlock() :
			base()
		{
			InConnection = this.AddInput("in");
			OutConnection = this.AddOutput("out");

			this.Changed += JumpBlock_Changed;
		}

		void JumpBlock_Changed(object sender, EventArgs e)
		{
			this.Changed -= JumpBlock_Changed;
			Init();
			this.Changed += JumpBlock_Changed;
		}

		public override void Init()
		{
			// Writes the field directly, so supplying the default name raises no OnChanged.
			if (string.IsNullOrEmpty(this.name))
				this.name = "Jump";

			this.Text = this.Name;
		}

		[BlockProperty()]
		public override string Name
		{
			get
			{
				return name;
			}
			set
			{
				this.name = value;
				OnChanged();
			}
		}
	}
}
