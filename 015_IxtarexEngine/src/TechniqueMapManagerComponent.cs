/*
 * Exposes the graphics system's current technique map as a component property, restricted to the
 * map names registered in its technique map module.
 */
using Ixtarex.Util;
using Ixtarex.Aspects;

using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    [ComponentAttribute("Global Components/Technique Map Manager", true)]
    public class TechniqueMapManagerComponent :
        Component, IFastAccess
    {

        /// <summary>
        /// Looked up on every access, so nothing is cached.
        /// </summary>
        static GraphicsSystem graphicSystem
            => GameApplication.Instance.GetSystem<GraphicsSystem>();

        [ChoiceAttribute(nameof(CurrentChoices))]
        public string Current
        {
            get => graphicSystem.CurrentTechniqueMap;
            set => graphicSystem.CurrentTechniqueMap = value;
        }

        /// <summary>
        /// Each map name is both key and value, so label and stored choice match.
        /// </summary>
        public Dictionary<string, string> CurrentChoices
            => Module.Maps.ToDictionary(p => p.Key, p => p.Key);

        public TechniqueMapModule Module => graphicSystem.TechniqueMapsModule;
    }
}
