/*
 * Holds 2D animations keyed by their Id. They are built either from an AnimationSetEntry's entry
 * list or from a JSON array, and the IAnimation2D factories turn each element into a still or
 * sequence animation.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Game.Components.Graphics._2D
{
    public class Animation2DSet
    {
        private Dictionary<string, IAnimation2D> animations = new Dictionary<string, IAnimation2D>();

        public string Id { get; private set; }

        public Dictionary<string, IAnimation2D> Animations
        {
            get
            {
                return animations;
            }
            private set
            {
                animations = value;
            }
        }
        public Animation2DSet()
        {
        }
        /// <summary>
        /// Dictionary.Add throws on a repeated Id. An entry whose type the factory doesn't handle
        /// yields null, so reading animation.Id then throws.
        /// </summary>
        public Animation2DSet(AnimationSetEntry animationSetEntry)
        {
            foreach (var animEntry in animationSetEntry.AnimationEntryList)
            {
                IAnimation2D animation = IAnimation2D.CreateAnimation2D(animEntry);
                animations.Add(animation.Id, animation);
            }
        }

        /// <summary>
        /// Adds to any animations already present, so results from both sources merge under the
        /// same duplicate-Id rule.
        /// </summary>
        public void InitFromStaticData(JToken jsonData)
        {
            foreach (JToken animationData in jsonData)
            {
                IAnimation2D animation = IAnimation2D.CreateFromStaticData(animationData);
                animations.Add(animation.Id, animation);
            }
        }
    }
}
