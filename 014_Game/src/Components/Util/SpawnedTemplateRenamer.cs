/*
 * Renames a spawned template's file name by putting PostFix before its extension.
 */
using System;
using System.IO;

using Ixtarex.Aspects;

namespace Game.Components.Util
{
    [Ixtarex.Engine.ComponentAttribute("Util/")]
    public class SpawnedTemplateRenamer : GameComponent
    {
        public string PostFix { set; get; }

        /// <summary>
        /// For "level.tx" with PostFix "_b", ext is ".tx", the first 5 characters "level" are kept
        /// and the result is "level_b.tx"; an empty PostFix returns the input unchanged.
        /// </summary>
        public string GetNewName(string templateInput)
        {
            if (!string.IsNullOrEmpty(PostFix))
            {
                var ext = System.IO.Path.GetExtension(templateInput);
                var postfixWithExt = PostFix + ext;
                return templateInput.Substring(0, templateInput.Length - ext.Length) + postfixWithExt;
            }

            return templateInput;
        }
    }
}
