/*
 * A menu building with no behaviour of its own. It inherits MenuComponent's interaction and passes
 * the Menu building type to the protected base constructor.
 */
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using System.ComponentModel;
using Game.Components.Gameplay.Utils;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;

namespace Game.Components.Gameplay.Buildings
{
    [Scriptable]
    [Aspect.Id(0x47bd00fa), Component("Buildings/", false)]
    public class TycoonBrandLogo : MenuComponent
    {
        public TycoonBrandLogo() : base(Building.EType.Menu)
        {
        }
    }
}
