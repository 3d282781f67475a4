/*
 * Parses a redirect string such as "Menu_Shop" into a type and arguments: the part before the
 * first underscore must name an ERedirectType, and the rest become Args. Typed properties then
 * resolve the first argument into a live building, building data, menu name or store pack, and
 * return null for other types.
 */
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;
using Game.Data.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.CRM
{
	public class RedirectData
	{
		public enum ERedirectType { Invalid = 0, Building, Menu, IAPPopup };

		public bool IsValidType						=> Type != ERedirectType.Invalid;
		public ERedirectType Type					{ get; set; } = ERedirectType.Invalid;

		public List<string> Args 					{ get; } = new List<string>();
		private string GetArg(int index)			=> Args.ElementAtOrDefault(index);

		public BuildingComponent SelectedBuilding	=> (Type == ERedirectType.Building) ? GameDll.World.Root.AllComponents.OfType<BuildingComponent>().FirstOrDefault(c => c.Data?.Id == GetArg(0)) : null;
		public Building SelectedBuildingData		=> (Type == ERedirectType.Building) ? GetArg(0)?.ToBuilding() : null;
		public string PushMenuName					=> (Type == ERedirectType.Menu) ? GetArg(0) : null;

		public bool ShowIAPPopup 					=> Type == ERedirectType.IAPPopup;
		public GameItemData IAPBundle 				=> ShowIAPPopup ? GameDll.World.EnumerateActiveComponents<GameIapStoreComponent>()?.FirstOrDefault()?.AllPacks?.FirstOrDefault(p => p.Id == GetArg(0)) : null;

		public RedirectData(string data)
		{
			Type = ERedirectType.Invalid;

			if (string.IsNullOrEmpty(data))
				return;

			var items = data.Split('_').ToList();

			if (items.Count() <= 0)
				return;

			var dataTypeRaw = items[0];
			items.RemoveAt(0);

			// An unknown type leaves Type Invalid and Args empty; Enum.TryParse also accepts
			// numeric text.
			if (System.Enum.TryParse<ERedirectType>(dataTypeRaw, out var type))
			{
				Type = type;
				Args = items;
			}
		}

		public RedirectData(string data, GameItemData iapBundle) : this(data)
		{
			// We should select a valid bundle
			if (ShowIAPPopup && iapBundle != null && string.IsNullOrEmpty(GetArg(0)))
			{
				// Falls back to the given bundle only when an IAPPopup string carried no id, e.g.
				// "IAPPopup" alone.
				Args.Add(iapBundle.Id);
			}
		}
	}
}
