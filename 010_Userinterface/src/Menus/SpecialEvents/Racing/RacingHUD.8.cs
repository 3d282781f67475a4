using Game.Cinematics;
using Game.Customizations;
using Game.Data;
using Ixtarex.Cinematic;
using Ixtarex.Common;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine.Animations.Tweening;
using Ixtarex.Engine.Animations.Tweening.Easing;
using Ixtarex.Engine.GlobalActors;
using Ixtarex.Engine.Math;
using Ixtarex.Engine.UI.Assets.Unity;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Display.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Assets;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Impl.X2JScore;
using Polenter.Serialization.Advanced;
using UnityEngine;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Effects.GenericPopupAssistor;
using UserInterface.Effects.GenericTooltipAssistor.Customizations;
using UserInterface.Generic;
using UserInterface.Generic.GenericPopup;
using UserInterface.Menus.SpecialEvents.Common;
using UserInterface.Tweening.Displays;
using UserInterface.VirtualCurrencies;
using Display = Game.Events.Event.Display;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    public partial class RacingHUD : MenuBase
    {
        public struct LoaderData
        {
            /// <summary>
            /// Each field defaults to null when the struct is made with its parameterless
            /// constructor, so readers cannot assume a value is set.
            /// </summary>
            public string AnimName;
            public string ColorId;
            public string CarId;

            /// <summary>
            /// All three fields are assigned because a C# struct constructor must set every field
            /// before returning; the order does not matter.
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
