/*
 * Nested value type of RacingHUD that bundles an animation name, a color id and a car id as three
 * strings, with a constructor that sets all three.
 */
using Game.Data;
using Ixtarex.Cinematic;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Assets;
using UserInterface.Controls;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    public partial class RacingHUD : MenuBase
    {
        public struct LoaderData
        {
            public string AnimName;
            public string ColorId;
            public string CarId;

            /// <summary>
            /// Parameters come as anim, colorId, carId, an order unlike the field order, so
            /// positional callers must follow this one.
            /// </summary>
            public LoaderData(string anim, string colorId, string carId)
            {
                CarId = carId;
                AnimName = anim;
                ColorId = colorId;
            }
        }
    }
}
