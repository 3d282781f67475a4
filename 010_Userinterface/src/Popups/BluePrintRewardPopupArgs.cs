using EngineOnline.Engine.Analytics;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Game.Components.CRM;
using Game.Components.Gameplay.Vehicles.Customization.Modifications.CarParts;
using Game.Components.CRM.Composite;
using Game.Components.PlayerProfile;
using UserInterface.Helpers;
using UserInterface.Utilities;
using UserInterface.Application;
using Game.Components.BlueprintsModule.Gameplay.Collectible;
using Game.Components.CarOverhaul;
using Game.Utils;
using Game.Utils.TokenTables;
using Game.Components.CommonDataContext;

namespace UserInterface.Popups
{
	/// <summary>
	/// Plain data holder for the blueprint reward popup; both fields are public and set by the
	/// caller, and nothing here checks them for null.
	/// </summary>
	public class BluePrintRewardPopupArgs
	{
		public ITokenTableEntry item;
		public BundleItem bundleItem;
	}
}
