/*
 * Bundles a token-table entry and a bundle item into one object so both can travel together as a
 * single data argument.
 */
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Game.Components.CRM;
using Game.Components.PlayerProfile;
using UserInterface.Utilities;
using Game.Utils;
using Game.Utils.TokenTables;

namespace UserInterface.Popups
{
	public class BluePrintRewardPopupArgs
	{
		public ITokenTableEntry item;
		public BundleItem bundleItem;
	}
}
