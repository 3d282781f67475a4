/*
 * Fallback task for unmapped types; it never counts progress and shows ParamID as its message.
 */
using System;

namespace Game.Progression
{
	[Serializable]
	public class UnknownTaskInfo : TaskInfo
	{
		/// <summary>
		/// Always zero, so no progress is ever shown.
		/// </summary>
		public override int CurrentAmount	{ get { return 0; } }
		public override int TotalAmount		{ get { return this.Data.ParamAmount; } }
		public override string Message		{ get { return this.Data.ParamID; } }
	}
}
