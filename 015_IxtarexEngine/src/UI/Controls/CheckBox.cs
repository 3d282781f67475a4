/*
 * Extends Button into a two-state toggle. Each tap flips Checked, and a real change plays "check"
 * or "uncheck" on the optional check clip before raising CheckedChanged. On stage entry the clip
 * jumps to its current state's end frame, and stop scripts at both end labels halt later
 * transitions there.
 */
using System;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
	/// <summary>
	/// Check box element to be placed on the UIStage
	/// </summary>
	public class CheckBox : Button
	{
		protected MovieClip check;
		protected bool state;

		public event EventHandler CheckedChanged;

		public bool Checked
		{
			get => state;
			set
			{
				// Re-assigning the same value neither animates nor raises the event.
				if(value != state)
				{
					state = value;
					StartTransition();
					OnCheckChanged();
				}
			}
		}

		public CheckBox()
		{
			AddedToStage += AddedToStageHandler;
			RemovedFromStage += RemovedFromStageHandler;
		}

		private void AddedToStageHandler(object sender, EventArgs e)
		{
			TouchTap += TapHandler;
			check?.GotoAndStop(state ? "check_end" : "uncheck_end");
			check?.AddFrameScript("check_end", MovieClip.StopScript);
			check?.AddFrameScript("uncheck_end", MovieClip.StopScript);
		}

		private void RemovedFromStageHandler(object sender, EventArgs e)
		{
			TouchTap -= TapHandler;
		}

		void TapHandler(object sender, TouchEventArgs touchEvent)
		{
			Checked = !Checked;
		}

		void OnCheckChanged()
		{
			CheckedChanged?.Invoke(this, new EventArgs());
		}

		protected virtual void StartTransition()
		{
			check?.GotoAndPlay(Checked ? "check" : "uncheck");
		}

	}
}
