namespace EngineOnline.OnlinePlatform
{
	/// <summary>
	/// Response inspector state.
	/// </summary>
	public class ResponseInspectorState
	{
		/// <summary>
		/// Has no state or behaviour of its own.
		/// </summary>
		public ResponseInspectorState ()
		{
		}
	}
}
