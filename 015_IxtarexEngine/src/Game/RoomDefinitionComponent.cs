/*
 * Holds one color for a room type; setting it forces full opacity and then calls OnChanged.
 */
using System.ComponentModel;

using Ixtarex.Aspects;
using Ixtarex.Util;

using Ixtarex.Engine;

using Reflection = System.Reflection;


namespace Game
{
    [Component("Scripting/Room Definition", false)]
    [FastAccess]
    public class RoomDefinitionComponent : Ixtarex.Engine.Component
    {
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                // Alpha is reset after any assigned value, so a translucent color is stored as
                // opaque.
                color.A = 1f;
                OnChanged();
            }
        }
        Color color = Color.Black;
    }
}
