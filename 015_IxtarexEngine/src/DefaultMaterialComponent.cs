/*
 * Extends the default material provider with two more texture slots, a normal map and Rome, each
 * holding a shader texture parameter name. Once the base class has filled the cached base
 * material, texture values for these slots are added to it. ReadDefaultMaterial then looks for
 * sibling texture files next to the base color, one per slot suffix, and attaches any that exist.
 */
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.ComponentModel;

using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [Component("Game Definition/Default Material Component")]
    [KeepInHeadlessMode]
    public class DefaultMaterialComponent : DefaultMaterialComponentProvider
    {
        public override string DefaultShader { get; set; } = "Shaders/Engine/Standard.bdae";

        [Category("Parameters")]
        [Choice("TextureNames")]
        public string NormalMap {
            get => GetSafeValue("NormalMap", "NormalMap");
            set {
                // The value is stored before CheckPropertiesValue runs, so any other slot already
                // holding the same parameter name is reset to "None".
                parameters["NormalMap"] = value;
                CheckPropertiesValue("NormalMap", value);
            }
        }
        [Category("Parameters")]
        [EnabledIf("EnableNormalMap")]
        public string NormalMapSuffix { get; set; } = "_nm";
        
        [Category("Parameters")]
        [Choice("TextureNames")]
        public string Rome {
            get => GetSafeValue("Rome", "Rome");
            set {
                parameters["Rome"] = value;
                CheckPropertiesValue("Rome", value);
            } 
        }
        [Category("Parameters")]
        [EnabledIf("EnableRom")]
        public string RomSuffix { get; set; } = "_rom";

        /// <summary>
        /// Referenced by name from the EnabledIf attributes, so each suffix can be edited only
        /// while its slot names a real parameter.
        /// </summary>
        private bool EnableNormalMap => !string.IsNullOrEmpty(NormalMap) && !NormalMap.Equals("None");
        private bool EnableRom => !string.IsNullOrEmpty(Rome) && !Rome.Equals("None");

        protected override TObject GetBaseMaterial(bool alpha)
        {
            // Monitor locks are reentrant, so the base call can take this lock again. The extra
            // textures are added only while entry 0 is still empty, right after the base builds
            // it; later changes to NormalMap or Rome do not rebuild the cache.
            lock (baseMaterial)
            {
                if (baseMaterial[0] == null)
                {
                    base.GetBaseMaterial(alpha);
                    if (IsPropertyValid(NormalMap))
                    {
                        // The property key is the chosen shader parameter name, not the word
                        // NormalMap.
                        baseMaterial[0].Add(new TValue(TName.PropertyName(NormalMap), Texture.MakeName("Texture2D", Color.DefaultNormal, false)));
                    }
                    if (IsPropertyValid(Rome))
                    {
                        baseMaterial[0].Add(new TValue(TName.PropertyName(Rome), Texture.MakeName("Texture2D", new Color(1f, 1f, 0f, 0f), false)));
                    }
                }
            }

            return baseMaterial[alpha ? 1 : 0];
        }

        public override TObject ReadDefaultMaterial(ColladaMaterial material)
        {
            TObject ret = base.ReadDefaultMaterial(material);
            if (ret == null)
                return ret;

            if (NormalMapSuffix != null && EnableNormalMap && !string.IsNullOrEmpty(NormalMapSuffix))
            {
                // For base color Tex/Wall_Brick_albedo.png and suffix _nm this tries
                // Tex/Wall_Brick_nm.png, then Tex/Wall_nm.png, and yields null if neither exists.
                string n = FindPathFromBaseColor(material.BaseColor, NormalMapSuffix);

                if (!string.IsNullOrEmpty(n) && TalrolinStream.Exists(n))
                {
                    ret.Add(new TValue(TName.PropertyName(NormalMap), n));
                }
            }

            if (RomSuffix != null && EnableRom && !string.IsNullOrEmpty(RomSuffix))
            {
                string r = FindPathFromBaseColor(material.BaseColor, RomSuffix);

                if (!string.IsNullOrEmpty(r) && TalrolinStream.Exists(r))
                {
                    ret.Add(new TValue(TName.PropertyName(Rome), r));
                }
            }

            return ret;
        }
    }
}
