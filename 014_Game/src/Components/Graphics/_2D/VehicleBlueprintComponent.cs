/*
 * Switches a car model into a blueprint display while the component is active and undoes it on
 * deactivation. OnCreate loads the blueprint texture. OnActivate walks descendant meshes and
 * materials, matching their names against two fixed rule tables; it collects the meshes marked
 * invisible, and for blueprint materials it records the original technique and depth-write flag,
 * caches four shader parameters and fills them. OnDeactivate puts those techniques and flags back
 * and empties the records. The public setters store their value and, while records exist, write it
 * straight to the cached parameters, so changes show at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Templates;
using Ixtarex.Aspects;
using Game.Utils.Extensions;

using CategoryAttribute = System.ComponentModel.CategoryAttribute;


namespace Game.Components.Graphics._2D
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Vehicle Blueprint Component", false)]
    public class VehicleBlueprintComponent : Component, IFastAccess
    {
        #region protected methods
        protected override void OnCreate()
        {
            base.OnCreate();
            // These strings must match the public property names below, so renaming a property
            // needs the string changed too.
            SetTemplateOverride(TName.PropertyName("TextureBlueprint"), true);
            SetTemplateOverride(TName.PropertyName("SelectList"), true);
            SetTemplateOverride(TName.PropertyName("BlueprintReflectionWeight"), true);
            SetTemplateOverride(TName.PropertyName("BlueprintSelectColor"), true);

            // Any texture already held is disposed first, so only one is kept at a time.
            if (textureBlueprintInternal != null)
            {
                textureBlueprintInternal.Dispose();
                textureBlueprintInternal = null;
            }

            textureBlueprintInternal = Game.Utils.TextureUtils.LoadTextureFromColorOrPath(pathBlueprint);
        }

        protected override void OnDestroy()
        {
            if (textureBlueprintInternal != null)
            {
                textureBlueprintInternal.Dispose();
                textureBlueprintInternal = null;
            }

            base.OnDestroy();
        }

        public override void OnActivate()
        {
            // Emptied first so that activating again does not record a material or mesh twice.
            MaterialStateList.Clear();
            MeshList.Clear();

            var MeshArray = GameObject.FindAllDecendantsComponents<MeshComponent>().ToList();
            foreach (var meshcomp in MeshArray)
            {
                // Rules match on the last path segment of the game object name, e.g.
                // "body/carbody" matches "carbody"; names missing from the table are left alone.
                string meshname = System.IO.Path.GetFileName(meshcomp.GameObject.Name);

                if (RulesMesh.ContainsKey(meshname))
                {
                    // Only meshes whose rule has Visible false are collected; these are the ones
                    // HideNonBlueprint switches off and OnDeactivate switches back on.
                    if (!RulesMesh[meshname].Visible)
                    {
                        MeshList.Add(meshcomp);
                    }
                }
            }

            // With HideNonBlueprint false the collected meshes are set enabled, not left in
            // whatever state they had.
            MeshList.ForEach(v => v.Enabled = !hideNonBlueprintInternal);


            var MatArray = GameObject.FindAllDecendantsComponents<MaterialComponent>().ToList();
            foreach (var matcomp in MatArray)
            {
                // Materials are matched on the component's own Name, whereas meshes use their game
                // object's name.
                string matname = System.IO.Path.GetFileName(matcomp.Name);

                if (RulesMaterial.ContainsKey(matname))
                {
                    // Only rules with Blueprint true are recorded; other rules and unknown names
                    // leave the material untouched.
                    if (RulesMaterial[matname].Blueprint)
                    {
                        var materialstate = new MaterialState();
                        materialstate.MAT = matcomp;
                        // The original technique and depth-write flag are saved before anything
                        // changes, since OnDeactivate restores from these values.
                        materialstate.DefaultTechniqueName = matcomp.Technique;
                        materialstate.DefaultDepthWrite = matcomp.DepthWriteEnabled;
                        materialstate.PARAM_TEX = matcomp.Material.GetParameter("BlueprintSampler");
                        materialstate.PARAM_ID0 = matcomp.Material.GetParameter("selectInstance");
                        materialstate.PARAM_REFLECTION= matcomp.Material.GetParameter("BlueprintReflectionWeight");
                        materialstate.PARAM_COLOR = matcomp.Material.GetParameter("BlueprintSelectColor");

                        // The list holds a copy of the struct, but the parameter fields are
                        // interface references to the same objects, so the values set below still
                        // reach the material.
                        MaterialStateList.Add(materialstate);

                        // Uses the texture loaded in OnCreate without a null check, so the texture
                        // must load before activation.
                        materialstate.PARAM_TEX.SetValueTexture(textureBlueprintInternal.Handle);
                        materialstate.PARAM_REFLECTION.SetValue(BlueprintReflectionWeight);
                        materialstate.PARAM_COLOR.SetValue(blueprintSelectColorInternal);

                        // With HideNonBlueprint on, index 0 is written, so the select list then
                        // needs at least one entry.
                        var valuesinternal = selectListInternal.ToArray();

                        if (hideNonBlueprintInternal)
                        {
                            valuesinternal[0].Y = 0;
                        }

                        materialstate.PARAM_ID0.SetValue(valuesinternal);


                        // Every recorded material first gets the shared blueprint technique.
                        matcomp.Technique = "SELECT_Blueprint";

                        // Editable materials switch to "SELECT_" plus their original technique,
                        // e.g. "Paint" becomes "SELECT_Paint", but only when the material defines
                        // it (GetTechniqueId above -1); otherwise they keep the blueprint
                        // technique.
                        if (RulesMaterial[matname].Editable)
                        {
                            var targettech = "SELECT_" + materialstate.DefaultTechniqueName;
                            if (matcomp.Material.GetTechniqueId(targettech) > -1)
                            {
                                matcomp.Technique = targettech;
                            }
                        }

                        // Forced on for every recorded material; the saved flag is put back on
                        // deactivation.
                        matcomp.DepthWriteEnabled = true; 
                    }
                }
            }
        }

        public override void OnDeactivate()
        {
            // Restores each recorded material and clears its blueprint texture with a zero handle;
            // the reflection, color and select parameters keep their last values.
            foreach (var materialstate in MaterialStateList)
            {
                materialstate.MAT.Technique = materialstate.DefaultTechniqueName;
                materialstate.MAT.DepthWriteEnabled = materialstate.DefaultDepthWrite;
                materialstate.PARAM_TEX.SetValueTexture(IntPtr.Zero);
            }

            // Every collected mesh is re-enabled, whatever its state before activation.
            MeshList.ForEach(v => v.Enabled = true);

            // With the lists empty, the property setters only store values until the next
            // activation.
            MaterialStateList.Clear();
            MeshList.Clear();
        }
        #endregion
        #region private map
        /// <summary>
        /// Blueprint decides whether OnActivate records the material; Editable allows the technique
        /// swap to a "SELECT_" variant of its original technique.
        /// </summary>
        struct RuleMaterialAction
        {
            public bool Blueprint;
            public bool Editable;
        }
        /// <summary>
        /// The default string comparer is case-sensitive, so keys must match the material name's
        /// last segment exactly.
        /// </summary>
        Dictionary<string, RuleMaterialAction> RulesMaterial = new Dictionary<string, RuleMaterialAction>
        {
            {"Calipers",                                     new RuleMaterialAction() {Blueprint = false, Editable = false}},
            {"CarPaintRefl",                                 new RuleMaterialAction() {Blueprint = true,  Editable = true}},
            {"CarPaintRefl_custom01",                        new RuleMaterialAction() {Blueprint = true,  Editable = true}},
            {"Components",                                   new RuleMaterialAction() {Blueprint = true,  Editable = true}},
            {"Components_metal",                             new RuleMaterialAction() {Blueprint = true,  Editable = false}},
            {"EmissiveLights_front",                         new RuleMaterialAction() {Blueprint = true,  Editable = false}},
            {"Glass",                                        new RuleMaterialAction() {Blueprint = true,  Editable = false}},
            {"Grid",                                         new RuleMaterialAction() {Blueprint = true,  Editable = true}},
            {"Interior",                                     new RuleMaterialAction() {Blueprint = false, Editable = false}},
            {"License_Plate",                                new RuleMaterialAction() {Blueprint = true,  Editable = false}},
            {"Rims",                                         new RuleMaterialAction() {Blueprint = false, Editable = false}},
            {"Rims_albedo",                                  new RuleMaterialAction() {Blueprint = false, Editable = false}},
            {"Shadow",                                       new RuleMaterialAction() {Blueprint = false, Editable = false}},
            {"Tires",                                        new RuleMaterialAction() {Blueprint = false, Editable = false}},
            {"collision",                                    new RuleMaterialAction() {Blueprint = false, Editable = false}},
        };



        /// <summary>
        /// A mesh whose rule has Visible false is collected for hiding by OnActivate.
        /// </summary>
        struct RuleMeshAction
        {
            public bool Blueprint;
            public bool Visible;
            public bool Moveable;
        }
        /// <summary>
        /// Keyed by the last segment of the mesh's game object name, also case-sensitive.
        /// </summary>
        Dictionary<string, RuleMeshAction> RulesMesh = new Dictionary<string, RuleMeshAction>
        {
            {"collision",                                  new RuleMeshAction() {Blueprint = false,  Visible = false,  Moveable = false}},
            {"carbody",                                    new RuleMeshAction() {Blueprint = true,   Visible = true,   Moveable = true}},
            {"carpaint",                                   new RuleMeshAction() {Blueprint = true,   Visible = true,   Moveable = true}},
            {"interior",                                   new RuleMeshAction() {Blueprint = false,  Visible = false,  Moveable = false}},
            {"caliperFL",                                  new RuleMeshAction() {Blueprint = false,  Visible = false,  Moveable = false}},
            {"caliperFR",                                  new RuleMeshAction() {Blueprint = false,  Visible = false,  Moveable = false}},
            {"caliperBL",                                  new RuleMeshAction() {Blueprint = false,  Visible = false,  Moveable = false}},
            {"caliperBR",                                  new RuleMeshAction() {Blueprint = false,  Visible = false,  Moveable = false}},
            {"shadow_PIVOT",                               new RuleMeshAction() {Blueprint = false,  Visible = false,  Moveable = false}},
            {"tireFL",                                     new RuleMeshAction() {Blueprint = false,  Visible = false,  Moveable = false}},
            {"tireFR",                                     new RuleMeshAction() {Blueprint = false,  Visible = false,  Moveable = false}},
            {"tireBL",                                     new RuleMeshAction() {Blueprint = false,  Visible = false,  Moveable = false}},
            {"tireBR",                                     new RuleMeshAction() {Blueprint = false,  Visible = false,  Moveable = false}},
        };
        #endregion
        #region private data
        /// <summary>
        /// Holds what OnDeactivate needs to undo OnActivate for one material, plus the four
        /// parameters the setters write to.
        /// </summary>
        struct MaterialState
        {
            public MaterialComponent MAT;
            public string DefaultTechniqueName;
            public bool DefaultDepthWrite;
            public IMaterialParameter PARAM_TEX;
            public IMaterialParameter PARAM_REFLECTION;
            public IMaterialParameter PARAM_ID0;
            public IMaterialParameter PARAM_COLOR;
        }

        /// <summary>
        /// Both lists are filled only between OnActivate and OnDeactivate.
        /// </summary>
        List<MaterialState> MaterialStateList = new List<MaterialState>();
        List<MeshComponent> MeshList = new List<MeshComponent>();

        string pathBlueprint = "3d/Cars/Common_Textures/car_clay.tga";
        Texture textureBlueprintInternal = null;
        Color32 blueprintSelectColorInternal = Color32.Cyan;
        Vector4 blueprintReflectionWeightInternal = new Vector4(0.000f, 0.750f, 1.000f, 1.000f);

        /// <summary>
        /// Eight entries, each (0, 1), by default.
        /// </summary>
        List<Vector2> selectListInternal = Enumerable.Repeat(new Vector2(0, 1), 8).ToList();
        bool hideNonBlueprintInternal = false;

        #endregion
        #region public properties
        [Category("Current Preset Setting")]
        [Ixtarex.Util.Texture]
        public string TextureBlueprint
        {
            get { return pathBlueprint; }
            set
            {
                // The texture reloads only when the path changes, and the new handle is sent to
                // every recorded material.
                if (pathBlueprint != value)
                {
                    // null is stored as an empty path.
                    pathBlueprint = value ?? "";

                    if (textureBlueprintInternal != null)
                    {
                        textureBlueprintInternal.Dispose();
                        textureBlueprintInternal = null;
                    }

                    textureBlueprintInternal = Game.Utils.TextureUtils.LoadTextureFromColorOrPath(pathBlueprint);

                    foreach (var materialstate in MaterialStateList)
                    {
                        materialstate.PARAM_TEX.SetValueTexture(textureBlueprintInternal.Handle);
                    }
                }
            }
        }

        public Color32 BlueprintSelectColor
        {
            get { return blueprintSelectColorInternal; }
            set
            {
                // Equal colors are skipped; a new color is written to every recorded material's
                // color parameter.
                if (!blueprintSelectColorInternal.Equals(value))
                {
                    blueprintSelectColorInternal = value;

                    foreach (var materialstate in MaterialStateList)
                    {
                        materialstate.PARAM_COLOR.SetValue(blueprintSelectColorInternal);
                    }
                }
            }
        }

        public Vector4 BlueprintReflectionWeight
        {
            get { return blueprintReflectionWeightInternal; }
            set
            {
                // The texture is loaded again here after disposing the previous one; the
                // parameters get the new weight and texture handle.
                if (blueprintReflectionWeightInternal != value)
                {
                    blueprintReflectionWeightInternal = value;

                    // recompute texture
                    if (textureBlueprintInternal != null)
                    {
                        textureBlueprintInternal.Dispose();
                        textureBlueprintInternal = null;
                    }

                    textureBlueprintInternal = Game.Utils.TextureUtils.LoadTextureFromColorOrPath(pathBlueprint);
                    foreach (var materialstate in MaterialStateList)
                    {
                        materialstate.PARAM_TEX.SetValueTexture(textureBlueprintInternal.Handle);
                        materialstate.PARAM_REFLECTION.SetValue(blueprintReflectionWeightInternal);
                    }

                }
            }

        }

        public List<Vector2> SelectList
        {
            get { return selectListInternal; }
            set
            {
                // No change check: every assignment sends the array again. The list is kept by
                // reference, so later edits to it reach the shader only on the next assignment or
                // activation.
                selectListInternal = value;
                foreach (var materialstate in MaterialStateList)
                {
                    var valuesinternal = selectListInternal.ToArray();

                    if (hideNonBlueprintInternal)
                    {
                        valuesinternal[0].Y = 0;
                    }

                    materialstate.PARAM_ID0.SetValue(valuesinternal);
                }
            }
        }

        public bool HideNonBlueprint
        {
            get { return hideNonBlueprintInternal; }
            set
            {
                hideNonBlueprintInternal = value;

                // Takes effect at once on meshes collected during activation, and the select array
                // is sent again with or without the first Y zeroed.
                MeshList.ForEach(v => v.Enabled = !hideNonBlueprintInternal);

                foreach (var materialstate in MaterialStateList)
                {
                    var valuesinternal = selectListInternal.ToArray();

                    if (hideNonBlueprintInternal)
                    {
                        valuesinternal[0].Y = 0;
                    }

                    materialstate.PARAM_ID0.SetValue(valuesinternal);
                }
            }
        }
        #endregion

        #region IFastAccess
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            { base.SetFastValueAtLevel(token, level - 1, value); return; }
            switch (token)
            {
            // Tokens 1 to 10 write fields directly, bypassing the setters, so nothing is reloaded
            // or sent to materials; tokens 11 to 15 go through the properties and their side
            // effects.
            case 1: RulesMaterial = (Dictionary<string, RuleMaterialAction>)value; break;
            case 2: RulesMesh = (Dictionary<string, RuleMeshAction>)value; break;
            case 3: MaterialStateList = (List<MaterialState>)value; break;
            case 4: MeshList = (List<MeshComponent>)value; break;
            case 5: pathBlueprint = (string)value; break;
            case 6: textureBlueprintInternal = (Texture)value; break;
            case 7: blueprintSelectColorInternal = (Color32)value; break;
            case 8: blueprintReflectionWeightInternal = (Vector4)value; break;
            case 9: selectListInternal = (List<Vector2>)value; break;
            case 10: hideNonBlueprintInternal = (bool)value; break;
            case 11: TextureBlueprint = (string)value; break;
            case 12: BlueprintSelectColor = (Color32)value; break;
            case 13: BlueprintReflectionWeight = (Vector4)value; break;
            case 14: SelectList = (List<Vector2>)value; break;
            case 15: HideNonBlueprint = (bool)value; break;
            default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }
        object IFastAccess.GetFastValue(int token, int level)
        {
            // A non-zero level refers to a base class that many steps up, so it is lowered by one
            // before handing on.
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
            case 1: return RulesMaterial;
            case 2: return RulesMesh;
            case 3: return MaterialStateList;
            case 4: return MeshList;
            case 5: return pathBlueprint;
            case 6: return textureBlueprintInternal;
            case 7: return blueprintSelectColorInternal;
            case 8: return blueprintReflectionWeightInternal;
            case 9: return selectListInternal;
            case 10: return hideNonBlueprintInternal;
            case 11: return TextureBlueprint;
            case 12: return BlueprintSelectColor;
            case 13: return BlueprintReflectionWeight;
            case 14: return SelectList;
            case 15: return HideNonBlueprint;
            default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }


        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// The map is built on the first call under a type-wide lock. Unknown names go to
        /// Component.GetFastTokenAtLevel one level higher, while a hit carries the level from bit
        /// 24 up, e.g. HideNonBlueprint at level 2 gives 15 | (2 &lt;&lt; 24) = 33554447.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(15)
            {
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "RulesMaterial")] = 1,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "RulesMesh")] = 2,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "MaterialStateList")] = 3,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "MeshList")] = 4,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "pathBlueprint")] = 5,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "textureBlueprintInternal")] = 6,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "blueprintSelectColorInternal")] = 7,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "blueprintReflectionWeightInternal")] = 8,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "selectListInternal")] = 9,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "hideNonBlueprintInternal")] = 10,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "TextureBlueprint")] = 11,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "BlueprintSelectColor")] = 12,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "BlueprintReflectionWeight")] = 13,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "SelectList")] = 14,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.VehicleBlueprintComponent", "HideNonBlueprint")] = 15,
            };
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else token |= (level << 24);
            return token;
        }

        #endregion
    }
}
