/*
 * A building component whose interaction opens its menu once the building is operational and
 * otherwise falls back to the base building interaction. The camera is not centred on it when the
 * player interacts with it.
 */
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;

namespace Game.Components.Gameplay.Buildings
{
	[Scriptable, Aspect.Id(0x5e94d20c), Component("Buildings/", false)]
	public class MenuComponent : BuildingComponent
	{
		/// <summary>
		/// The public constructor tags the building as a Menu type, and subclasses pass their own
		/// type through the protected constructor.
		/// </summary>
		public MenuComponent() : this(Building.EType.Menu) { }
		protected MenuComponent( Building.EType type ) : base( type ) { }

		public override bool CenterCamOnInteraction => false;

		// MenuComponent keeps no fast-access member: lookups go on to BuildingComponent at the same level.
		protected static int GetFastTokenByLevel(FastTokenKey fastTokenKey, int level) => GetFastToken(fastTokenKey, level);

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
	}
}
