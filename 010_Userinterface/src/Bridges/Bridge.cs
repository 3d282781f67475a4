/*
 * Base class for UI bridges, which hold the RootManager and its Stage. Subclasses forward game
 * data to menus, and Destroy tells BridgeDestroyed listeners before dropping both references.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using System.ComponentModel;
using UserInterface.Managers;


namespace UserInterface.Bridges
{
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public abstract class Bridge
	{
		public delegate void BridgeEventHandler(object sender, BridgeEventArgs args);

		/// <summary> Called when the bridge is being destroyed. </summary>
		public event BridgeEventHandler BridgeDestroyed;


		public Stage Stage { get; private set; }
		public RootManager Root { get; private set; }


		public const int UNASSIGNED_INDEX = -1;
		public const string UNASSIGNED_ID = "unassigned";

		public const int UNASSIGNED_INVENTORY_ID = -1;
		public const string UNASSIGNED_PATH = "./";


		public const string INVALID_SKILLID = "generic_passive";


		public Bridge(RootManager root) 
		{
			Root = root;
			Stage = Root.Stage;
		}

		public virtual void Destroy() 
		{
			// The event is raised before Stage and Root are nulled, so listeners can still reach
			// them while handling it; after this the bridge must not be used.
			DispatchBridgeDestroyed(new BridgeEventArgs(true, true));

			Stage = null;
			Root = null;
		}
		
		protected virtual void DispatchBridgeDestroyed(BridgeEventArgs args)
		{
			BridgeDestroyed?.Invoke(this, args);
		}

		
		protected virtual void DebugChangedHandler(EventDispatcher sender, Event e) {}

	}
}
