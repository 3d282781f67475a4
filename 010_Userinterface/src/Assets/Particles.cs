using System.Diagnostics.CodeAnalysis;

namespace UserInterface.Assets
{
	/// <summary>
	/// Paths of the interface particle effects, loaded with LoadVFX.
	/// </summary>
	public class Particles
	{
		static public string UI_menu_wheel_item_production_00
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "3d/VFX/ui/UI_menu_wheel_item_production_00.tx";
	}
}
