/*
 * Exposes the object's local position as SavedPosition, readable and writable through fast-access
 * token 97 and ignored by templates.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Components.Map;
using Game.Components.CRM;
using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent
    {
        [TemplateIgnore(true)]
        public Ixtarex.Engine.Vector3 SavedPosition {
            get => GameObject.LocalPosition;
            set => GameObject.LocalPosition = value;
        }
    }
}
