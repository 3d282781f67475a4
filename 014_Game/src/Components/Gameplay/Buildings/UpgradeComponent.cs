/*
 * A building component that applies one shared upgrade bonus chosen from its data's upgrading
 * target. When placed on the map, the selected type defaults from the data, and the menu opens if
 * the type is still unknown. While the component is active and operational, the bonus is
 * registered as an external level on the shared upgrade info for that type. SelectUpgrade swaps
 * the bonus by removing the old registration before adding the new one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;
using Game.Utils.Extensions;
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Game.Components.Gameplay.Buildings
{
	[Scriptable, Aspect.Id(0x729771b0), Component("Buildings/", false)]
	public class UpgradeComponent : BuildingComponent
	{
		public UpgradeComponent() : this(Building.EType.Upgrade) { }
		protected UpgradeComponent(Building.EType type) : base(type) { }
		
		
		//
		// UpgradeComponent interface
		//
		[Category("100.Upgrade"), Browsable(true), Choice("SelectedTypeChoice")]
		public Upgrade.EType SelectedType
		{
			get => _selectedType;
			set => _selectedType = value;
		}
		/// <summary>
		/// Yields the types whose upgrade entry is marked Shared. If the data or its upgrading
		/// target is null, it yields just UNKNOWN.
		/// </summary>
		public IEnumerable<Upgrade.EType> SupportedTypes => _GetSupportedTypes();

		/// <summary>
		/// Keys are the enum names, and SelectedType's Choice attribute refers to this property by
		/// name.
		/// </summary>
		public Dictionary<string, Upgrade.EType> SelectedTypeChoice => SupportedTypes.ToDictionary(t => t.ToString(), t => t);

		/// <summary>
		/// When the component is inactive, only the type is recorded, and OnActivate applies the
		/// bonus later.
		/// </summary>
		public void SelectUpgrade(Upgrade.EType upgradeType)
		{
			if (_active)
			{
				_RemoveBonus();
			}
			SelectedType = upgradeType;
			if (_active)
			{
				_AddBonus();
			}
		}
		
		
		//
		// BuildingComponent overridable methods
		//
		protected override void AddedToMap()
		{
			base.AddedToMap();
			
			_SetDefaultType();

			// Check if the upgrade type was set, and initialize the menu.
			if (SelectedType == Upgrade.EType.UNKNOWN)
			{
				// UNKNOWN at this point means the data's UpgradingType was also UNKNOWN, so the
				// menu opens for the player to pick a type.
				RaiseOpenMenu();
			}
		}
		
		protected override void DoInteraction()
		{
			if (IsOperational)
			{
				RaiseOpenMenu();
			}
			else
			{
				base.DoInteraction();
			}
		}
		
		public override void OnActivate()
		{
			base.OnActivate();
			_active = true;
			_AddBonus();
		}
		
		public override void OnDeactivate()
		{
			// The bonus is removed while _active is still true and before the base deactivation
			// runs.
			_RemoveBonus();
			_active = false;
			base.OnDeactivate();
		}
		

		//
		// Implementation
		//
		private IEnumerable<Upgrade.EType> _GetSupportedTypes()
		{
			var result = Data?.UpgradingTarget?.UpgradeTable.Values?.Where(u => u.Shared).Select(u => u.Type)
			             ?? GameExt.ToEnumerable(Upgrade.EType.UNKNOWN);
			return result;
		}

		private void _SetDefaultType()
		{
			if (SelectedType == Upgrade.EType.UNKNOWN)
			{
				SelectedType = Data.UpgradingType;
			}
		}

		private void _AddBonus()
		{
			if(IsOperational) {
				if (SelectedType != Upgrade.EType.UNKNOWN) {
					var info = GetSharedUpgradeInfo(World, Data.UpgradingTarget, SelectedType, true);
					info?.AddExtLevel(this);
				}
			}
		}

		private void _RemoveBonus()
		{
			// Unlike _AddBonus, this runs without checking IsOperational or UNKNOWN, and a missing
			// info is skipped by the null-conditional call.
			var info = GetSharedUpgradeInfo(World, Data.UpgradingTarget, SelectedType, false);
			info?.RemoveExtLevel(this);
		}

		
		//
		// Member variables
		//
		[Unsynchronized]
		private Upgrade.EType _selectedType = Upgrade.EType.UNKNOWN;
		[Unsynchronized]
		private bool _active;
	}
}
