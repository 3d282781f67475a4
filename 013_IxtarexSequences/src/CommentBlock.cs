/*
 * An info block whose displayed Text is a copy of its Comment. Setting Comment raises OnChanged,
 * and the Changed handler calls Init to copy the new value into Text.
 */
using System;

namespace Ixtarex.Sequences
{
	[SequenceBlock("Comment", "Info")]
	public class CommentBlock : InfoBlock
	{
		private string comment;
		[BlockProperty()]
		public string Comment
		{
			get { return comment; }
			set
			{
				comment = value;
				OnChanged();
			}
		}

		public CommentBlock()
		{
			this.Changed += SectionBlock_Changed;
		}

		public override void Init()
		{
			Text = Comment;
		}

		void SectionBlock_Changed(object sender, EventArgs e)
		{
			this.Changed -= SectionBlock_Changed;
			Init();
			this.Changed += SectionBlock_Changed;
		}
	}
}
