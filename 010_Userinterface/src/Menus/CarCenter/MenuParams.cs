/*
 * Plain data holder that pairs a building component with a car project id, which defaults to null.
 * It has no methods, so code that reads it must handle a building or id that was never set.
 */
using Game.Data;
using Game.Data.Cars;
using Ixtarex.Util;
using Ixtarex.Engine;
using Ixtarex.Engine.Graphics;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using Ixtarex.Engine.UI.Diagnostics;
using UserInterface.Widgets;
using UserInterface.Utilities;
using Game.Utils.Extensions;
using Game.Components.Gameplay.Buildings.Generic;

namespace UserInterface.Menus.CarCenter
{
    public class MenuParams
    {
        public BuildingComponent building;
        public string carProjectId = null;
    }
}
