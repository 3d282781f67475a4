/*
 * Supplies default materials to the COLLADA template reader and registers itself as
 * ColladaTemplateReader.DefaultMaterial on creation. Texture slots keep their chosen shader
 * parameter names in the shared parameters dictionary, read through GetSafeValue and kept distinct
 * by CheckPropertiesValue. GetBaseMaterial builds two cached template objects, opaque and alpha,
 * and ReadDefaultMaterial derives a per-material object from one of them. The shader file is
 * loaded only in the editor, where it feeds the choice lists.
 */
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Ixtarex.Aspects;
using Newtonsoft.Json;

namespace Ixtarex.Engine
{
    public abstract class DefaultMaterialComponentProvider : Component, IDefaultMaterialProvider
    {
        [Category("Properties")]
        public abstract string DefaultShader { get; set; }

        [Category("Techniques")]
        [Choice("TechniqueNames")]
        public string DefaultTechnique {
            // Falls back to the loaded shader's current technique; outside the editor no shader is
            // loaded, so this stays null unless set.
            get => defaultTechnique ?? material?.CurrentTechnique;
            set
            {
                if (defaultTechnique != value || material?.CurrentTechnique != value)
                {
                    defaultTechnique = value;
                }
            }
        }
        private string defaultTechnique;

        [Category("Techniques")]
        [Choice("TechniqueNames")]
        public string AlphaTechnique
        {
            get => alphaTechniqueName ?? material?.CurrentTechnique;
            set
            {
                if (alphaTechniqueName != value || material?.CurrentTechnique != value)
                {
                    alphaTechniqueName = value;
                }
            }
        }
        private string alphaTechniqueName = "Alpha";

        [Category("Parameters")]
        [Choice("TextureNames")]
        public string BaseColor
        {
            get => GetSafeValue("BaseColor", "BaseColor");
            set
            {
                parameters["BaseColor"] = value;
                CheckPropertiesValue("BaseColor", value);
            }
        }
        
        /// <summary>
        /// Source for the Choice attributes: each technique of the loaded shader mapped to itself,
        /// plus "None", which is all that is offered without a loaded shader.
        /// </summary>
        protected Dictionary<string, string> TechniqueNames
        {
            get
            {
                var names = material?.Techniques.ToDictionary(t => t) ?? new Dictionary<string, string>();
                names.Add("None", "None");
                return names;
            }
        }

        protected Dictionary<string, string> TextureNames
        {
            get
            {
                var names = material?.GetParameters()
                    .Where(t => material.GetParameter(t)?.GetValueType() == typeof(Texture2D))
                    .ToDictionary(t => t) ?? new Dictionary<string, string>();
                names.Add("None", "None");
                return names;
            }
        }

        /// <summary>
        /// Shared by all texture slot properties, keyed by slot name, holding a shader parameter
        /// name or "None".
        /// </summary>
        protected Dictionary<string, object> parameters = new Dictionary<string, object>();

        protected override void OnCreate()
        {
            base.OnCreate();

            ColladaTemplateReader.DefaultMaterial = this;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            material?.Dispose();
            material = null;
        }

        protected Material material;
        /// <summary>
        /// Cuts the last underscore-separated part off baseColor, appends suffix and the original
        /// extension, and repeats until a candidate exists; returns null for an empty baseColor or
        /// once no underscore is left. With Tex/Rock_diffuse.dds and _rom it tries
        /// Tex/Rock_rom.dds.
        /// </summary>
        protected internal string FindPathFromBaseColor(string baseColor, string suffix)
        {
            if (string.IsNullOrEmpty(baseColor)) return null;
            string extension = System.IO.Path.GetExtension(baseColor);
            string path = baseColor;
            // Split Name to search for PathTo/Name_suffix.ext
            int index = path.LastIndexOf('_');
            while (index != -1)
            {
                path = path.Substring(0, index);
                string possible = path + suffix + extension;
                if (TalrolinStream.Exists(possible))
                {
                    return possible;
                }
                else
                {
                    index = path.LastIndexOf('_');
                }

            }

            return null;
        }

        protected TObject[] baseMaterial = new TObject[2];
        protected virtual TObject GetBaseMaterial(bool alpha)
        {
            // Both entries are built once and cached, so later changes to DefaultShader,
            // DefaultTechnique or BaseColor are not reflected. Subclasses extend entry 0 under
            // this same lock.
            lock (baseMaterial)
            {
                if (baseMaterial[0] == null)
                {
                    if (MainLoop.IsEditor)
                    {
                        material = Material.FromFile(DefaultShader, "");
                    }

                    baseMaterial[0] = new TObject(new TName(System.IO.Path.GetFileNameWithoutExtension(DefaultShader), TNameType.Default | TNameType.Component));
                    baseMaterial[0].Add(new TValue(TName.PropertyName("FileName"), DefaultShader));
                    baseMaterial[0].Add(new TValue(TName.PropertyName("Technique"), DefaultTechnique));
                    if (IsPropertyValid(BaseColor))
                    {
                        // The key is the chosen shader parameter name, filled with a grey
                        // Texture2D name.
                        baseMaterial[0].Add(new TValue(TName.PropertyName(BaseColor), Texture.MakeName("Texture2D", Color.Grey, false)));
                    }

                }

                if (baseMaterial[1] == null)
                {
                    baseMaterial[1] = new TObject(new TName(System.IO.Path.GetFileNameWithoutExtension(DefaultShader) + AlphaTechnique, TNameType.Default | TNameType.Component));
                    // The alpha entry declares the opaque entry as its base and sets only its own
                    // Technique.
                    baseMaterial[1].DeclaredBase = baseMaterial[0];
                    baseMaterial[1].Add(new TValue(TName.PropertyName("Technique"), AlphaTechnique));
                }
            }

            return baseMaterial[alpha ? 1 : 0];
        }

        public virtual TObject ReadDefaultMaterial(ColladaMaterial material)
        {
            // Non-default COLLADA materials get null, which the subclass override returns as is.
            if (!material.IsDefault) return null;
            TObject ret = new TObject(new TName(material.Name, TNameType.Default | TNameType.Component));
            ret.DeclaredBase = GetBaseMaterial(material.Alpha);
            // Here the key is the literal BaseColor, and it is added only when the referenced file
            // exists.
            if (!string.IsNullOrEmpty(material.BaseColor) && TalrolinStream.Exists(material.BaseColor))
            {
                ret.Add(new TValue(TName.PropertyName("BaseColor"), material.BaseColor));
            }
            return ret;
        }

        protected bool IsPropertyValid(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "None";
        }

        /// <summary>
        /// At most one other slot is cleared: the first whose value equals propertyValue is set to
        /// "None" and 0 is returned, ending the loop right after the write. Returns 1 when nothing
        /// matched or propertyValue is empty or "None". With BaseColor holding Albedo, setting
        /// NormalMap to Albedo resets BaseColor.
        /// </summary>
        protected virtual int CheckPropertiesValue(string propertyName, string propertyValue, bool setToNone = true)
        {
            foreach (var prop in parameters)
            {
                if (!propertyName.Equals(prop.Key) && IsPropertyValid(propertyValue) && prop.Value.Equals(propertyValue))
                {
                    parameters[prop.Key] = "None";
                    return 0;
                }
            }
            return 1;
        }

        protected T GetSafeValue<T>(string name, T defaultValue)
        {
            // A first read stores the default, so the key then appears in parameters and
            // CheckPropertiesValue can compare against it.
            if (!parameters.TryGetValue(name, out object value))
            {
                parameters[name] = defaultValue;
                return defaultValue;
            }
            return (T)value;
        }
    }
}
