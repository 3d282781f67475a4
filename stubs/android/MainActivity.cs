// Stand-in for the game's Java activity (Com.Ixtarex.Android.MainActivity), which on Android holds the
// native engine's surface and lifecycle: the launcher activity derives from it. When the activity is
// destroyed, the engine's main loop ends.
using Android.App;
using Android.OS;
using Ixtarex.Engine;

namespace Com.Ixtarex.Android
{
	public class MainActivity : Activity
	{
		/// <summary>
		/// The engine's surface is not here: the engine stand-in needs no set-up from the activity.
		/// </summary>
		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected override void OnDestroy()
		{
			MainLoop.End();
		}
	}
}
