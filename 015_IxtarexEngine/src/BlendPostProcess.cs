/*
 * Defines a post-process component that overlays a texture on the scene, using the TextureBlend
 * effect file passed to the base constructor. The pass reports itself enabled only once a texture
 * is assigned. Each material update selects the "Premultiplied" technique and binds the texture. A
 * static token map lets the fast-access interface read and write its two properties by integer
 * token. Unknown names and other levels are handed on to Component.
 */
using Ixtarex.Aspects;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace Ixtarex.Engine
{
    [Component("Graphics/Post Process/Blend", false)]
    public class BlendPostProcess
        : PostProcessComponent, IFastAccess
    {
        public BlendPostProcess()
            : base("PostProcess/TextureBlend.bdae", false)
        {
            // Starting with no texture keeps PostProcessEnabled false until one is assigned.
            this.Texture = null;
        }

        public override bool PostProcessEnabled
        {
            get
            {
                // Both conditions must hold, so a pass the base considers enabled still reports
                // false while Texture is null.
                return base.PostProcessEnabled && this.Texture != null;
            }
        }

        protected override void UpdateMaterialParameters(Material material)
        {
            material.CurrentTechnique = "Premultiplied";
            // The name "texture1" must match the parameter declared in the effect file.
            material.GetParameter("texture1").SetValue(this.Texture);
        }

        /// <summary>
        /// Texture to blend over the scene.
        /// </summary>
        public Texture Texture
        {
            get;
            set;
        }


        #region IFastAccess implementation
        static Dictionary<FastTokenKey, int> __FastAccessMap;
        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent first calls cannot
        /// build the map twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetBlendPostProcessFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>()
                {
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BlendPostProcess", "PostProcessEnabled"), 1 },
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BlendPostProcess", "Texture"), 2 },
                };
            }
            int i;
            // On a match, the caller's level is packed into bits 24 and up: Texture at level 1
            // gives 2 | (1 << 24) = 16777218. On a miss, Component is asked with level + 1.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out i))
                i = Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                i |= (level << 24);
            return i;
        }
        
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level addresses an ancestor class, and the base resolves it with one level
            // fewer.
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }

            switch (token)
            {
                case 1:
                    // PostProcessEnabled has no setter, so a write with token 1 is accepted and
                    // ignored.
                    break;
                case 2:
                    this.Texture = (Ixtarex.Engine.Texture)value;
                    break;
                default:
                    throw new FastAccessException(token);
            }
        }
        
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }
            switch (token)
            {
                case 1:
                    return this.PostProcessEnabled;
                case 2:
                    return this.Texture;
                default:
                    throw new FastAccessException(token);
            }
        }
        #endregion
    }
}
