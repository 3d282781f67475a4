/*
 * Keeps the car paint parameters of two material components, "CarPaintRefl" and
 * "CarPaintRefl_custom01" under the "Materials" child, as editable properties, and pushes them to
 * those materials and to the batched body mesh. On creation it copies the current material values
 * in, flags every paint property as a template override and writes them back through
 * ApplyParameters. Presets are .tx template files under "Colors": setting Base applies a base
 * template, Load applies a preset and detaches from its template, and Save writes the current
 * overrides as a new template. The importing flag and the Created check keep ApplyTemplate from
 * running nested or before creation.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.ComponentModel;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;
using static Game.Components.Graphics._3D.VehicleLodBatchingComponent;

namespace Game.Components.Graphics._3D
{	
    [Component("3D/", false)] [KeepInHeadlessMode(false)]
    public class ColorCustomizationComponent : GameComponent, IFastAccess
    {
        /// <summary>
        /// Cache for BodyRef; filled on the first successful lookup.
        /// </summary>
        VehicleLodBatchingComponent _bodyRef;
        /// <summary>
        /// Rebuilt on every read by listing the Colors folder; key and value are both the file
        /// path.
        /// </summary>
        private Dictionary<string, string> paintfolder => TalrolinStream.EnumerateFiles("Colors", "*.tx", false).ToDictionary(k => k, v => v);
        private Dictionary<string, string> paintfolderBase
        {
            get
            {
                // Only files whose path contains "Base" are offered; the added "None" entry maps
                // to an empty string, the case ApplyTemplate handles without loading a file.
                var folders = TalrolinStream.EnumerateFiles("Colors", "*.tx", false).Where(t => t.Contains("Base")).ToDictionary(k => k, v => v);
                folders["None"] = "";
                return folders;
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            
            var materialsGO= GameObject.GetChildByName("Materials", false);
            var MatBodyRef = materialsGO.FindComponent<MaterialComponent>("CarPaintRefl");
            var MatCustomRef = materialsGO.FindComponent<MaterialComponent>("CarPaintRefl_custom01");
            
            // load from base and apply local params
            SetTemplateOverride("Base", true);
            // A missing material leaves its seven properties at their default values, and
            // ApplyParameters skips the same material later.
            if (MatBodyRef != null)
            {
                MainColorBody = (Color)MatBodyRef.GetPropertyValue("MainColor");
                EdgeColorBody = (Color)MatBodyRef.GetPropertyValue("EdgeColor");
                CoatColorBody = (Color)MatBodyRef.GetPropertyValue("CoatColor");
                CoatFresnelBody = (Vector4)MatBodyRef.GetPropertyValue("CoatFresnel");
                MainEdgeFresnelBody = (Vector4)MatBodyRef.GetPropertyValue("MainEdgeFresnel");
                ReflectionWeightBody = (Vector4)MatBodyRef.GetPropertyValue("ReflectionWeight");
                SpecularColorBody = (Color)MatBodyRef.GetPropertyValue("SpecularColor");
            }

            if (MatCustomRef != null)
            {
               
                // Each value is unboxed to the property's type, so a material property of another
                // type throws here.
                MainColorCustom = (Color)MatCustomRef.GetPropertyValue("MainColor");
                EdgeColorCustom = (Color)MatCustomRef.GetPropertyValue("EdgeColor");
                CoatColorCustom = (Color)MatCustomRef.GetPropertyValue("CoatColor");
                CoatFresnelCustom = (Vector4)MatCustomRef.GetPropertyValue("CoatFresnel");
                MainEdgeFresnelCustom = (Vector4)MatCustomRef.GetPropertyValue("MainEdgeFresnel");
                ReflectionWeightCustom = (Vector4)MatCustomRef.GetPropertyValue("ReflectionWeight");
                SpecularColorCustom = (Color)MatCustomRef.GetPropertyValue("SpecularColor");
               
            }
            
            // Flags the values just read as local overrides, so a template applied later does not
            // silently take them over.
            SetAllTemplateOverrides();
            
            ApplyParameters();
        }
        
        /// <summary>
        /// Path of the selected base template; empty means no base.
        /// </summary>
        string _base = string.Empty;
        /// <summary>
        /// Set while ApplyTemplate runs, so a Base assignment made by the template itself does not
        /// start a second import.
        /// </summary>
        bool importing = false;

        /// <summary>
        /// Target name for Save; excluded from templates, so it is never saved into or loaded from
        /// a preset.
        /// </summary>
        [TemplateIgnore(true)]
        [Category("4Actions")]
        public string PresetName{ get; set; } = string.Empty;
        /// <summary>
        /// Preset file chosen from the Colors folder, read by LoadFromFile.
        /// </summary>
        [Choice("paintfolder")]
        [TemplateIgnore(true)]
        [Category("4Actions")]
        public string PresetList { get; set; } = string.Empty;
        public ColorCustomizationComponent()
        {
            CanSave = false;
        }
        
        [Category("1Base")]
        [Choice("paintfolderBase")]
        public string Base
        {
            get { return _base; }
            set
            {
                // Assigning the current value again does nothing, so the same base is not
                // reapplied.
                if (_base != value)
                {
                    _base = value;
                    // Applies the base file as a base (loadBase true), which keeps this selection
                    // in _base, then pushes the new values to the materials.
                    ApplyTemplate(_base, true);
                    ApplyParameters();
                }
            }
        }
      
        #region PaintBody
        [Category("2Body Main")]
        public Color CoatColorBody { get; set; }
        [Category("2Body Main")]
        public Vector4 CoatFresnelBody { get; set; } 
        [Category("2Body Main")]
        public Color EdgeColorBody { get; set; } 
        [Category("2Body Main")]
        public Color MainColorBody { get; set; }
        [Category("2Body Main")]
        public Vector4 MainEdgeFresnelBody { get; set; } 
        [Category("2Body Main")]
        public Vector4 ReflectionWeightBody { get; set; } 
        [Category("2Body Main")]
        public Color SpecularColorBody { get; set; }
        #endregion

        #region Custom
        [Category("3Custom 01")]
        public Color CoatColorCustom { get; set; }
        [Category("3Custom 01")]
        public Vector4 CoatFresnelCustom { get; set; } 
        [Category("3Custom 01")]
        public Color EdgeColorCustom { get; set; } 
        [Category("3Custom 01")]
        public Color MainColorCustom { get; set; }
        [Category("3Custom 01")]
        public Vector4 MainEdgeFresnelCustom { get; set; } 
        [Category("3Custom 01")]
        public Vector4 ReflectionWeightCustom { get; set; } 
        [Category("3Custom 01")]
        public Color SpecularColorCustom { get; set; }
        #endregion

        [Verb("Save")][Category("4Actions")]
        public void SaveToFile()
        {
            // Without a name nothing is written.
            if (string.IsNullOrEmpty(PresetName))
            {
                return;
            }
            // For example PresetName "Red" gives "Colors/Red.tx".
            var name = "Colors/"+PresetName+".tx";
            // Refuses to overwrite the file currently selected as base; the second test also
            // matches when PresetName uses backslashes, e.g. "sub\Red" compares as
            // "Colors/sub/Red.tx".
            if (_base == name||_base == name.Replace("\\", "/"))
            {
                return;
            }
            // Builds a template from the properties currently flagged as overrides.
            TObject templ = this.CreateOverrideTemplate();

            if (string.IsNullOrEmpty(Base))
            {
                // With no base the saved preset stands alone and inherits nothing.
                templ.DeclaredBase = null;
                templ.Parent = null;
            }
            else
            {
                // The base is reloaded from its file and chained as declared base, so the preset
                // stores only its overrides on top of it.
                TObject baseTempl = TemplateManager.Default.LoadFileTemplate(Base);
                templ.DeclaredBase = baseTempl;
            }
            templ.Save(name);
        }

        
        [Verb("Load")][Category("4Actions")]
        public void LoadFromFile()
        {
            // Nothing chosen, nothing loaded.
            if (string.IsNullOrEmpty(PresetList))
            {
                return;
            }
            // Loaded as a plain preset (loadBase false), so the component ends up holding the
            // values without a link to that file.
            ApplyTemplate(PresetList,false);
            ApplyParameters();
        }
        
        [Category("4Actions")]
        [Verb]
        public void ApplyParameters()
        {
            // Same lookup as in OnCreate; each material is written only if it exists.
            var materialsGO= GameObject.GetChildByName("Materials", false);
            var MatBodyRef = materialsGO.FindComponent<MaterialComponent>("CarPaintRefl");
            var MatCustomRef = materialsGO.FindComponent<MaterialComponent>("CarPaintRefl_custom01");
	            
            if (MatBodyRef != null)
            {
                MatBodyRef.SetPropertyValue("MainColor", MainColorBody);
                MatBodyRef.SetPropertyValue("EdgeColor", EdgeColorBody);
                MatBodyRef.SetPropertyValue("CoatColor", CoatColorBody);
                MatBodyRef.SetPropertyValue("CoatFresnel", CoatFresnelBody);
                MatBodyRef.SetPropertyValue("MainEdgeFresnel", MainEdgeFresnelBody);
                MatBodyRef.SetPropertyValue("ReflectionWeight", ReflectionWeightBody);
                MatBodyRef.SetPropertyValue("SpecularColor", SpecularColorBody);
            }

            if (MatCustomRef != null)
            {
                MatCustomRef.SetPropertyValue("MainColor", MainColorCustom);
                MatCustomRef.SetPropertyValue("EdgeColor", EdgeColorCustom);
                MatCustomRef.SetPropertyValue("CoatColor", CoatColorCustom);
                MatCustomRef.SetPropertyValue("CoatFresnel", CoatFresnelCustom);
                MatCustomRef.SetPropertyValue("MainEdgeFresnel", MainEdgeFresnelCustom);
                MatCustomRef.SetPropertyValue("ReflectionWeight", ReflectionWeightCustom);
                MatCustomRef.SetPropertyValue("SpecularColor", SpecularColorCustom);
            }
            
            // Keeps the batched LOD body color in step with MainColorBody.
            UpdateBatchedColor();
        }
        
        /// <summary>
        /// Adding a paint property needs an entry here as well as in OnCreate and ApplyParameters,
        /// or it is neither saved nor written to the material.
        /// </summary>
        protected void SetAllTemplateOverrides()
        {
            SetTemplateOverride("Base", true);

            SetTemplateOverride("MainColorBody", true);
            SetTemplateOverride("EdgeColorBody", true);
            SetTemplateOverride("CoatColorBody", true);
            SetTemplateOverride("CoatFresnelBody", true);
            SetTemplateOverride("MainEdgeFresnelBody", true);
            SetTemplateOverride("ReflectionWeightBody", true);
            SetTemplateOverride("SpecularColorBody", true);
            
            SetTemplateOverride("MainColorCustom", true);
            SetTemplateOverride("EdgeColorCustom", true);
            SetTemplateOverride("CoatColorCustom", true);
            SetTemplateOverride("CoatFresnelCustom", true);
            SetTemplateOverride("MainEdgeFresnelCustom", true);
            SetTemplateOverride("ReflectionWeightCustom", true);
            SetTemplateOverride("SpecularColorCustom", true);
        }

        protected void ClearAllTemplateOverrides()
        {
            // A snapshot is taken first because the loop changes the very flags that
            // GetTemplateOverrides reports.
            var overrides = GetTemplateOverrides().ToList();

            foreach (var item in overrides)
            {
                SetTemplateOverride(item, false);
            }
        }

        protected void ApplyTemplate(string tname, bool loadBase)
        {
            // Also stops the nested call made when the template being applied assigns Base through
            // its setter.
            if (!Created || importing)
            {
                return;
            }

                bool previousImporting = importing;
                importing = true;
                ClearAllTemplateOverrides();

                // An empty base name ("None") loads no file and just flags every property as local
                // again.
                if (loadBase && string.IsNullOrEmpty(tname))
                {
                    SetAllTemplateOverrides();
                }
                else
                {
                    // The current template and base are saved so that applying a file leaves the
                    // component's own template link unchanged.
                    var previous = Template;
                    var previousbase = _base;
                    
                    TObject templ = TemplateManager.Default.LoadFileTemplate(tname);

                    // This may set Base; the setter's ApplyTemplate call returns at once because
                    // importing is set, but _base is overwritten, hence the restore below.
                    templ.ApplyTo(this);

                    if (!loadBase)
                    {
                        // For a loaded preset the values become local and no longer follow the
                        // template.
                        this.BreakTopLevelTemplate();
                    }
                    else
                    {
                        // For a base, the name the user chose is kept instead of any Base value
                        // stored in the file.
                        _base = previousbase;
                    }
                  
                    ((ITemplatable)this).Template = previous;
                }

                importing = previousImporting;
        }

        protected VehicleLodBatchingComponent BodyRef{
            // Picks the first leaf batching component of Body category; a null result is not
            // cached, so the search repeats on each call until one is found.
            get => _bodyRef ?? (_bodyRef = GameObject.FindComponents<VehicleLodBatchingComponent>(GameExt.FindDirection.Leaf)
                .Where(c => c.BatchCategory == VehicleLodBatchingManager.BatchCategory_e.Body).FirstOrDefault());}
        
        protected void UpdateBatchedColor()
        {
            // Without a batched body there is nothing to update.
            if (BodyRef == null) return;
            
            Color col = MainColorBody;
            
            // The mesh is retransferred only when a category setting exists, so the new color
            // reaches the batched geometry.
            if (BodyRef.CategorySetting != null && BodyRef.BatchCategory == VehicleLodBatchingManager.BatchCategory_e.Body)
            {
                var category = BodyRef.CategorySetting as CategorySettingBody_cl;
                category.BodyColor = col;
                BodyRef.TransferMesh();
            }
        }
        
        /// <summary>
        /// Lets a customization component decide the final body color for a car: the preset starts
        /// with this component's MainColorBody, and the MainColorBody of the returned preset is
        /// what gets batched.
        /// </summary>
        public void UpdateBatchedColor(string carId, CustomizationComponent customization)
        {
            if (BodyRef == null || customization == null) return;
            
            var preset = new CustomizationComponent.MaterialPreset();
            preset.MainColorBody = MainColorBody;
            
            // The result may differ from the local color, depending on the current preset stored
            // for carId.
            var result = customization.GetCurrentPreset(carId, preset);

            if (BodyRef.CategorySetting != null && BodyRef.BatchCategory == VehicleLodBatchingManager.BatchCategory_e.Body)
            {
                var category = BodyRef.CategorySetting as CategorySettingBody_cl;
                category.BodyColor = result.MainColorBody;
                BodyRef.TransferMesh();
            }
        }
    }
}
