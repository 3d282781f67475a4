/*
 * An info block whose displayed Text is a copy of its Title. Setting Title raises OnChanged, and
 * the Changed handler calls Init to copy the new value into Text.
 */
using System;

namespace Ixtarex.Sequences
{
	[SequenceBlock("Section", "Info")]
	public class SectionBlock : InfoBlock
	{
		private string title;
		[BlockProperty()]
		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				OnChanged();
			}
		}

		public SectionBlock()
		{
			this.Changed += SectionBlock_Changed;
		}

		public override void Init()
		{
			this.Text = Title;
		}

		void SectionBlock_Changed(object sender, EventArgs e)
		{
			this.Changed -= SectionBlock_Changed;
			Init();
			this.Changed += SectionBlock_Changed;
		}
	}
}
