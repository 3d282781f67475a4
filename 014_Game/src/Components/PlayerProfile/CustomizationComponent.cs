/*
 * Keeps per-car customizations (paint presets, decal liveries, rim and caliper colours,
 * carbon-fiber panels and plate text) and applies them to a car's scene objects. Paint comes from
 * two tables: shared static presets loaded once from JSON templates listed in the car table, and
 * custom presets stored by id. Each car's CarCustomization points at one of them with a
 * "static:id" or "custom:id" string, and GetCurrentPreset resolves that string into a
 * MaterialPreset. Most mutating methods edit the _carCustomizations dictionary and then raise
 * OnCustomizationsRefreshed. ApplyCustomization walks the car's supported parts, while
 * CarCustomization snapshots material parameters the first time a part is applied so it can
 * restore them when the part is switched off. Liveries are packed into a versioned binary record
 * kept as Base64 text, and TrackCustomizationChanged compares the current state with a GetBackup
 * snapshot to record a transaction event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Game.Components.Util;
using Game.Data.Cars;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using SpecialCustomization = Game.Data.Cars.CarCustomization.SpecialCustomization;

namespace Game.Components.PlayerProfile
{
    [ComponentAttribute("Customization/", false)]
    [Scriptable]
    public class CustomizationComponent : GameComponent
    {
        /// <summary>
        /// These prefixes form the first half of a car's MaterialPreset string: "static:" followed
        /// by a key of the static table, or "custom:" followed by a key of _customMaterialPresets.
        /// Every lookup splits the string on ':' and compares its first part with these.
        /// </summary>
        private const string _staticPrefix = "static";
        private const string _customPrefix = "custom";

        /// <summary>
        /// Shared loader. OnStart raises it with this instance once the static presets are loaded,
        /// and OnStop clears it.
        /// </summary>
        public static readonly SafeLoader<CustomizationComponent> SafeLoader = new SafeLoader<CustomizationComponent>();

        #region Presets
        /// <summary>
        /// Shader style of a custom preset. UpdatePreset picks specular, fresnel and reflection
        /// values from it, and TrackCustomizationChanged lowercases its name into a product id such
        /// as "car_body_shader_matte".
        /// </summary>
        public enum ShaderType
        {
            Standard,
            Matte,
            Metallic,
            TwoTone
        }

        public delegate void CustomPresetsRefreshedDelegate();
        /// <summary>
        /// Raised by SaveCustomPreset after the custom preset table gains or replaces an entry,
        /// before the car is linked to it.
        /// </summary>
        public event CustomPresetsRefreshedDelegate OnCustomPresetsRefreshed;

        /// <summary>
        /// Next number handed out as a custom preset id by NewCustomPreset. SaveCustomPreset raises
        /// it only when a new id is added, so two NewCustomPreset calls with no save between them
        /// return the same id.
        /// </summary>
        public int CustomMaterialPresetIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Custom presets keyed by id. Cars reference them as "custom:id", and _ResetMaterialPreset
        /// removes an entry once the last car naming it drops it.
        /// </summary>
        private Dictionary<string, CustomMaterialPreset> _customMaterialPresets = new Dictionary<string, CustomMaterialPreset>();
        public Dictionary<string, CustomMaterialPreset> CustomMaterialPresets
        {
            get { return _customMaterialPresets; }
            set { _customMaterialPresets = value; }
        }

        /// <summary>
        /// Full paint parameter set for the two car-paint materials. The Body properties go to the
        /// main material and the Custom properties to the secondary one, under the same shader
        /// property names without the suffix.
        /// </summary>
        public class MaterialPreset
        {
            public MaterialPreset()
            {

            }

            /// <summary>
            /// Copy constructor. GetCurrentPreset uses it so that overlaying custom colours never
            /// alters a shared static preset.
            /// </summary>
            public MaterialPreset(MaterialPreset source)
            {
                MainColorBody = source.MainColorBody;
                EdgeColorBody = source.EdgeColorBody;
                CoatColorBody = source.CoatColorBody;
                CoatFresnelBody = source.CoatFresnelBody;
                MainEdgeFresnelBody = source.MainEdgeFresnelBody;
                ReflectionWeightBody = source.ReflectionWeightBody;
                SpecularColorBody = source.SpecularColorBody;

                MainColorCustom = source.MainColorCustom;
                EdgeColorCustom = source.EdgeColorCustom;
                CoatColorCustom = source.CoatColorCustom;
                CoatFresnelCustom = source.CoatFresnelCustom;
                MainEdgeFresnelCustom = source.MainEdgeFresnelCustom;
                ReflectionWeightCustom = source.ReflectionWeightCustom;
                SpecularColorCustom = source.SpecularColorCustom;
            }

            /// <summary>
            /// Reads the "$default" object of a template file. Each property is an array of four
            /// numbers. A missing property gives black or a zero vector, so a template only needs
            /// the values it sets.
            /// </summary>
            public MaterialPreset(JToken root)
            {
                var template = root["$default"];
                MainColorBody = ParseColor(template, "MainColorBody");
                EdgeColorBody = ParseColor(template, "EdgeColorBody");
                CoatColorBody = ParseColor(template, "CoatColorBody");
                CoatFresnelBody = ParseVector(template, "CoatFresnelBody");
                MainEdgeFresnelBody = ParseVector(template, "MainEdgeFresnelBody");
                ReflectionWeightBody = ParseVector(template, "ReflectionWeightBody");
                SpecularColorBody = ParseColor(template, "SpecularColorBody");

                MainColorCustom = ParseColor(template, "MainColorCustom");
                EdgeColorCustom = ParseColor(template, "EdgeColorCustom");
                CoatColorCustom = ParseColor(template, "CoatColorCustom");
                CoatFresnelCustom = ParseVector(template, "CoatFresnelCustom");
                MainEdgeFresnelCustom = ParseVector(template, "MainEdgeFresnelCustom");
                ReflectionWeightCustom = ParseVector(template, "ReflectionWeightCustom");
                SpecularColorCustom = ParseColor(template, "SpecularColorCustom");
            }

            /// <summary>
            /// Casts the node to an array and reads its first four entries, in order, as the
            /// colour's components.
            /// </summary>
            private Color ParseColor(JToken template, string property)
            {
                var node = template[property];
                if (node == null)
                    return Color.Black;

                var array = (JArray)node;
                return new Color((float)array[0], (float)array[1], (float)array[2], (float)array[3]);
            }

            private Vector4 ParseVector(JToken template, string property)
            {
                var node = template[property];
                if (node == null)
                    return Vector4.Zero;

                var array = (JArray)node;
                return new Vector4((float)array[0], (float)array[1], (float)array[2], (float)array[3]);
            }

            public Color MainColorBody
            {
                get;
                set;
            }

            public Color EdgeColorBody
            {
                get;
                set;
            }

            public Color CoatColorBody
            {
                get;
                set;
            }

            public Vector4 CoatFresnelBody
            {
                get;
                set;
            }

            public Vector4 MainEdgeFresnelBody
            {
                get;
                set;
            }

            public Vector4 ReflectionWeightBody
            {
                get;
                set;
            }

            public Color SpecularColorBody
            {
                get;
                set;
            }



            public Color MainColorCustom
            {
                get;
                set;
            }

            public Color EdgeColorCustom
            {
                get;
                set;
            }

            public Color CoatColorCustom
            {
                get;
                set;
            }

            public Vector4 CoatFresnelCustom
            {
                get;
                set;
            }

            public Vector4 MainEdgeFresnelCustom
            {
                get;
                set;
            }

            public Vector4 ReflectionWeightCustom
            {
                get;
                set;
            }

            public Color SpecularColorCustom
            {
                get;
                set;
            }

            /// <summary>
            /// Captures the current values of both materials. When a material is null, its seven
            /// properties keep their default values. ApplyMainColor uses the result as the fallback
            /// preset for cars with no stored choice.
            /// </summary>
            public MaterialPreset(MaterialComponent mainMaterial, MaterialComponent secondaryMaterial)
            {
                if (mainMaterial != null)
                {
                    MainColorBody = (Color)mainMaterial.GetPropertyValue("MainColor");
                    EdgeColorBody = (Color)mainMaterial.GetPropertyValue("EdgeColor");
                    CoatColorBody = (Color)mainMaterial.GetPropertyValue("CoatColor");
                    CoatFresnelBody = (Vector4)mainMaterial.GetPropertyValue("CoatFresnel");
                    MainEdgeFresnelBody = (Vector4)mainMaterial.GetPropertyValue("MainEdgeFresnel");
                    ReflectionWeightBody = (Vector4)mainMaterial.GetPropertyValue("ReflectionWeight");
                    SpecularColorBody = (Color)mainMaterial.GetPropertyValue("SpecularColor");
                }

                if (secondaryMaterial != null)
                {
                    MainColorCustom = (Color)secondaryMaterial.GetPropertyValue("MainColor");
                    EdgeColorCustom = (Color)secondaryMaterial.GetPropertyValue("EdgeColor");
                    CoatColorCustom = (Color)secondaryMaterial.GetPropertyValue("CoatColor");
                    CoatFresnelCustom = (Vector4)secondaryMaterial.GetPropertyValue("CoatFresnel");
                    MainEdgeFresnelCustom = (Vector4)secondaryMaterial.GetPropertyValue("MainEdgeFresnel");
                    ReflectionWeightCustom = (Vector4)secondaryMaterial.GetPropertyValue("ReflectionWeight");
                    SpecularColorCustom = (Color)secondaryMaterial.GetPropertyValue("SpecularColor");
                }
            }

            /// <summary>
            /// Inverse of the material constructor. A null material is skipped, so a car with only
            /// the main paint material still gets its body values.
            /// </summary>
            public void Apply(MaterialComponent mainMaterial, MaterialComponent secondaryMaterial)
            {
                if (mainMaterial != null)
                {
                    mainMaterial.SetPropertyValue("MainColor", MainColorBody);
                    mainMaterial.SetPropertyValue("EdgeColor", EdgeColorBody);
                    mainMaterial.SetPropertyValue("CoatColor", CoatColorBody);
                    mainMaterial.SetPropertyValue("CoatFresnel", CoatFresnelBody);
                    mainMaterial.SetPropertyValue("MainEdgeFresnel", MainEdgeFresnelBody);
                    mainMaterial.SetPropertyValue("ReflectionWeight", ReflectionWeightBody);
                    mainMaterial.SetPropertyValue("SpecularColor", SpecularColorBody);
                }

                if (secondaryMaterial != null)
                {
                    secondaryMaterial.SetPropertyValue("MainColor", MainColorCustom);
                    secondaryMaterial.SetPropertyValue("EdgeColor", EdgeColorCustom);
                    secondaryMaterial.SetPropertyValue("CoatColor", CoatColorCustom);
                    secondaryMaterial.SetPropertyValue("CoatFresnel", CoatFresnelCustom);
                    secondaryMaterial.SetPropertyValue("MainEdgeFresnel", MainEdgeFresnelCustom);
                    secondaryMaterial.SetPropertyValue("ReflectionWeight", ReflectionWeightCustom);
                    secondaryMaterial.SetPropertyValue("SpecularColor", SpecularColorCustom);
                }
            }
        }

        /// <summary>
        /// Stored description of a custom paint: hex colour strings, a shader style and an optional
        /// static preset id used as the starting point. UpdatePreset turns it into a
        /// MaterialPreset.
        /// </summary>
        [Serializable]
        public class CustomMaterialPreset
        {
            public string Id
            {
                get;
                set;
            }

            public string MainColor
            {
                get;
                set;
            }

            public string SecondaryColor
            {
                get;
                set;
            }

            public string BasePreset
            {
                get;
                set;
            }

            public ShaderType Shader
            {
                get;
                set;
            }

            public CustomMaterialPreset()
            {

            }

            /// <summary>
            /// Field-by-field copy. GetCurrentCustomPreset and GetBackup hand out such copies, so a
            /// caller's edits don't reach the stored preset until SaveCustomPreset stores it.
            /// </summary>
            public CustomMaterialPreset(CustomMaterialPreset source)
            {
                Id = source.Id;
                MainColor = source.MainColor;
                SecondaryColor = source.SecondaryColor;
                BasePreset = source.BasePreset;
                Shader = source.Shader;
            }
        }

        /// <summary>
        /// Static, so every component instance shares one table. It is filled only once per
        /// process, guarded by _staticPresetsLoaded.
        /// </summary>
        private static Dictionary<string, MaterialPreset> _staticMaterialPresets = new Dictionary<string, MaterialPreset>();

        [TemplateIgnore(true)]
        public Dictionary<string, MaterialPreset> StaticMaterialPresets
        {
            get { return _staticMaterialPresets; }
            set { _staticMaterialPresets = value; }
        }

        private static bool _staticPresetsLoaded;

        /// <summary>
        /// Walks every car's colour table and loads each preset template the first time its id
        /// appears. A later car listing the same id shares that first entry. Ids whose template
        /// file doesn't exist are skipped and stay absent from the table. The flag is set at the
        /// end, so OnStart loads only once.
        /// </summary>
        private void LoadStaticPresets()
        {
            var carsTable = Cars.Table;
            foreach (var carData in carsTable)
            {
                var carPresetsData = carData.Customisation.ColorTable;

                if (carData.Customisation.ColorTable != null)
                {
                    foreach (var colorPreset in carPresetsData)
                    {
                        if (!_staticMaterialPresets.ContainsKey(colorPreset.Id))
                        {
                            if (TalrolinStream.Exists(colorPreset.Template))
                            {
                                var file = FileUtils.LoadJsonFromFile(colorPreset.Template);
                                _staticMaterialPresets.Add(colorPreset.Id, new MaterialPreset(file));
                            }
                        }
                    }
                }
            }

            _staticPresetsLoaded = true;
        }

        /// <summary>
        /// Resolves the car's stored preset string to paint values. No entry, no preset string, an
        /// unknown prefix or an id missing from its table all give defaultPreset. A static id
        /// returns the shared table instance itself, not a copy. A custom id starts from a copy of
        /// its base static preset, or of defaultPreset when the base is unset or unknown, and
        /// overlays the custom colours. Example: "custom:3" with BasePreset "red" copies static
        /// "red", then UpdatePreset replaces its main and edge colours.
        /// </summary>
        public MaterialPreset GetCurrentPreset(string carId, MaterialPreset defaultPreset)
        {
            if (_carCustomizations.ContainsKey(carId))
            {
                var carCustomization = _carCustomizations[carId];
                if (carCustomization.MaterialPreset == null)
                    return defaultPreset;

                var idParts = carCustomization.MaterialPreset.Split(':');
                if (idParts[0] == _customPrefix)
                {
                    if (_customMaterialPresets.ContainsKey(idParts[1]))
                    {
                        var basePreset = _customMaterialPresets[idParts[1]];
                        var materialPreset = basePreset != null && basePreset.BasePreset != null && _staticMaterialPresets.ContainsKey(basePreset.BasePreset) ? new MaterialPreset(_staticMaterialPresets[basePreset.BasePreset]) : new MaterialPreset(defaultPreset);

                        UpdatePreset(_customMaterialPresets[idParts[1]], materialPreset);
                        return materialPreset;
                    }
                }
                else if (idParts[0] == _staticPrefix)
                {
                    if (_staticMaterialPresets.ContainsKey(idParts[1]))
                    {
                        return _staticMaterialPresets[idParts[1]];
                    }
                }
            }

            return defaultPreset;
        }

        /// <summary>
        /// Like GetCurrentPreset, but returns the id of the static preset the look is based on. A
        /// known static preset gives its own id; a custom preset gives its BasePreset, which may be
        /// null; every other case gives an empty string.
        /// </summary>
        public string GetCurrentBaseStaticPreset(Car car)
        {
            if (_carCustomizations.ContainsKey(car.Id))
            {
                var carCustomization = _carCustomizations[car.Id];
                if (carCustomization.MaterialPreset == null)
                    return "";

                var idParts = carCustomization.MaterialPreset.Split(':');
                if (idParts[0] == _customPrefix)
                {
                    if (_customMaterialPresets.ContainsKey(idParts[1]))
                    {
                        return _customMaterialPresets[idParts[1]].BasePreset;
                    }
                }
                else if (idParts[0] == _staticPrefix)
                {
                    if (_staticMaterialPresets.ContainsKey(idParts[1]))
                    {
                        return idParts[1];
                    }
                }
            }

            return "";
        }



        /// <summary>
        /// Static wrapper over MaterialPreset.Apply.
        /// </summary>
        public static void ApplyPreset(MaterialPreset preset, MaterialComponent mainMaterial, MaterialComponent secondaryMaterial)
        {
            preset.Apply(mainMaterial, secondaryMaterial);
        }

        /// <summary>
        /// Overwrites part of preset in place from the custom description. Coat colour and coat
        /// fresnel are never written, so they keep the values of the base preset. MainColor is
        /// parsed for every shader style; SecondaryColor only when it isn't empty.
        /// </summary>
        public static void UpdatePreset(CustomMaterialPreset customPreset, MaterialPreset preset)
        {
            var mainColor = Color32.ParseHex(customPreset.MainColor);

            // TwoTone gives both halves identical values. The edge colour of body and custom alike
            // is the secondary colour, or one generated from the main colour when none is set.
            if (customPreset.Shader == ShaderType.TwoTone)
            {
                preset.MainColorBody = preset.MainColorCustom = mainColor.ToColor();
                preset.EdgeColorBody = preset.EdgeColorCustom =
                    string.IsNullOrEmpty(customPreset.SecondaryColor)
                        ? GenerateEdgeColor(mainColor).ToColor()
                        : Color32.ParseHex(customPreset.SecondaryColor).ToColor();
                preset.SpecularColorBody = preset.SpecularColorCustom = Color.White;
                preset.MainEdgeFresnelBody = preset.MainEdgeFresnelCustom = new Vector4(0.6f, 0.9f, 0f, 1f);
                preset.ReflectionWeightBody = preset.ReflectionWeightCustom = new Vector4(1.25f, 0.25f, 1f, 1f);
            }

            else
            {
                // The other styles always generate the body edge colour from the main colour. The
                // Custom half keeps its base main and edge colours unless a secondary colour is
                // given.
                preset.MainColorBody = mainColor.ToColor();
                preset.EdgeColorBody = GenerateEdgeColor(mainColor).ToColor();
                if (!string.IsNullOrEmpty(customPreset.SecondaryColor))
                {
                    var secondaryColor = Color32.ParseHex(customPreset.SecondaryColor);
                    preset.MainColorCustom = secondaryColor.ToColor();
                    preset.EdgeColorCustom = GenerateEdgeColor(secondaryColor).ToColor();
                }

                // Only the Body fresnel and reflection weights change here; the Custom ones keep
                // their base values. Metallic derives the custom specular from the body edge
                // colour just generated, not from the secondary colour. Standard and any other
                // value share the default branch.
                switch (customPreset.Shader)
                {
                    case ShaderType.Metallic:

                        preset.SpecularColorBody = GenerateMetalicSpecular(preset.MainColorBody.ToColor32()).ToColor();
                        preset.SpecularColorCustom = GenerateMetalicSpecular(preset.EdgeColorBody.ToColor32()).ToColor();
                        preset.MainEdgeFresnelBody = new Vector4(0.4f, 0.6f, 0f, 1f);
                        preset.ReflectionWeightBody = new Vector4(1.25f, 0.85f, 1f, 1f);
                        break;

                    case ShaderType.Matte:

                        preset.SpecularColorBody = preset.SpecularColorCustom = Color.White;
                        preset.MainEdgeFresnelBody = new Vector4(0.6f, 0.9f, 0f, 1f);
                        preset.ReflectionWeightBody = new Vector4(0f, 0f, 1f, 1f);
                        break;

                    default:

                        preset.SpecularColorBody = preset.SpecularColorCustom = Color.White;
                        preset.MainEdgeFresnelBody = new Vector4(0.6f, 0.9f, 0f, 1f);
                        preset.ReflectionWeightBody = new Vector4(1.25f, 0.25f, 1f, 1f);
                        break;
                }
            }
        }

        /// <summary>
        /// Shifts the hue (X) by up to 70 degrees to tint metallic highlights, keeping Y and Z
        /// unless the hue lies between 210 and 270. Examples: hue 30 becomes min(100, 60) = 60; hue
        /// 150 becomes max(80, 60) = 80; hue 300 becomes 370 % 360 = 10. A hue of exactly 270
        /// matches no branch and is left unchanged.
        /// </summary>
        private static Color32 GenerateMetalicSpecular(Color32 color)
        {
            var hslColor = ColorUtils.GetHSLFromColor(color);
            var value = 70f;

            if (hslColor.X < 60f) // red - orange
            {
                hslColor.X = GameMath.Min(hslColor.X + value, 60f);
            }
            else if (hslColor.X < 210f) // green - blue
            {
                hslColor.X = GameMath.Max(hslColor.X - value, 60);
            }
            else if (hslColor.X < 270f) // blue - purple
            {
                // shift runs from -1 at hue 210 to +1 at 270. At hue 240 it is 0, so the hue stays
                // and Z gains the full 50, capped at 100. At 225 shift is -0.5, giving hue 190 and
                // Z plus 25.
                var shift = (hslColor.X - 240f) / 30f;
                hslColor.X += value * shift;
                hslColor.Z = GameMath.Min(hslColor.Z + 50f * (1 - GameMath.Abs(shift)), 100f);
            }
            else if (hslColor.X > 270f) // purple - red
            {
                hslColor.X = (hslColor.X + value) % 360f;
            }

            return ColorUtils.GetColorFromHSL(hslColor.X, hslColor.Y, hslColor.Z);
        }

        /// <summary>
        /// Derives an edge shade from a colour. factor = 4s(1 - s) with s = Z / 100; it peaks at 1
        /// when Z is 50, falls to 0 at Z of 0 or 100, and scales Y. Z itself is folded around 40.
        /// Example: Z 50 keeps Y and gives Z = 10 * 0.5 + 15 = 20. Z 100 zeroes Y and gives Z = 45.
        /// Z 0 also zeroes Y, with Z = 35.
        /// </summary>
        private static Color32 GenerateEdgeColor(Color32 color)
        {
            var hslColor = ColorUtils.GetHSLFromColor(color);
            var lightness = hslColor.Y / 100f;
            var shift = hslColor.Z / 100f;

            var factor = -4 * (float)Math.Pow(shift, 2) + 4 * shift;

            hslColor.Y *= factor;
            hslColor.Z = Math.Abs(hslColor.Z - 40) * 0.5f + 15f;

            return ColorUtils.GetColorFromHSL(hslColor.X, hslColor.Y, hslColor.Z);
        }

        /// <summary>
        /// Returns an unsaved preset whose id is the current counter value; only SaveCustomPreset
        /// advances the counter.
        /// </summary>
        public CustomMaterialPreset NewCustomPreset()
        {
            var result = new CustomMaterialPreset();
            result.Id = CustomMaterialPresetIndex.ToString();
            return result;
        }

        /// <summary>
        /// Returns a copy of the car's custom preset. Gives null when the car has no entry, no
        /// preset, or a static one.
        /// </summary>
        public CustomMaterialPreset GetCurrentCustomPreset(string carId)
        {
            if (_carCustomizations.ContainsKey(carId))
            {
                var carCustomization = _carCustomizations[carId];
                if (carCustomization.MaterialPreset == null)
                    return null;

                var idParts = carCustomization.MaterialPreset.Split(':');
                if (idParts[0] == _customPrefix)
                {
                    if (_customMaterialPresets.ContainsKey(idParts[1]))
                    {
                        return new CustomMaterialPreset(_customMaterialPresets[idParts[1]]);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the id after "static:" without checking that the static table holds it, unlike
        /// GetCurrentBaseStaticPreset. Gives null when the car has no static preset.
        /// </summary>
        public string GetCurrentStaticPreset(string carId)
        {
            if (_carCustomizations.ContainsKey(carId))
            {
                var carCustomization = _carCustomizations[carId];
                if (carCustomization.MaterialPreset == null)
                    return null;

                var idParts = carCustomization.MaterialPreset.Split(':');
                if (idParts[0] == _staticPrefix)
                {
                    return idParts[1];
                }
            }

            return null;
        }

        /// <summary>
        /// A null, empty or unknown id gives null.
        /// </summary>
        public MaterialPreset GetStaticPreset(string presetId)
        {
            if (!string.IsNullOrEmpty(presetId) && _staticMaterialPresets.ContainsKey(presetId))
            {
                return _staticMaterialPresets[presetId];
            }

            return null;
        }

        /// <summary>
        /// Lists the car's loaded static presets in the order of its colour table. Ids whose
        /// template was missing at load time are left out, and a car with no colour table gets an
        /// empty list.
        /// </summary>
        public List<KeyValuePair<string, MaterialPreset>> GetStaticPresets(Car car)
        {
            var result = new List<KeyValuePair<string, MaterialPreset>>();

            var carPresetsData = car.Customisation.ColorTable;
            if (carPresetsData == null)
                return result;

            foreach (var colorPreset in carPresetsData)
            {
                if (_staticMaterialPresets.ContainsKey(colorPreset.Id))
                {
                    result.Add(new KeyValuePair<string, MaterialPreset>(colorPreset.Id, _staticMaterialPresets[colorPreset.Id]));
                }
            }

            return result;
        }

        /// <summary>
        /// Stores preset under its own id. An existing entry with that id is replaced; a new id is
        /// added and advances CustomMaterialPresetIndex. The car is then pointed at it as
        /// "custom:id", and its entry is created when needed. Both events fire, the presets event
        /// first. The caller's object itself is stored, so later changes to it show in the table.
        /// </summary>
        public void SaveCustomPreset(CustomMaterialPreset preset, string carId)
        {
            if (_customMaterialPresets.ContainsKey(preset.Id))
            {
                _customMaterialPresets[preset.Id] = preset;
            }
            else
            {
                CustomMaterialPresetIndex++;
                _customMaterialPresets.Add(preset.Id, preset);
            }

            OnCustomPresetsRefreshed?.Invoke();

            if (_carCustomizations.ContainsKey(carId))
            {
                _carCustomizations[carId].MaterialPreset = string.Concat(_customPrefix, ":", preset.Id);

            }
            else
            {
                var carCustomization = new CarCustomization(carId);
                carCustomization.MaterialPreset = string.Concat(_customPrefix, ":", preset.Id);

                _carCustomizations.Add(carId, carCustomization);
            }
            OnCustomizationsRefreshed?.Invoke();
        }

        /// <summary>
        /// Points the car at a static preset. Does nothing when the car isn't in the car table or
        /// its colour table lacks presetId. A custom preset the car used is reset first, which may
        /// delete that preset and even the car's entry, and raises the refresh event. Selecting the
        /// preset the car already has returns without a second event.
        /// </summary>
        public void SelectStaticPreset(string presetId, string carId)
        {
            var car = Cars.Table.GetByKey(carId)?.Data;

            if (car == null)
                return;

            var carPresetsData = car.Customisation.ColorTable;

            var carPresetIndex = carPresetsData.FirstOrDefault(c => c.Id == presetId);
            if (carPresetIndex == null)
                return;

            if (GetCurrentCustomPreset(carId) != null)
            {
                _ResetMaterialPreset(carId);
            }

            var customization = string.Concat(_staticPrefix, ":", presetId);

            if (_carCustomizations.ContainsKey(carId))
            {
                if (customization == _carCustomizations[carId].MaterialPreset)
                {
                    return;
                }
                _carCustomizations[carId].MaterialPreset = customization;
            }
            else
            {
                var carCustomization = new CarCustomization(carId);
                carCustomization.MaterialPreset = customization;

                _carCustomizations.Add(carId, carCustomization);
            }

            OnCustomizationsRefreshed?.Invoke();
        }

        /// <summary>
        /// Public entry; SelectStaticPreset calls the private version directly.
        /// </summary>
        public void ResetMaterialPreset(string carId)
        {
            _ResetMaterialPreset(carId);
        }

        /// <summary>
        /// Clears the car's paint choice. A custom preset is deleted only when this car is the last
        /// one whose MaterialPreset string names it, counted by exact string match over all cars.
        /// The car's entry is removed when it has no liveries and no special-customization flag, so
        /// flags alone (rims, plate and so on) keep it. The refresh event fires even when the car
        /// had no entry.
        /// </summary>
        private void _ResetMaterialPreset(string carId)
        {
            if (_carCustomizations.ContainsKey(carId))
            {
                var customization = _carCustomizations[carId];

                var idParts = customization.MaterialPreset?.Split(':');
                if (idParts != null &&
                    idParts[0] == _customPrefix &&
                    _carCustomizations.Where(c => c.Value.MaterialPreset == customization.MaterialPreset).Count() == 1)
                {

                    _customMaterialPresets.Remove(idParts[1]);
                }

                customization.MaterialPreset = null;

                if (customization.Liveries.Count == 0 && customization.ActiveSpecialCustomFlags == SpecialCustomization.None)
                {
                    _carCustomizations.Remove(carId);
                }
            }

            OnCustomizationsRefreshed?.Invoke();
        }

        /// <summary>
        /// Snapshot for TrackCustomizationChanged: a clone of the car's entry, with liveries copied
        /// through their binary form, and a copy of its custom preset. Either part is null when
        /// absent.
        /// </summary>
        public CarCustomizationBackup GetBackup(string carId)
        {
            var styleBackup = GetCurrentCustomPreset(carId);

            return new CarCustomizationBackup
            {
                CustomizationInfo = _carCustomizations.ContainsKey(carId) ? _carCustomizations[carId].Clone() : null,
                CustomizationMaterial = styleBackup == null ? null : new CustomMaterialPreset(styleBackup)
            };
        }
        #endregion

        #region User Customizations: Liveries & Colors
        /// <summary>
        /// One decal placed on the car: image id, position, rotation, size, colour and flags.
        /// Values are held as floats but stored as 16-bit integers, so a save keeps them only to
        /// the precision set by the multipliers below.
        /// </summary>
        public class Livery
        {
            [Flags]
            public enum LiveryFlag
            {
                Flipped = 1 << 0,
                Cutout = 1 << 1,
                SeeThrough = 1 << 2
            }

            /// <summary>
            /// Scales used when packing to Int16. Position has steps of 1/500 (range about ±65.5),
            /// size 1/2000 (about ±16.4) and rotation 1/20 (about ±1638). Example: X = 0.1234
            /// becomes 61.7, is written as 61 and reads back as 0.122.
            /// </summary>
            private static float savePositionMult = 500f;
            private static float saveSizeMult = 2000f;
            private static float saveRotationMult = 20f;

            public uint Color
            {
                get;
                set;
            }

            /// <summary>
            /// Bit set of LiveryFlag values; the Is* properties read and write single bits through
            /// SetFlag.
            /// </summary>
            public LiveryFlag Flags;

            /// <summary>
            /// Livery image id, 1 by default. ImageData resolves it, and Deserialize discards
            /// records whose id resolves to nothing.
            /// </summary>
            public int Image
            {
                get;
                set;
            } = 1;

            public float X
            {
                get;
                set;
            }

            public float Y
            {
                get;
                set;
            }

            public float Z
            {
                get;
                set;
            }

            public float Pitch
            {
                get;
                set;
            }

            public float Yaw
            {
                get;
                set;
            }

            public float Roll
            {
                get;
                set;
            }

            public float Size
            {
                get;
                set;
            }

            public void SetPosition(Vector3 pos)
            {
                X = pos.X;
                Y = pos.Y;
                Z = pos.Z;
            }

            public void SetRotation(float pitch, float yaw, float roll)
            {
                Pitch = pitch;
                Yaw = yaw;
                Roll = roll;
            }

            public void SetFlag(LiveryFlag flag, bool isOn)
            {
                // Sets or clears one bit. The compound assignment inside already updates Flags,
                // and the outer assignment stores the same value.
                Flags = isOn ? (Flags |= flag) : (Flags &= ~flag);
            }

            public bool IsFlipped
            {
                get
                {
                    return Flags.HasFlag(LiveryFlag.Flipped);
                }

                set
                {
                    SetFlag(LiveryFlag.Flipped, value);
                }
            }

            public bool IsCutout
            {
                get
                {
                    return Flags.HasFlag(LiveryFlag.Cutout);
                }

                set
                {
                    SetFlag(LiveryFlag.Cutout, value);
                }
            }

            public bool IsSeeThrough
            {
                get
                {
                    return Flags.HasFlag(LiveryFlag.SeeThrough);
                }

                set
                {
                    SetFlag(LiveryFlag.SeeThrough, value);
                }
            }

            /// <summary>
            /// Finds the first set in LiveriesSetList.List that holds an entry with this id and
            /// returns that entry. Gives null when no set has it. The lookup runs again on every
            /// access.
            /// </summary>
            public LiveryData ImageData
            {
                get
                {
                    var set = LiveriesSetList.List.Find((ls) => ls.Liveries.Find((l) => l.Id == Image) != null);
                    return set?.Liveries?.Where((l) => l.Id == Image)?.FirstOrDefault();
                }
            }

            #region Saving

            /// <summary>
            /// Writes one 22-byte record: nine Int16 values (image, position, rotation, size,
            /// flags) followed by the 32-bit colour. The order must match Deserialize exactly. The
            /// image id and flags are cut to 16 bits.
            /// </summary>
            public void Serialize(BinaryWriter writer)
            {
                writer.Write((Int16)Image);

                writer.Write((Int16)(X * savePositionMult));
                writer.Write((Int16)(Y * savePositionMult));
                writer.Write((Int16)(Z * savePositionMult));

                writer.Write((Int16)(Pitch * saveRotationMult));
                writer.Write((Int16)(Yaw * saveRotationMult));
                writer.Write((Int16)(Roll * saveRotationMult));

                writer.Write((Int16)(Size * saveSizeMult));

                writer.Write((Int16)Flags);
                writer.Write(Color);
            }

            /// <summary>
            /// Reads one record into a new Livery. Gives null when the version differs or the image
            /// is unknown.
            /// </summary>
            public static Livery FromReader(BinaryReader reader, Int16 version)
            {
                return new Livery().Deserialize(reader, version);
            }

            /// <summary>
            /// Written once at the start of the packed livery data, not per record; Deserialize
            /// accepts only this value.
            /// </summary>
            public static Int16 encodingVersion = 1;

            /// <summary>
            /// Reads fields into this instance in Serialize's order and returns it. A record with
            /// an unknown image is still read in full, which keeps the stream aligned on the next
            /// record, but it yields null while this instance keeps the values read. On any other
            /// version nothing can be parsed, so the position is moved beyond the stream's end,
            /// which ends the caller's read loop.
            /// </summary>
            public Livery Deserialize(BinaryReader reader, Int16 version)
            {
                if (version == Livery.encodingVersion)
                {
                    Image = reader.ReadInt16();

                    SetPosition(new Vector3(reader.ReadInt16() / savePositionMult, reader.ReadInt16() / savePositionMult, reader.ReadInt16() / savePositionMult));
                    SetRotation(reader.ReadInt16() / saveRotationMult, reader.ReadInt16() / saveRotationMult, reader.ReadInt16() / saveRotationMult);
                    Size = reader.ReadInt16() / saveSizeMult;

                    Flags = (LiveryFlag)reader.ReadInt16();
                    Color = reader.ReadUInt32();

                    if (ImageData == null)
                    {
                        return null;
                    }
                }
                else
                {
                    reader.BaseStream.Seek(reader.BaseStream.Length, SeekOrigin.End);
                    return null;
                }

                return this;
            }

            #endregion

        }

        /// <summary>
        /// Everything customized on one car, stored under the car id in the component's dictionary.
        /// Besides the persisted values, it keeps a per-part snapshot of the material parameters
        /// taken on first application, so a part that is switched off can be put back.
        /// </summary>
        [Serializable]
        public class CarCustomization
        {
            /// <summary>
            /// Technique name and every parameter value of one named material at snapshot time.
            /// </summary>
            private class MaterialBackup
            {
                public string MaterialName;
                public string TechniqueName;
                public Dictionary<string, object> backupParameters;

                public MaterialBackup(string matName, string techName)
                {
                    MaterialName = matName;
                    TechniqueName = techName;
                    backupParameters = new Dictionary<string, object>();
                }
            }

            /// <summary>
            /// Snapshot for one customization part. It covers each material named as a key in the
            /// part's MaterialParameters that exists among the given components; names with no
            /// matching material are skipped.
            /// </summary>
            private class CustomizationBackup
            {
                public SpecialCustomization PartId;
                public List<MaterialBackup> backupMaterials;

                public CustomizationBackup(CarCustomizationPart partData, IEnumerable<Component> materials)
                {
                    PartId = partData.PartID;
                    backupMaterials = new List<MaterialBackup>();

                    foreach (var pData in partData.MaterialParameters)
                    {
                        var mat = materials.Where(m => m is MaterialComponent && m.Name == pData.Key).FirstOrDefault() as MaterialComponent;
                        if (mat != null)
                        {
                            var data = new MaterialBackup(pData.Key, mat.Technique);

                            foreach (var propertyName in mat.Material.GetParameters())
                            {
                                data.backupParameters.Add(propertyName, mat.GetParameterValue(propertyName));
                            }

                            backupMaterials.Add(data);
                        }
                    }
                }
            }

            /// <summary>
            /// Static hooks for drawing and removing plate text. When they are null, no plate text
            /// is drawn or removed, but the material restore still runs.
            /// </summary>
            public static Action<MaterialComponent, string, string> MapPlateTextToMaterial;
            public static Action<MaterialComponent> UnMapPlateTextToMaterial;

            #region Basic properties

            [Serialize]
            public string CarId
            {
                get;
                set;
            }

            /// <summary>
            /// Either "static:id" or "custom:id", or null when the car uses the paint read from its
            /// materials.
            /// </summary>
            [Serialize]
            public string MaterialPreset
            {
                get;
                set;
            }

            /// <summary>
            /// Never null: the initializer and SetLiveries both supply a list. The getter returns
            /// this list itself, so a caller that changes it changes the stored liveries.
            /// </summary>
            private List<Livery> _liveries = new List<Livery>();
            public List<Livery> Liveries
            {
                get
                {
                    return _liveries;
                }
            }

            /// <summary>
            /// Stores a new list holding the same Livery objects, or an empty list for null.
            /// </summary>
            public void SetLiveries(List<Livery> liveries)
            {
                _liveries = liveries == null ? new List<Livery>() : new List<Livery>(liveries);
            }

            /// <summary>
            /// Persisted form of the liveries: a 16-bit version followed by one 22-byte record per
            /// livery, encoded as Base64. An empty list gives "". The 25 bytes per livery only set
            /// the stream's starting capacity.
            /// </summary>
            [Serialize]
            public string LiveriesData
            {
                get
                {
                    if (_liveries == null || _liveries.Count == 0)
                        return "";

                    var len = _liveries.Count * 25;
                    using (var memoryStream = new MemoryStream(len))
                    {
                        var writter = new BinaryWriter(memoryStream, Encoding.ASCII);
                        writter.Write(Livery.encodingVersion);
                        foreach (var livery in _liveries)
                        {
                            livery.Serialize(writter);
                        }

                        memoryStream.Seek(0, SeekOrigin.Begin);
                        // The byte buffer travels as Base64 text, which the profile's UTF-8 text
                        // keeps whatever the bytes are. As UTF-16 text, a colour or position whose
                        // bytes formed a lone surrogate was replaced and lost.
                        return Convert.ToBase64String(memoryStream.ToArray());
                    }
                }
                // Rebuilds the list from packed data, reusing existing Livery objects in order and
                // trimming any left over. A decoded buffer of one byte or less returns early and
                // leaves the list untouched, so assigning "" doesn't clear the liveries. Records
                // that fail to decode are dropped. A version mismatch ends reading at once and so
                // clears the list.
                set
                {
                    // Liveries saved as UTF-16 text begin with the version, 1, as their first
                    // character, which Base64 text never does; they are still read as before.
                    using (var stream = new MemoryStream(value.StartsWith('\u0001') ? Encoding.Unicode.GetBytes(value) : Convert.FromBase64String(value)))
                    {
                        if (stream.Length <= 1)
                            return;

                        if (_liveries == null)
                        {
                            _liveries = new List<Livery>();
                        }

                        var index = 0;
                        var reader = new BinaryReader(stream, Encoding.ASCII);

                        if (reader.BaseStream.Length > 0)
                        {
                            var liveryVersion = reader.ReadInt16();
                            while (reader.BaseStream.Position < reader.BaseStream.Length)
                            {
                                // index counts the decoded liveries kept so far. When reusing an
                                // object fails, index steps back so the next record overwrites the
                                // same slot. Example: three records with the middle image unknown
                                // fill slots 0 and 1 and leave index at 2.
                                if (index < _liveries.Count)
                                {
                                    if (_liveries[index++].Deserialize(reader, liveryVersion) == null)
                                    {
                                        index--;
                                    }
                                }
                                else
                                {
                                    var livery = Livery.FromReader(reader, liveryVersion);
                                    if (livery != null)
                                    {
                                        _liveries.Add(livery);
                                        index++;
                                    }
                                }
                            }
                        }

                        // Drops the objects left beyond the liveries just decoded.
                        if (index < _liveries.Count)
                        {
                            _liveries.RemoveRange(index, _liveries.Count - index);
                        }
                    }
                }
            }

            /// <summary>
            /// Persisted integer form of ActiveSpecialCustomFlags.
            /// </summary>
            [Serialize]
            public int ActiveSpecialCustom
            {
                get;
                set;
            } = 0;

            /// <summary>
            /// Flags view of ActiveSpecialCustom. The setter is private, so changes go through
            /// SetCustomizeSection.
            /// </summary>
            public SpecialCustomization ActiveSpecialCustomFlags
            {
                get
                {
                    return (SpecialCustomization)ActiveSpecialCustom;
                }
                private set
                {
                    ActiveSpecialCustom = (int)value;
                }
            }

            /// <summary>
            /// Sets or clears the part's bits. The stored value (colour or plate name) is
            /// untouched, so the Reset methods only switch the customization off.
            /// </summary>
            public void SetCustomizeSection(SpecialCustomization part, bool isActive)
            {
                if (isActive)
                    ActiveSpecialCustomFlags |= part;
                else
                    ActiveSpecialCustomFlags = ActiveSpecialCustomFlags & ~part;
            }

            public bool HasCarbonFiberHood => ActiveSpecialCustomFlags.HasFlag(SpecialCustomization.Hood);
            public bool HasCarbonFiberTrunk => ActiveSpecialCustomFlags.HasFlag(SpecialCustomization.Trunk);
            public bool HasCarbonFiberFrontBumper => ActiveSpecialCustomFlags.HasFlag(SpecialCustomization.FrontBumper);
            public bool HasCarbonFiberBackBumper => ActiveSpecialCustomFlags.HasFlag(SpecialCustomization.BackBumper);
            public bool HasCustomPlateName => ActiveSpecialCustomFlags.HasFlag(SpecialCustomization.Plate);

            /// <summary>
            /// Clears only the Plate flag; PlateName keeps its text.
            /// </summary>
            public void ResetPlateName() => SetCustomizeSection(SpecialCustomization.Plate, false);
            public void SetPlateName(string name)
            {
                SetCustomizeSection(SpecialCustomization.Plate, true);
                PlateName = name;
            }
            [Serialize]
            public string PlateName
            {
                get;
                set;
            } = string.Empty;

            #endregion      
            #region Colors
            /// <summary>
            /// Packed ARGB colour, used only while the Rims flag is set.
            /// </summary>
            [Serialize]
            public uint RimsColor
            {
                get;
                set;
            }

            public bool HasCustomRimsColor => ActiveSpecialCustomFlags.HasFlag(SpecialCustomization.Rims);
            public void ResetRimsColor() => SetCustomizeSection(SpecialCustomization.Rims, false);
            /// <summary>
            /// Turns the rims customization on and stores the colour as packed ARGB;
            /// ApplyColorCustomization unpacks it.
            /// </summary>
            public void SetRimsColor(Color32 color)
            {
                SetCustomizeSection(SpecialCustomization.Rims, true);
                RimsColor = color.ToARGB();
            }

            [Serialize]
            public uint CalipersColor
            {
                get;
                set;
            }

            public bool HasCustomCalipersColor => ActiveSpecialCustomFlags.HasFlag(SpecialCustomization.Calipers);
            public void ResetCalipersColor() => SetCustomizeSection(SpecialCustomization.Calipers, false);
            public void SetCalipersColor(Color32 color)
            {
                SetCustomizeSection(SpecialCustomization.Calipers, true);
                CalipersColor = color.ToARGB();
            }
            #endregion
            #region Applying & Revert

            /// <summary>
            /// Snapshots keyed only by part id and kept for this object's lifetime; Clone doesn't
            /// copy them.
            /// </summary>
            private List<CustomizationBackup> backupValues = new List<CustomizationBackup>();
            public CarCustomization()
            {

            }

            public CarCustomization(string carId)
            {
                CarId = carId;
            }

            /// <summary>
            /// Runs the colour, carbon and plate kinds in that order. Each checks the part id
            /// against its own mask and does nothing for parts outside it. Parts with no material
            /// parameters are skipped.
            /// </summary>
            public void ApplySpecialCustomization(CarCustomizationPart partData, IEnumerable<Component> materials)
            {
                if (partData.MaterialParameters != null)
                {
                    ApplyColorCustomization(partData, materials);
                    ApplyCarbonCustomization(partData, materials);
                    ApplyStringCustomization(partData, materials);
                }
            }

            /// <summary>
            /// Looks for the projector under "Chassis_Group", or under the root when that child
            /// isn't found, and stops it if present. Nothing is created.
            /// </summary>
            public void StopProjector(GameObject carRoot)
            {
                var currentChassis = carRoot.GetChildByName("Chassis_Group", true) ?? carRoot; var livProjGO = currentChassis.GetChildByName("LiveriesProjector", false);
                if (livProjGO != null)
                {
                    var currentLiveriesProjector = livProjGO.FindComponent<Gameplay.DecalProjector>(GameExt.FindDirection.Leaf);
                    currentLiveriesProjector?.StopProjector();
                }
            }

            /// <summary>
            /// Finds the "LiveriesProjector" object, or creates it from a scene template. It then
            /// restarts the projector in render-only mode at 1024 resolution, binds it to the car
            /// and draws all liveries, passing callback on. If the object has no projector
            /// component, callback is invoked here instead.
            /// </summary>
            public void ApplyLiveries(string carId, GameObject carRoot, Action callback)
            {
                var currentChassis = carRoot.GetChildByName("Chassis_Group", true) ?? carRoot;

                var livProjGO = currentChassis.GetChildByName("LiveriesProjector", false);
                if (livProjGO == null)
                {
                    livProjGO = currentChassis.AddGameObjectFromFile("Scenes/templates/RacingProjector.tx", "LiveriesProjector");
                }

                var currentLiveriesProjector = livProjGO.FindComponent<Gameplay.DecalProjector>(GameExt.FindDirection.Leaf);

                var triggerCallback = false;
                if (currentLiveriesProjector != null)
                {
                    if (Liveries != null)
                    {
                        currentLiveriesProjector.StopProjector();
                        currentLiveriesProjector.StartProjector(Gameplay.DecalProjector.ProjectorMode.RenderOnly, Gameplay.DecalProjector.Resolution.R1024);
                        currentLiveriesProjector.SetCar(carRoot, carId);
                        currentLiveriesProjector.DrawAll(Liveries, null, callback);
                        triggerCallback = true;
                    }
                }

                if (!triggerCallback)
                {
                    callback?.Invoke();
                }
            }

            /// <summary>
            /// Paints the body. When a snapshot for this part already existed, it is restored first
            /// (parameters only, not the technique). That way the fallback preset below is read
            /// from the original paint, not from a preset applied earlier. On the first call, the
            /// snapshot is taken from the current state instead.
            /// </summary>
            public void ApplyMainColor(CarCustomizationPart partData, IEnumerable<Component> materials, string carId, CustomizationComponent component)
            {
                var wasDataRestored = false;
                var backup = GetBackup(partData, materials, ref wasDataRestored);
                if (wasDataRestored)
                {
                    RestoreMaterials(backup, materials, true);
                }

                // Both paint materials are found by name. A missing one stays null, and
                // MaterialPreset skips it both when reading and when applying.
                var mainMaterial = materials.Where(c => c.Name == "CarPaintRefl").FirstOrDefault() as MaterialComponent;
                var secondaryMaterial = materials.Where(c => c.Name == "CarPaintRefl_custom01").FirstOrDefault() as MaterialComponent;

                var preset = new MaterialPreset(mainMaterial, secondaryMaterial);

                var materialPreset = component.GetCurrentPreset(carId, preset);

                materialPreset.Apply(mainMaterial, secondaryMaterial);
            }

            /// <summary>
            /// Writes every saved parameter back to materials found by name. The technique is reset
            /// too, unless dontChangeTechnique is set.
            /// </summary>
            private void RestoreMaterials(CustomizationBackup backupData, IEnumerable<Component> materials, bool dontChangeTechnique = false)
            {
                foreach (var mb in backupData.backupMaterials)
                {
                    var mat = (MaterialComponent)materials.Where(m => m is MaterialComponent && m.Name == mb.MaterialName).FirstOrDefault();

                    if (mat != null)
                    {
                        if (!dontChangeTechnique)
                        {
                            mat.Technique = mb.TechniqueName;
                        }
                        foreach (var pData in mb.backupParameters)
                        {
                            mat.SetPropertyValue(pData.Key, pData.Value);
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the part's snapshot, taking it from the current material state when none
            /// exists; isPreviousBackup tells which happened.
            /// </summary>
            private CustomizationBackup GetBackup(CarCustomizationPart partData, IEnumerable<Component> materials, ref bool isPreviousBackup)
            {
                var backup = backupValues.Where(bv => bv.PartId == partData.PartID).FirstOrDefault();

                isPreviousBackup = backup != null;
                if (backup == null)
                {
                    backup = new CustomizationBackup(partData, materials);
                    backupValues.Add(backup);
                }

                return backup;
            }

            /// <summary>
            /// Decides whether a customization kind has work to do for this part. Gives false when
            /// the part id shares no bit with validPart. Otherwise gives true when a snapshot
            /// already existed or the part's flag is on. Calling it takes the snapshot, so the
            /// first call for a part that is off records the untouched materials and changes
            /// nothing.
            /// </summary>
            private bool TestCustomizationApplication(CarCustomizationPart partData, IEnumerable<Component> materials, SpecialCustomization validPart, out CustomizationBackup backup)
            {
                if ((partData.PartID & validPart) != 0)
                {
                    var isBackupSuccess = false;
                    backup = GetBackup(partData, materials, ref isBackupSuccess);

                    var hasCustom = ActiveSpecialCustomFlags.HasFlag(partData.PartID);
                    return isBackupSuccess || hasCustom;
                }
                else
                {
                    backup = null;
                    return false;
                }
            }

            private void ApplyColorCustomization(CarCustomizationPart partData, IEnumerable<Component> materials)
            {
                CustomizationBackup backup;
                if (TestCustomizationApplication(partData, materials, SpecialCustomization.ColorCustomization, out backup))
                {
                    if (ActiveSpecialCustomFlags.HasFlag(partData.PartID)) // if exists the flag to apply this customization
                    {
                        // Rims use RimsColor; every other part in this group uses CalipersColor.
                        // Each material gets the colour under the property named by the map value,
                        // plus white coat and specular colours. Materials lacking that property
                        // are skipped.
                        var color = (partData.PartID == SpecialCustomization.Rims ? Color32.FromARGB(RimsColor) : Color32.FromARGB(CalipersColor)).ToColor();
                        foreach (var pData in partData.MaterialParameters)
                        {
                            var mat = (MaterialComponent)materials.Where(m => m is MaterialComponent && m.Name == pData.Key).FirstOrDefault();

                            if (mat != null && mat.HasProperty(pData.Value))
                            {
                                mat.SetPropertyValue(pData.Value, color);
                                mat.SetPropertyValue("CoatColor", Color.White);
                                mat.SetPropertyValue("SpecularColor", Color.White);
                            }
                        }
                    }
                    else
                    {
                        RestoreMaterials(backup, materials);
                    }
                }
            }

            private void ApplyCarbonCustomization(CarCustomizationPart partData, IEnumerable<Component> materials)
            {
                CustomizationBackup backup;

                if (TestCustomizationApplication(partData, materials, SpecialCustomization.CarbonFiberCustomization, out backup))
                {
                    if (ActiveSpecialCustomFlags.HasFlag(partData.PartID))
                    {
                        foreach (var pData in partData.MaterialParameters)
                        {
                            var mat = (MaterialComponent)materials.Where(m => m is MaterialComponent && m.Name == pData.Key).FirstOrDefault();

                            // Only materials whose shader offers the carbon-fiber technique
                            // switch; the others keep their look. Switching the part off restores
                            // the snapshot, technique included.
                            if (mat != null && mat.Material.Techniques.Contains("DefaultCarbonFiber"))
                            {
                                mat.Technique = "DefaultCarbonFiber";
                                mat.SetPropertyValue("TileableMaskSampler", "3d/Cars/Common_Textures/car_tiled_carbon_02_aniso.tga");
                                mat.SetPropertyValue("TileableSampler", "3d/Cars/Common_Textures/car_tiled_carbon_02_al.tga");
                            }
                        }
                    }
                    else
                    {
                        RestoreMaterials(backup, materials);
                    }
                }
            }

            private void ApplyStringCustomization(CarCustomizationPart partData, IEnumerable<Component> materials)
            {
                CustomizationBackup backup;

                if (TestCustomizationApplication(partData, materials, SpecialCustomization.Plate, out backup))
                {
                    if (ActiveSpecialCustomFlags.HasFlag(partData.PartID))
                    {
                        foreach (var pData in partData.MaterialParameters)
                        {
                            var mat = (MaterialComponent)materials.Where(m => m is MaterialComponent && m.Name == pData.Key).FirstOrDefault();

                            if (mat != null)
                            {
                                MapPlateTextToMaterial?.Invoke(mat, pData.Value, PlateName);
                            }
                        }
                    }
                    else
                    {
                        // Plate text is removed from each mapped material before the snapshot is
                        // restored. The hook receives null for a material that isn't found.
                        foreach (var pData in partData.MaterialParameters)
                        {
                            var mat = (MaterialComponent)materials.Where(m => m is MaterialComponent && m.Name == pData.Key).FirstOrDefault();

                            UnMapPlateTextToMaterial?.Invoke(mat);
                        }

                        RestoreMaterials(backup, materials);
                    }
                }
            }
            #endregion

            /// <summary>
            /// Copies only the persisted values. Liveries go through LiveriesData, so the clone
            /// gets new Livery objects at saved precision, without liveries whose image is unknown.
            /// Material snapshots aren't copied.
            /// </summary>
            public CarCustomization Clone()
            {
                var result = new CarCustomization(CarId);
                result.MaterialPreset = MaterialPreset;

                result.LiveriesData = LiveriesData;

                result.ActiveSpecialCustom = ActiveSpecialCustom;
                result.PlateName = PlateName;

                result.RimsColor = RimsColor;
                result.CalipersColor = CalipersColor;

                return result;
            }
        }

        /// <summary>
        /// Pair built by GetBackup and read by TrackCustomizationChanged.
        /// </summary>
        public class CarCustomizationBackup
        {
            public CarCustomization CustomizationInfo
            {
                get;
                set;
            }

            public CustomMaterialPreset CustomizationMaterial
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Result of a cancel request; a null serverCustomization means the car should have no
        /// customization entry.
        /// </summary>
        private class RevertCustomizationResponse : RequestResponse
        {
            public CarCustomization serverCustomization;
        }

        /// <summary>
        /// Per-car customizations keyed by car id; an entry exists only after some customization
        /// has been stored for that car.
        /// </summary>
        private Dictionary<string, CarCustomization> _carCustomizations = new Dictionary<string, CarCustomization>();
        public Dictionary<string, CarCustomization> CarCustomizations
        {
            get { return _carCustomizations; }
            set { _carCustomizations = value; }
        }

        public delegate void CustomizationsRefreshedDelegate();
        /// <summary>
        /// Raised after most changes to stored customizations, including calls that change nothing,
        /// such as resetting a car that has no entry.
        /// </summary>
        public event CustomizationsRefreshedDelegate OnCustomizationsRefreshed;

        /// <summary>
        /// Static presets are loaded before the loader is raised, so load listeners can already
        /// resolve preset ids.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            if (!_staticPresetsLoaded)
            {
                LoadStaticPresets();
            }
            SafeLoader.RaiseLoad(this);
        }

        /// <summary>
        /// The instance is cleared from the loader before the base class stops.
        /// </summary>
        public override void OnStop()
        {
            SafeLoader.ClearInstance(this);
            base.OnStop();
        }



        /// <summary>
        /// Applies one car's stored customizations to carRoot, taking materials from its
        /// "Materials" child. Every part in CarCustomizationParts.Table that the car's
        /// CustomizationSubSections allows is applied: the body through the preset path, the others
        /// through the special-customization path. OnRenderFinished is called here unless a livery
        /// render starts and takes it, which includes the case where the car or its entry is
        /// missing.
        /// </summary>
        public void ApplyCustomization(string carId, GameObject carRoot, SpecialCustomization part, bool useBackupDecalsIfExist = false, Action OnRenderFinished = null)
        {
            var materials = carRoot.GetChildByName("Materials", false)?.AllComponents;

            var car = Cars.Table.Where(c => c.Id == carId).FirstOrDefault();
            var isDecalGenerationEnabled = false;

            if (car != null && CarCustomizations.ContainsKey(carId))
            {
                var carCustomization = CarCustomizations[carId];
                foreach (var part_data in CarCustomizationParts.Table)
                {
                    if (car.Customisation.CustomizationSubSections.HasFlag(part_data.PartID) && part.HasFlag(part))
                    {
                        if (part_data.PartID == SpecialCustomization.Body)
                        {
                            carCustomization.ApplyMainColor(part_data, materials, carId, this);
                        }
                        else
                        {
                            carCustomization.ApplySpecialCustomization(part_data, materials);
                        }
                    }
                }

                if (part.HasFlag(SpecialCustomization.Livery))
                {
                    // With useBackupDecalsIfExist, a saved decal texture is used when the
                    // projector can restore one, and no new render starts.
                    if (!useBackupDecalsIfExist || !Gameplay.DecalProjector.SetTextureFromBakup(carRoot, carId))
                    {
                        carCustomization.ApplyLiveries(carId, carRoot, OnRenderFinished);
                        isDecalGenerationEnabled = true;
                    }
                }
            }

            if (!isDecalGenerationEnabled)
            {
                OnRenderFinished?.Invoke();
            }
        }

        public void ApplyAllCustomization(string carId, GameObject carRoot, bool useBackupDecalsIfExist = false, Action OnRenderFinished = null)
        {
            ApplyCustomization(carId, carRoot, SpecialCustomization.All, useBackupDecalsIfExist, OnRenderFinished);
        }

        /// <summary>
        /// Stops the projector under carRoot once per stored customization; the entries' own car
        /// ids play no part.
        /// </summary>
        public void StopAllProjector(GameObject carRoot)
        {
            if (carRoot != null)
            {
                foreach (var custom in CarCustomizations)
                {
                    custom.Value?.StopProjector(carRoot);
                }
            }
        }
        #endregion

        #region Customization API

        /// <summary>
        /// Clears the flag of a colour part. Calipers clears the calipers colour; any other value
        /// inside the colour mask, including a combination, clears the rims. Parts outside the mask
        /// return with no event; a car with no entry still raises it.
        /// </summary>
        public void ResetCustomColor(string carId, SpecialCustomization part)
        {
            if ((part & SpecialCustomization.ColorCustomization) == 0)
                return;

            if (_carCustomizations.ContainsKey(carId))
            {
                if (part == SpecialCustomization.Calipers)
                    _carCustomizations[carId].ResetCalipersColor();
                else
                    _carCustomizations[carId].ResetRimsColor();
            }

            OnCustomizationsRefreshed?.Invoke();
        }

        /// <summary>
        /// Uses the same mask and choice as ResetCustomColor, creating the car's entry when needed.
        /// </summary>
        public void SetCustomColor(Color32 color, string carId, SpecialCustomization part)
        {
            if ((part & SpecialCustomization.ColorCustomization) == 0)
                return;

            if (!_carCustomizations.ContainsKey(carId))
            {
                _carCustomizations.Add(carId, new CarCustomization(carId));
            }

            if (part == SpecialCustomization.Calipers)
                _carCustomizations[carId].SetCalipersColor(color);
            else
                _carCustomizations[carId].SetRimsColor(color);

            OnCustomizationsRefreshed?.Invoke();
        }

        /// <summary>
        /// Sets or clears all the given bits, which may name several panels at once, once at least
        /// one of them lies in the carbon-fiber mask.
        /// </summary>
        public void SetCarbonFiberState(string carId, SpecialCustomization part, bool isActive)
        {
            if ((part & SpecialCustomization.CarbonFiberCustomization) == 0)
                return;

            if (!_carCustomizations.ContainsKey(carId))
            {
                _carCustomizations.Add(carId, new CarCustomization(carId));
            }

            _carCustomizations[carId].SetCustomizeSection(part, isActive);
            OnCustomizationsRefreshed?.Invoke();
        }

        /// <summary>
        /// A null or empty name switches the plate text off but keeps the last stored name.
        /// </summary>
        public void SetPlateName(string carId, string name)
        {
            if (!_carCustomizations.ContainsKey(carId))
            {
                _carCustomizations.Add(carId, new CarCustomization(carId));
            }

            if (string.IsNullOrEmpty(name))
            {
                _carCustomizations[carId].ResetPlateName();
            }
            else
            {
                _carCustomizations[carId].SetPlateName(name);
            }

            OnCustomizationsRefreshed?.Invoke();
        }


        /// <summary>
        /// Empties the car's livery list. The entry itself stays, even when nothing else is
        /// customized.
        /// </summary>
        public void DeleteCustomLiverySet(string carId)
        {
            if (_carCustomizations.ContainsKey(carId))
            {
                _carCustomizations[carId].SetLiveries(null);
            }

            OnCustomizationsRefreshed?.Invoke();
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so edits to it change the saved liveries. A
        /// car with no entry gets a new empty list on each call.
        /// </summary>
        public List<Livery> GetCurrentCustomLiverySet(string carId)
        {
            if (_carCustomizations.ContainsKey(carId))
            {
                return _carCustomizations[carId].Liveries ?? new List<Livery>();
            }

            return new List<Livery>();
        }


        public void SaveCustomLiverySet(List<Livery> liveries, string carId)
        {
            if (_carCustomizations.ContainsKey(carId))
            {
                // SetLiveries keeps the caller's Livery objects. The self-assignment below
                // rewrites them through the binary form, quantizing their values and dropping
                // those whose image is unknown, so what is held matches what will be saved.
                _carCustomizations[carId].SetLiveries(liveries);

                // force livery data refresh with serialized order
                _carCustomizations[carId].LiveriesData = _carCustomizations[carId].LiveriesData;
            }
            else
            {
                // A new entry keeps the caller's values unquantized until its next round trip
                // through LiveriesData.
                var carCustomization = new CarCustomization(carId);
                carCustomization.SetLiveries(liveries);

                _carCustomizations.Add(carId, carCustomization);
            }

            OnCustomizationsRefreshed?.Invoke();
        }

        /// <summary>
        /// Replaces the car's entry with customization when one is given. With none given, a car
        /// with no entry is left alone. No refresh event is raised.
        /// </summary>
        public void SaveSpecialCustomization(string carId, CarCustomization customization = null)
        {
            if (!_carCustomizations.ContainsKey(carId))
            {
                if (customization == null)
                {
                    return;
                }
                else
                {
                    _carCustomizations[carId] = customization;
                }
            }
            else if (customization != null)
            {
                _carCustomizations[carId] = customization;
            }

            SaveSpecialCustomizationCall(carId, _carCustomizations[carId]);
        }

        /// <summary>
        /// Adds or replaces the entry. When called from SaveSpecialCustomization, it writes back
        /// the object already stored.
        /// </summary>
        public void SaveSpecialCustomizationCall(string carId, CarCustomization customization)
        {
            if (!_carCustomizations.ContainsKey(carId))
            {
                _carCustomizations.Add(carId, customization);
            }
            else
            {
                _carCustomizations[carId] = customization;
            }
        }

        /// <summary>
        /// Starts the revert without awaiting it, and drops its result.
        /// </summary>
        public void CancelCustomization(string carId) => _cancelCustomization(carId).FireAndForgetTask();

        /// <summary>
        /// On a successful response, replaces the car's entry with the returned customization, or
        /// removes it when that is null, then raises the refresh event. An unsuccessful response
        /// changes nothing.
        /// </summary>
        private async Task<RevertCustomizationResponse> _cancelCustomization(string carId)
        {
            var response = await _cancelCustomizationRequest(carId);

            if (response.IsSuccessful)
            {
                if (response.serverCustomization == null)
                {
                    if (_carCustomizations.ContainsKey(carId))
                    {
                        _carCustomizations.Remove(carId);
                    }
                }
                else
                {
                    if (!_carCustomizations.ContainsKey(carId))
                    {
                        _carCustomizations.Add(carId, response.serverCustomization);
                    }
                    else
                    {
                        _carCustomizations[carId] = response.serverCustomization;
                    }
                }

                OnCustomizationsRefreshed?.Invoke();
            }

            return response;
        }

        /// <summary>
        /// Builds the response from the current local entry. It contains no await, so it completes
        /// synchronously.
        /// </summary>
        private async Task<RevertCustomizationResponse> _cancelCustomizationRequest(string carId)
        {
            return new RevertCustomizationResponse
            {
                serverCustomization = _carCustomizations.ContainsKey(carId) ? _carCustomizations[carId] : null
            };
        }
        #endregion

        /// <summary>
        /// Records a "transaction" event when liveries or paint differ from initialCustomization.
        /// The products list describes the current state, not the difference: each livery image
        /// with its count, plus the paint.
        /// </summary>
        public void TrackCustomizationChanged(string carId, CarCustomizationBackup initialCustomization)
        {
            var currentCustomizationInfo = _carCustomizations.ContainsKey(carId) ? _carCustomizations[carId] : null;

            var diffReceived = new Product();

            var previousLiveries = initialCustomization?.CustomizationInfo?.Liveries ?? new List<Livery>();
            var currentLiveries = currentCustomizationInfo?.Liveries ?? new List<Livery>();

            // Liveries count as changed when any image id appears a different number of times
            // before and after. Moving or recolouring a livery while counts stay equal is not a
            // change. Example: before [5, 5, 7] and after [5, 7, 7] change both counts.
            var allSetsIds = currentLiveries?.Select((l) => l.Image).Concat(previousLiveries.Select((l) => l.Image)).Distinct();
            var hasChangedLiveries = false;

            foreach (var imageId in allSetsIds)
            {

                var amountCurrent = currentLiveries.Count(l => l.Image == imageId);
                var amountPrevious = previousLiveries.Count(l => l.Image == imageId);

                hasChangedLiveries |= amountCurrent != amountPrevious;

                if (amountCurrent > 0)
                {
                     diffReceived.AddItem("car_logo_" + imageId, "car_livery", amountCurrent);
                }
            }

            var currentMaterialStyle = GetCurrentCustomPreset(carId);
            var hasChangedStyle = false;
            if (currentMaterialStyle != null)
            {
                // A custom paint counts as changed when the backup had no custom preset, or when
                // either colour string or the shader differs.
                hasChangedStyle = !(initialCustomization?.CustomizationMaterial != null &&
                                    currentMaterialStyle.MainColor == initialCustomization.CustomizationMaterial.MainColor &&
                                    currentMaterialStyle.SecondaryColor ==
                                    initialCustomization.CustomizationMaterial.SecondaryColor) ||
                                  currentMaterialStyle.Shader != initialCustomization.CustomizationMaterial.Shader;

                diffReceived.AddItem("car_body_custom", "car_color");
                diffReceived.AddItem("car_body_shader_" + ((ShaderType)currentMaterialStyle.Shader).ToString().ToLower(), "car_color_shader");
            }
            else
            {
                // Otherwise the preset strings are compared, null meaning no stored choice. The
                // product id embeds that string with spaces replaced by underscores, so
                // "static:red" gives "car_body_static:red".
                hasChangedStyle = (currentCustomizationInfo != null ? currentCustomizationInfo.MaterialPreset : null) !=
                                  initialCustomization?.CustomizationInfo?.MaterialPreset;
                diffReceived.AddItem(currentCustomizationInfo != null && currentCustomizationInfo.MaterialPreset != null ?
                                            "car_body_" + currentCustomizationInfo.MaterialPreset.Replace(" ", "_") :
                                            "car_body_default",
                                    "car_color");
            }

            if (hasChangedLiveries || hasChangedStyle)
            {
                // productsSpent is always an empty product; only the change flags and the current
                // products describe the customization.
                GameExt.AddPlayerProgress(new GameEvent("transaction"), Player)
                .AddParam("objectName", RacingrProgression.GetCarInfo(carId)?.TrackingName)
                .AddParam("transactionName", "carCustomization")
                .AddParam("transactionType", "PURCHASE")
                .AddParam("liverychangeFlag", hasChangedLiveries ? 1 : 0)
                .AddParam("colorchangeFlag", hasChangedStyle ? 1 : 0)
                .AddParam("productsReceived", diffReceived)
                .AddParam("productsSpent", new Product())
                .Record();
            }
        }
    }
}
