/*
 * Holds one angle as a script value, exposed to the editor in degrees and offered to scripts
 * through a "get" result connection. Setting Degrees raises a private AngleChanged event. Its
 * handler re-runs Init, which rewrites Text from the rounded degree value, so the label follows
 * every edit. Get returns the stored angle itself, not the rounded number.
 */
using System;
using Ixtarex.Util;
using Angle = Ixtarex.Engine.Angle;

namespace Ixtarex.Sequences
{
	[SequenceBlock("Angle", "Value")]
	public class AngleBlock : ValueBlock
	{
		private Angle angle;

		private Connection getConnection;

		public AngleBlock()
		{
			getConnection = AddResult("get");

			AngleChanged += AngleBlock_AngleChanged;
		}

		public override void Init()
		{
			base.Init();
			Text = Degrees.ToString();
		}

		public override void Init(IScriptContext context)
		{
			base.Init(context);
		}

		private void AngleBlock_AngleChanged(object sender, EventArgs e)
		{
			// The handler detaches itself while Init runs, so a change raised during the refresh
			// cannot re-enter it.
			AngleChanged -= AngleBlock_AngleChanged;
			Init();
			AngleChanged += AngleBlock_AngleChanged;
		}

		private event EventHandler AngleChanged;

		private void OnAngleChanged()
		{
			if (AngleChanged != null)
			{
				AngleChanged(this, EventArgs.Empty);
			}
		}

		[BlockProperty(Exposable = true)]
		public float Degrees
		{
			get
			{
				// Rounded to four decimals for display and editing, e.g. 89.99999 reads back as
				// 90.
				return (float)Math.Round(angle.Degrees, 4);
			}
			set
			{
				angle = Angle.FromDegrees(value);
				OnAngleChanged();
				OnChanged();
			}
		}

		public override object Get(IScriptContext context)
		{
			return angle;
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		[BlockProperty]
		public override string Name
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
