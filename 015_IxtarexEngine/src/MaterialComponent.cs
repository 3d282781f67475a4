/*
 * Holds one material, either loaded from an effect file or wrapped from a native handle, and
 * pushes it and a dictionary of named overrides onto mesh providers and onto the matching child
 * materials found in a Collada hierarchy. Values set through the property-provider interface are
 * stored in the dictionary and written to the material. Texture parameters are shown as file names
 * and color-named vectors as Color, with optional sRGB conversion. Render-state settings share the
 * same dictionary under names starting with "!", which route to material fields instead of shader
 * parameters. Work requested before the component is created is deferred through three flags that
 * OnCreate drains. IFastAccess maps each member to a numeric token for reads and writes by token.
 */
using Ixtarex.Aspects;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
namespace Ixtarex.Engine
{
    /// <summary>
    /// Disposing releases the owned material. The editor sees technique parameters as extra
    /// properties next to the declared render-state properties.
    /// </summary>
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Material", false)]
    public class MaterialComponent : Component, IPropertyProvider, IColladaNodeComponent, IDisposable, IFastAccess
    {
        // Used to convert color to gamma space
        public static bool ConvertGammaSpace { get; set; } = true;

        /// <summary>
        /// Name-to-token table shared by every instance. It is built on the first FastAccess call
        /// and never rebuilt.
        /// </summary>
        private static Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Deferral flags. They are set when work is requested while Created is false, and OnCreate
        /// runs the matching step and clears each flag.
        /// </summary>
        private bool applyMaterialOnCreate;
        private bool applyTechniqueOnCreate;
        private bool applyParametersOnCreate;
        /// <summary>
        /// Per-name values: those read lazily from the material and those set by the user. Entries
        /// whose key starts with "!" are render states. The whole dictionary is replayed onto every
        /// newly loaded material and its children.
        /// </summary>
        private Dictionary<string, object> parameters = new Dictionary<string, object>();
        /// <summary>
        /// Index from material name to the providers under the Collada root that use that name. It
        /// is built on first use and cleared when the component is rebound to a node.
        /// </summary>
        private Dictionary<string, List<IMaterialProvider>> meshByMaterials;

        private string fileName;
        private string technique;
        private Material material;
        /// <summary>
        /// When true, ApplyMaterial overrides only the provider slot carrying the material's name.
        /// Once a provider component is added at runtime it becomes false and a null name is passed
        /// instead.
        /// </summary>
        private bool namedOverride = true;
        /// <summary>
        /// Reentrancy guard. It is true only while ApplyMaterial is running, so material-change
        /// events raised by its own overrides are ignored.
        /// </summary>
        private bool updatingMaterials;
        /// <summary>
        /// Provider components on the same object. Once non-null, GetMeshes uses this list instead
        /// of the Collada lookup, even if it becomes empty.
        /// </summary>
        private List<IMaterialProvider> providers;

        [PreserveAttribute]
        public MaterialComponent() { }

        [PreserveAttribute]
        public MaterialComponent(IntPtr handle)
        {
            // Wraps an existing native material instead of loading one from a file.
            this.InitFromHandle(handle);
        }

        /// <summary>
        /// Unsubscribes before disposing so that a late DataChanged cannot call LoadMaterial on a
        /// material being released.
        /// </summary>
        public void Dispose()
        {
            if (this.material != null)
            {
                this.material.DataChanged -= Material_DataChanged;
                this.material.Dispose();
                this.material = null;
            }
        }

        /// <summary>
        /// Releases any previous material the same way Dispose does, then wraps the handle. The
        /// field fileName is assigned directly so the FileName setter, and with it LoadMaterial, is
        /// not triggered.
        /// </summary>
        private void InitFromHandle(IntPtr handle)
        {
            if (this.material != null)
            {
                this.material.DataChanged -= Material_DataChanged;
                this.material.Dispose();
                this.material = null;
            }

            this.material = Material.FromHandle(handle, false);
            this.material.DataChanged += Material_DataChanged;
            this.fileName = material.FileName;
        }

        /// <summary>
        /// Rebinding replaces the material immediately. When the component is already created, the
        /// reload is posted to the world context and runs later. The mesh index is cleared because
        /// the hierarchy may differ. Only the first MaterialComponent on the object reloads every
        /// one of them, so the reload happens once per object rather than once per component.
        /// </summary>
        void IColladaNodeComponent.BindToNode(IntPtr node)
        {
            this.InitFromHandle(node);

            if (this.Created)
                this.World.Context.Post(x =>
                {
                    this.meshByMaterials = null;
                    if (this == this.GameObject.GetComponent<MaterialComponent>())
                        foreach (var child in this.GameObject.GetComponents<MaterialComponent>())
                            child.LoadMaterial();
                }, null);
        }

        #region IPropertyProvider Implementation
        /// <summary>
        /// PropertyProviderChanged signals that the set of properties may have changed (reload or
        /// technique change). ParameterChanged signals that values changed.
        /// </summary>
        public event EventHandler PropertyProviderChanged;
        public event EventHandler ParameterChanged;

        /// <summary>
        /// Only parameters whose name starts with an uppercase letter are exposed. The result is
        /// empty when there is no material or the current technique yields no list.
        /// </summary>
        public IEnumerable<string> GetPropertyNames()
        {
            return this.material?.GetCurrentTechniqueParameters()?.Where(p => char.IsUpper(p[0])) ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// Maps a native parameter type to the type the editor edits. For example, a Vector4 named
        /// "DiffuseColor" yields Color, and a float parameter with array size 4 yields
        /// List&lt;float&gt;. The color checks come before the array check, so an array whose name
        /// contains "color" still reports Color. With no material, type is null, every
        /// IsAssignableFrom test is false, and null is returned.
        /// </summary>
        public Type GetPropertyType(string name)
        {
            var parameter = material?.GetParameter(name);
            var type = parameter?.GetValueType();
            if (typeof(Texture).IsAssignableFrom(type))
            {
                return typeof(string);
            }
            // The name test is a case-insensitive substring match, so "BaseColorScale" and
            // "tintcolor" both qualify.
            if (typeof(Vector3).IsAssignableFrom(type) &&
                name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return typeof(Color);
            }
            if (typeof(Vector4).IsAssignableFrom(type) &&
                name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return typeof(Color);
            }

            if (parameter != null && parameter.GetArraySize() > 1)
            {
                if (type == typeof(float))
                    return typeof(List<float>);
                if (type == typeof(int))
                    return typeof(List<int>);
                if (type == typeof(Vector2))
                    return typeof(List<Vector2>);
                if (type == typeof(Vector3))
                    return typeof(List<Vector3>);
                if (type == typeof(Vector4))
                    return typeof(List<Vector4>);
            }

            return type;
        }

        /// <summary>
        /// Every parameter is placed in the "Parameters" category, followed by at most one more
        /// attribute. That attribute is chosen in the same order as GetPropertyType, so the editor
        /// attribute and the reported type agree.
        /// </summary>
        public IEnumerable<Attribute> GetPropertyAttributes(string name)
        {
            yield return new CategoryAttribute("Parameters");

            var type = material?.GetParameter(name).GetValueType();
            if (typeof(Texture).IsAssignableFrom(type))
            {
                yield return new TextureAttribute();
            }
            else if (typeof(Vector3).IsAssignableFrom(type) &&
                name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                // ColorAttribute receives false for three-component colors and true for
                // four-component ones.
                yield return new ColorAttribute(false);
            }
            else if (typeof(Vector4).IsAssignableFrom(type) &&
                name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                yield return new ColorAttribute(true);
            }
            else if (this.material?.GetParameter(name).GetArraySize() > 1)
            {
                yield return new ListAttribute(false, true, true);
            }
        }

        /// <summary>
        /// Read-through cache. On the first read of a name the material's value is converted and
        /// stored, and later reads return the stored entry without consulting the material again.
        /// Null comes back when the name is neither cached nor present on the material.
        /// </summary>
        public object GetPropertyValue(string name)
        {
            object value;
            if (!this.parameters.TryGetValue(name, out value) &&
                this.material != null && this.material.HasParameter(name))
            {
                value = this.GetParameterValue(name);
                this.parameters.Add(name, value);
            }

            return value;
        }

        /// <summary>
        /// True when PropertyReference resolves no member of that name, so only names that are not
        /// declared members are treated as provided properties.
        /// </summary>
        public bool HasProperty(string name)
        {
            return new PropertyReference(this, name).MemberInfo == null;
        }

        public bool ProvidesAllUnknownProperties() => true;

        /// <summary>
        /// A non-null value is stored and applied. A null value only drops the stored entry and
        /// leaves whatever value the material currently holds.
        /// </summary>
        public void SetPropertyValue(string name, object value)
        {
            if (value != null)
            {
                this.parameters[name] = value;
                this.SetParameterValue(name, value);
            }
            else
            {
                this.parameters.Remove(name);
            }
        }

        /// <summary>
        /// Converts a native value to its editor form. It requires a non-null material. Textures
        /// become their source file name, or null when no texture is bound. Color-named vectors
        /// become Color, with alpha 1 for Vector3. When ConvertGammaSpace is set, ToSrgbGamma is
        /// applied, which ConvertTextureToColorParameter reverses with ToLinearGamma on the way
        /// back.
        /// </summary>
        public object GetParameterValue(string name)
        {
            var parameter = this.material.GetParameter(name);
            var value = parameter.GetValueObject();
            var type = parameter.GetValueType();

            if (typeof(Texture).IsAssignableFrom(type))
            {
                var texture = (Texture)value;
                return texture?.SourceFileName;
            }

            if (typeof(Vector3).IsAssignableFrom(type) &&
                name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                var vector = (Vector3)value;
                return ConvertGammaSpace ? new Color(vector.X, vector.Y, vector.Z, 1).ToSrgbGamma() : new Color(vector.X, vector.Y, vector.Z, 1);
            }

            if (typeof(Vector4).IsAssignableFrom(type) &&
                name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                var vector = (Vector4)value;
                return ConvertGammaSpace ? new Color(vector.X, vector.Y, vector.Z, vector.W).ToSrgbGamma() : new Color(vector.X, vector.Y, vector.Z, vector.W);
            }

            return value;
        }

        /// <summary>
        /// The own material is updated immediately. Child materials are reached through the mesh
        /// lookup, so before creation their update is deferred to OnCreate. After creation they are
        /// updated now and ParameterChanged is raised.
        /// </summary>
        private void SetParameterValue(string name, object value)
        {
            if (this.material != null)
                this.ApplyParameter(this.material, name, value);

            if (!this.Created)
            {
                this.applyParametersOnCreate = true;
            }
            else
            {
                foreach (var child in GetChildMaterials())
                    this.ApplyParameter(child, name, value);

                this.ParameterChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Names starting with "!" set a render-state field and stop. The value is cast directly,
        /// so a wrong type throws InvalidCastException, and an unlisted "!" name is ignored. Other
        /// names go through the material's parameter and are dispatched by its native type.
        /// </summary>
        private void ApplyParameter(Material material, string name, object value)
        {
            if (material == null)
                return;
            if (name.StartsWith("!", StringComparison.Ordinal))
            {
                switch (name)
                {
                    case "!DepthTestEnabled":
                        material.DepthTestEnabled = (bool)value;
                        break;
                    case "!DepthWriteEnabled":
                        material.DepthWriteEnabled = (bool)value;
                        break;
                    case "!CullMode":
                        material.CullMode = (CullMode)value;
                        break;
                    case "!Stencil":
                        material.Stencil = (StencilMode)value;
                        break;
                    case "!Blend":
                        material.BlendMode = (BlendMode)value;
                        break;
                    case "!SortByMaterial":
                        material.UserData.SortByMaterial = (bool)value;
                        break;
                }
                return;
            }

            // Names the material does not define yield an invalid parameter and are skipped
            // without error.
            var parameter = material.GetParameter(name);
            if (parameter.IsValid)
            {
                var type = parameter.GetValueType();
                if (typeof(Texture).IsAssignableFrom(type))
                {
                    this.ConvertColorToTextureParameter(parameter, type, name, value);
                }
                else if (typeof(Vector3).IsAssignableFrom(type) &&
                    name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    this.ConvertTextureToColorParameter(parameter, typeof(Vector3), name, value);
                }
                else if (typeof(Vector4).IsAssignableFrom(type) &&
                    name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    this.ConvertTextureToColorParameter(parameter, typeof(Vector4), name, value);
                }
                else if (type.IsAssignableFrom(value?.GetType()))
                {
                    parameter.SetValueObject(value);
                }
            }
        }

        /// <summary>
        /// A texture parameter accepts a file name, which is bound directly and leaves the cache
        /// untouched. It also accepts a color (Vector3 with alpha 1, Vector4, Color or Color32),
        /// for which Texture.MakeName produces a texture name to bind. Any other value type is
        /// ignored.
        /// </summary>
        private void ConvertColorToTextureParameter(IMaterialParameter parameter, Type type, string name, object value)
        {
            string textureName = null;
            if (value is string asString)
            {
                parameter.SetTexture(asString);
                return;
            }
            else if (value is Vector3 vector3)
            {
                textureName = Texture.MakeName(type, new Color(vector3.X, vector3.Y, vector3.Z, 1), false);
            }
            else if (value is Vector4 vector4)
            {
                textureName = Texture.MakeName(type, new Color(vector4.X, vector4.Y, vector4.Z, vector4.W), false);
            }
            else if (value is Color color)
            {
                textureName = Texture.MakeName(type, color, false);
            }
            else if (value is Color32 color32)
            {
                textureName = Texture.MakeName(type, (Color)color32, false);
            }
            else
            {
                return;
            }

            parameter.SetTexture(textureName);
            // The cache is made to hold the generated name so GetPropertyValue returns a string,
            // matching GetPropertyType. Remove comes before Add because GetPropertyValue may have
            // just inserted an entry, and Add throws on an existing key.
            if (this.GetPropertyValue(name).GetType() != typeof(string) && textureName != null)
            {
                this.parameters.Remove(name);
                this.parameters.Add(name, textureName);
            }
        }

        /// <summary>
        /// Writes a color into a Vector3 or Vector4 parameter, dropping alpha for Vector3. A Color
        /// is converted to linear space first when ConvertGammaSpace is set. A string is scanned
        /// from its first '#', so "tint #FF8000" parses "#FF8000" as hex. Strings without '#',
        /// strings that fail to parse, and other types change nothing.
        /// </summary>
        private void ConvertTextureToColorParameter(IMaterialParameter parameter, Type type, string name, object value)
        {
            if (value is Color color)
            {
                if (MaterialComponent.ConvertGammaSpace)
                    color = color.ToLinearGamma();
                if (type == typeof(Vector3))
                {
                    parameter.SetValue(new Vector3(color.R, color.G, color.B));
                }
                else if (type == typeof(Vector4))
                {
                    parameter.SetValue(new Vector4(color.R, color.G, color.B, color.A));
                }
            }
            else if (value is string asString)
            {
                if (asString.IndexOf('#') is int start && start != -1 && Color32.TryParseHex(asString.Substring(start), out var color32))
                {
                    var c = color32.ToColor();
                    if (MaterialComponent.ConvertGammaSpace)
                        c = c.ToLinearGamma();
                    if (type == typeof(Vector3))
                    {
                        // A cached entry of another type, such as the string just set, is dropped
                        // so the next GetPropertyValue re-reads the material and returns its
                        // converted color.
                        if (this.GetPropertyValue(name).GetType() != type)
                        {
                            this.parameters.Remove(name);
                        }
                        parameter.SetValue(new Vector3(c.R, c.G, c.B));
                    }
                    else if (type == typeof(Vector4))
                    {
                        if (this.GetPropertyValue(name).GetType() != type)
                        {
                            this.parameters.Remove(name);
                        }
                        parameter.SetValue(new Vector4(c.R, c.G, c.B, c.A));
                    }
                }
            }
        }

        /// <summary>
        /// Replays every stored value onto the own material first, then onto each child material.
        /// </summary>
        private void ApplyParameters()
        {
            this.ApplyParameters(this.material);
            foreach (var child in GetChildMaterials())
                this.ApplyParameters(child);
        }

        private void ApplyParameters(Material material)
        {
            // Iterates over a copy because ApplyParameter's converters can remove and add entries
            // in parameters during the loop.
            foreach (var kv in parameters.ToList())
            {
                ApplyParameter(material, kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Acts only when a technique was set explicitly and a material exists. The same interned
        /// string is assigned to the own material and to every non-null child material.
        /// </summary>
        private void ApplyTechnique()
        {
            if (this.technique != null && this.material != null)
            {
                var str = MoreReflection.Intern(this.technique);
                this.material.CurrentTechnique = str;
                foreach (var child in GetChildMaterials())
                {
                    if (child != null)
                        child.CurrentTechnique = str;
                }
            }
        }

        /// <summary>
        /// Loads from fileName when it is non-blank and exists, copying the previous material's
        /// state into the new one. Otherwise a yellow diagnostic material is created, and it is not
        /// subscribed to DataChanged. Afterwards the material is reapplied to meshes, technique and
        /// parameters, or the three deferral flags are set. Both change events are raised in every
        /// case.
        /// </summary>
        private void LoadMaterial()
        {
            var oldMaterial = this.material;

            if (!String.IsNullOrWhiteSpace(fileName) && TalrolinStream.Exists(fileName))
            {
                this.material = Material.FromFile(this.fileName);
                if (this.material != null)
                {
                    this.material.DataChanged += Material_DataChanged;

                    if (oldMaterial != null)
                        this.material.CopyFrom(oldMaterial);
                }
            }
            else
            {
                this.material = Material.CreateDiagnostic(Color32.Yellow, false);
            }

            if (oldMaterial != null)
            {
                // Keeping the old name keeps ApplyMaterial and the child lookup targeting the same
                // named slot on the meshes. The old material is unsubscribed before disposal so
                // its events no longer trigger reloads.
                this.material.Name = oldMaterial.Name;
                oldMaterial.DataChanged -= Material_DataChanged;
                oldMaterial.Dispose();
                oldMaterial = null;
            }

            if (this.Created)
            {
                this.ApplyMaterial();
                this.ApplyTechnique();
                this.ApplyParameters();
            }
            else
            {
                this.applyMaterialOnCreate = true;
                this.applyTechniqueOnCreate = true;
                this.applyParametersOnCreate = true;
            }

            this.PropertyProviderChanged?.Invoke(this, EventArgs.Empty);
            this.ParameterChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Collects provider components already on the object and listens for their material
        /// changes. Outside a Collada hierarchy, later component additions and removals are tracked
        /// too. The deferred steps then run in the order material, technique, parameters, so meshes
        /// hold the material before the technique and the values are pushed.
        /// </summary>
        protected override void OnCreate()
        {
            if (this.GameObject.Components.OfType<IMaterialProvider>().Any())
            {
                this.providers = this.GameObject.Components.OfType<IMaterialProvider>().ToList();
                if (this.providers != null)
                {
                    foreach (var provider in this.providers)
                        provider.OnMaterialsChanged += this.Provider_OnMaterialsChanged;
                }
            }

            // Component tracking is set up only when ColladaRoot is null. With a Collada root,
            // meshes are located through GetColladaMeshes instead.
            if (this.ColladaRoot == null)
            {
                this.GameObject.ComponentAdded += GameObject_ComponentAdded;
                this.GameObject.ComponentRemoved += GameObject_ComponentRemoved;
            }

            if (this.applyMaterialOnCreate)
            {
                this.ApplyMaterial();
                this.applyMaterialOnCreate = false;
            }

            if (this.applyTechniqueOnCreate)
            {
                this.ApplyTechnique();
                this.applyTechniqueOnCreate = false;
            }

            if (this.applyParametersOnCreate)
            {
                this.ApplyParameters();
                this.applyParametersOnCreate = false;
            }
        }

        /// <summary>
        /// Detaches every handler added in OnCreate and in GameObject_ComponentAdded. The material
        /// itself is released by Dispose, not here.
        /// </summary>
        protected override void OnDestroy()
        {
            this.GameObject.ComponentAdded -= GameObject_ComponentAdded;
            this.GameObject.ComponentRemoved -= GameObject_ComponentRemoved;

            if (this.providers != null)
            {
                foreach (var provider in this.providers)
                    provider.OnMaterialsChanged -= this.Provider_OnMaterialsChanged;
            }
        }

        /// <summary>
        /// A provider added after creation switches to unnamed overrides for the rest of the
        /// component's life. It is appended to providers, creating the list if needed, and receives
        /// the material at once.
        /// </summary>
        private void GameObject_ComponentAdded(object sender, ComponentListItemArgs e)
        {
            if (e.Component is IMaterialProvider attachment)
            {
                this.namedOverride = false;
                
                if (this.providers == null)
                    this.providers = new List<IMaterialProvider>();
                
                this.providers.Add(attachment);
                attachment.OnMaterialsChanged += this.Provider_OnMaterialsChanged;
                this.ApplyMaterial();
            }
        }

        /// <summary>
        /// Reapplies the material when a provider reports that its materials changed, so an outside
        /// change is overridden again. Changes caused by ApplyMaterial itself are ignored.
        /// </summary>
        private void Provider_OnMaterialsChanged(object sender, EventArgs e)
        {
            if (!this.updatingMaterials)
                this.ApplyMaterial();
        }

        /// <summary>
        /// The list is kept even when it becomes empty, so GetMeshes keeps returning it rather than
        /// falling back to the Collada lookup.
        /// </summary>
        private void GameObject_ComponentRemoved(object sender, ComponentListItemArgs e)
        {
            if (e.Component is IMaterialProvider attachment)
            {
                if (this.providers != null)
                {
                    attachment.OnMaterialsChanged -= this.Provider_OnMaterialsChanged;
                    this.providers.Remove(attachment);
                }
            }
        }
        #endregion

        /// <summary>
        /// Any change reported by the native material triggers a full reload, including reapplying
        /// the technique and parameters.
        /// </summary>
        private void Material_DataChanged()
        {
            this.LoadMaterial();
        }

        /// <summary>
        /// Registers the material with the Collada root, if any, then hands it to each mesh. The
        /// first non-null mesh receives the instance itself, and every later one receives its own
        /// clone. For three meshes, the first gets the material and the other two get separate
        /// clones. Each clone is disposed when its using block ends, right after OverrideMaterial
        /// returns. The finally block clears the guard even if an override throws.
        /// </summary>
        private void ApplyMaterial()
        {
            this.updatingMaterials = true;

            try
            {
                if (this.material != null)
                {
                    var r = this.ColladaRoot;
                    var name = this.namedOverride ? this.material.Name : null;
                    r?.SetColladaMaterial(name, this.material);

                    var first = true;
                    foreach (var provider in this.GetMeshes())
                    {
                        if (provider != null)
                        {
                            if (first)
                            {
                                provider.OverrideMaterial(name, this.material, false);
                                first = false;
                            }
                            else
                            {
                                using (var mat = this.material.Clone())
                                {
                                    if (mat != null)
                                    {
                                        provider.OverrideMaterial(name, mat, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                this.updatingMaterials = false;
            }
        }


        /// <summary>
        /// Looks at most one level up. The object itself wins if it is a Collada root, then its
        /// parent if that is one. Otherwise the result is null. A grandchild of a root therefore
        /// gets null.
        /// </summary>
        private GameObject ColladaRoot
        {
            get
            {
                var go = this.GameObject;
                if (go.Parent != null)
                {
                    if (!go.IsColladaRoot())
                    {
                        if (!go.Parent.IsColladaRoot())
                        {
                            return null;
                        }
                        else
                        {
                            return go.Parent;
                        }
                    }
                    else
                    {
                        return go;
                    }
                }
                else
                {
                    if (!go.IsColladaRoot())
                    {
                        return null;
                    }
                    else
                    {
                        return go;
                    }
                }
            }   
        }

        /// <summary>
        /// Builds the name index on first call. It walks the root's descendants whose declaring
        /// template root equals the root template's last base and collects their providers. Each
        /// provider is listed under every material name it carries, so a mesh with two materials
        /// appears in two lists. Unknown names and a missing root yield an empty sequence.
        /// </summary>
        private IEnumerable<IMaterialProvider> GetColladaMeshes(string name)
        {
            var root = this.ColladaRoot;
            if (root != null)
            {
                if (this.meshByMaterials == null)
                {
                    this.meshByMaterials = new Dictionary<string, List<IMaterialProvider>>();
                    var declaringCollada = root.Template.LastBase();
                    foreach (var mesh in root.EnumerateRecursively(o => o.Template != null && o.GetDeclaringTemplate().Root == declaringCollada)
                        .SelectMany(o => o.Components.OfType<IMaterialProvider>()))
                    {
                        foreach (var material in mesh.Materials)
                        {
                            var materialName = material.Name;
                            if (!this.meshByMaterials.TryGetValue(materialName, out var list))
                            {
                                list = this.meshByMaterials[materialName] = new List<IMaterialProvider>();
                            }

                            list.Add(mesh);
                        }
                    }

                    // The lists are final once built, so spare capacity is released.
                    this.meshByMaterials.Values.ForEach(l => l.TrimExcess());
                }

                if (this.meshByMaterials.TryGetValue(name, out var meshes))
                {
                    return meshes;
                }
            }

            return Enumerable.Empty<IMaterialProvider>();
        }

        /// <summary>
        /// Always asks the first MaterialComponent on the object, so all components on that object
        /// share one index. Requires a non-null material.
        /// </summary>
        private IEnumerable<IMaterialProvider> GetMaterialColladaMeshes()
        {
            var materialName = this.material.Name;
            var component = this.GameObject.GetComponent<MaterialComponent>();
            return component.GetColladaMeshes(materialName);
        }

        /// <summary>
        /// Prefers the explicit provider list whenever it exists, even if empty. Only without one
        /// are meshes looked up by material name under the Collada root.
        /// </summary>
        public IEnumerable<IMaterialProvider> GetMeshes()
        {
            if (this.providers != null)
                return this.providers;

            return this.GetMaterialColladaMeshes();
        }

        /// <summary>
        /// Matches by native handle, so a separate wrapper of the same native material counts as a
        /// child.
        /// </summary>
        public bool IsMaterialChild(Material mat) => GetChildMaterials().Any(m=>m.Handle == mat.Handle);

        /// <summary>
        /// Collects, from the meshes that share this material's name, every material carrying that
        /// name. The query is lazy and runs again on each enumeration.
        /// </summary>
        private IEnumerable<Material> GetChildMaterials()
        {
            if (this.material != null)
            {
                var materialName = this.material.Name;
                var meshes = GetMaterialColladaMeshes();
                return meshes.SelectMany(mesh => mesh.Materials.Where(mat => mat.Name == materialName));
            }

            return Enumerable.Empty<Material>();
        }

        /// <summary>
        /// Reloads only when the value actually changes. Assigning the current path does nothing,
        /// even if the file has changed on disk.
        /// </summary>
        [FileName("Effect Library", "*.bdae", MustExist = true, AuthorizeAllFiles = false)]
        public string FileName
        {
            get
            {
                return this.fileName;
            }

            set
            {
                if (this.fileName != value)
                {
                    this.fileName = value;
                    this.LoadMaterial();
                }
            }
        }

        [Choice(nameof(TechniqueNames))]
        public string Technique
        {
            get
            {
                // With no explicit choice, the material's current technique is reported.
                return this.technique ?? this.material?.CurrentTechnique;
            }

            set
            {
                // Either mismatch triggers the setter, so assigning the same name reapplies it
                // after a reload left the material on another technique. PropertyProviderChanged
                // is raised because GetPropertyNames depends on the current technique.
                if (this.technique != value ||
                    this.material?.CurrentTechnique != value)
                {
                    this.technique = value;
                    if (this.Created)
                        this.ApplyTechnique();
                    else
                        this.applyTechniqueOnCreate = true;
                    this.PropertyProviderChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Render-state properties share one pattern. The getter reads the live material when there
        /// is one, otherwise the stored override or a default. The setter stores the value under a
        /// "!" key, so ApplyParameters replays it after every reload, and applies it through
        /// SetParameterValue.
        /// </summary>
        [Category("Render States")]
        public CullMode CullMode
        {
            get
            {
                if (this.material == null)
                    return this.GetSafeValue<CullMode>("!CullMode", CullMode.CullNothing);
                else
                    return this.material.CullMode;
            }

            set
            {
                this.parameters["!CullMode"] = value;
                this.SetParameterValue("!CullMode", value);
            }
        }

        /// <summary>
        /// Only controls, through VisibleIf, whether the depth, stencil and blend properties are
        /// shown. It has no effect on the material.
        /// </summary>
        [TemplateIgnore(true)]
        [Category("Render States")]
        public bool Advanced { get; set; }

        [VisibleIf(nameof(Advanced))]
        [Category("Render States")]
        public bool DepthTestEnabled
        {
            get
            {
                if (this.material == null)
                    return this.GetSafeValue<bool>("!DepthTestEnabled", false);
                else
                    return this.material.DepthTestEnabled;
            }

            set
            {
                this.parameters["!DepthTestEnabled"] = value;
                this.SetParameterValue("!DepthTestEnabled", value);
            }
        }

        [VisibleIf(nameof(Advanced))]
        [Category("Render States")]
        public bool DepthWriteEnabled
        {
            get
            {
                if (this.material == null)
                    return this.GetSafeValue<bool>("!DepthWriteEnabled", false);
                else
                    return this.material.DepthWriteEnabled;
            }

            set
            {
                this.parameters["!DepthWriteEnabled"] = value;
                this.SetParameterValue("!DepthWriteEnabled", value);
            }
        }

        [VisibleIf(nameof(Advanced))]
        [Category("Render States")]
        public StencilMode Stencil
        {
            get
            {
                if (this.material == null)
                    return this.GetSafeValue<StencilMode>("!Stencil", StencilMode.Default);
                else
                    return this.material.Stencil;
            }

            set
            {
                this.parameters["!Stencil"] = value;
                this.SetParameterValue("!Stencil", value);
            }
        }

        [VisibleIf(nameof(Advanced))]
        [Category("Render States")]
        public BlendMode Blend
        {
            get
            {
                if (this.material == null)
                    return this.GetSafeValue<BlendMode>("!Blend", BlendMode.Opaque);
                else
                    return this.material.BlendMode;
            }

            set
            {
                this.parameters["!Blend"] = value;
                this.SetParameterValue("!Blend", value);
            }
        }

        [Category("Transparent Batching Optimization")]
        public bool SortByMaterial
        {
            get
            {
                if (this.material == null)
                    return this.GetSafeValue<bool>("!SortByMaterial", false);
                else
                    return this.material.UserData.SortByMaterial;
            }

            set
            {
                this.parameters["!SortByMaterial"] = value;
                this.SetParameterValue("!SortByMaterial", value);
            }
        }

        /// <summary>
        /// Returns the stored override cast to T, or the default when none is stored. A stored
        /// value of another type makes the cast throw.
        /// </summary>
        private T GetSafeValue<T>(string name, T defaultValue)
        {
            if (parameters.TryGetValue(name, out var value))
                return (T)value;
            return defaultValue;
        }

        /// <summary>
        /// The instance is replaced and the old one disposed on each reload, so an outside
        /// reference can outlive the material it points to.
        /// </summary>
        public Material Material => this.material;

        #region Internal UI Lists
        /// <summary>
        /// Maps each technique name to itself for the Choice list of Technique. The result is empty
        /// without a material.
        /// </summary>
        private Dictionary<string, string> TechniqueNames => this.material?.Techniques.ToDictionary(t => t) ?? new Dictionary<string, string>();
        #endregion

        #region IFastAccess

        /// <summary>
        /// Synchronized, so concurrent first calls build the static table only once. A known member
        /// returns its token 1–25 with the level in bits 24 and up. For example, "technique" at
        /// level 2 gives 8 | (2 &lt;&lt; 24) = 33554440. An unknown member is resolved by the base
        /// class at level + 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int FastAccess(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<Ixtarex.Aspects.FastTokenKey, int>(25)
                {                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "applyMaterialOnCreate"), 1},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "applyTechniqueOnCreate"), 2},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "applyParametersOnCreate"), 3},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "meshByMaterials"), 4},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "fileName"), 5},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "PropertyProviderChanged"), 6},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "ParameterChanged"), 7},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "technique"), 8},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "material"), 9},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "parameters"), 10},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "namedOverride"), 11},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "updatingMaterials"), 12},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "providers"), 13},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "ColladaRoot"), 14},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "FileName"), 15},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "Technique"), 16},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "CullMode"), 17},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "Advanced"), 18},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "DepthTestEnabled"), 19},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "DepthWriteEnabled"), 20},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "Stencil"), 21},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "Blend"), 22},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "SortByMaterial"), 23},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "Material"), 24},
                    {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "TechniqueNames"), 25}                };
            }
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
            {
                token = Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
            }
            else
            {
                token |= level << 24;
            }
            return token;
        }

        /// <summary>
        /// A level above zero is passed to the base class with the level reduced by one. Tokens 14,
        /// 24 and 25 are read-only and ignored. Tokens 1–13 write fields directly, with no reload,
        /// event subscription or apply step. Tokens 15–23 go through the property setters and
        /// trigger their full behavior. Any other token throws FastAccessException.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level > 0)
            {
                SetFastValueAtLevel(token, --level, value);
            }
            else
            {
                switch (token)
                {
                    case 14:
                    case 24:
                    case 25:
                        break;
                    case 1:
                        this.applyMaterialOnCreate = (bool)value;
                        break;
                    case 2:
                        this.applyTechniqueOnCreate = (bool)value;
                        break;
                    case 3:
                        this.applyParametersOnCreate = (bool)value;
                        break;
                    case 4:
                        this.meshByMaterials = (Dictionary<string, List<IMaterialProvider>>)value;
                        break;
                    case 5:
                        this.fileName = (string)value;
                        break;
                    case 6:
                        this.PropertyProviderChanged = (EventHandler)value;
                        break;
                    case 7:
                        this.ParameterChanged = (EventHandler)value;
                        break;
                    case 8:
                        this.technique = (string)value;
                        break;
                    case 9:
                        this.material = (Material)value;
                        break;
                    case 10:
                        this.parameters = (Dictionary<string, object>)value;
                        break;
                    case 11:
                        this.namedOverride = (bool)value;
                        break;
                    case 12:
                        this.updatingMaterials = (bool)value;
                        break;
                    case 13:
                        this.providers = (List<IMaterialProvider>)value;
                        break;
                    case 15:
                        this.FileName = (string)value;
                        break;
                    case 16:
                        this.Technique = (string)value;
                        break;
                    case 17:
                        this.CullMode = (CullMode)value;
                        break;
                    case 18:
                        this.Advanced = (bool)value;
                        break;
                    case 19:
                        this.DepthTestEnabled = (bool)value;
                        break;
                    case 20:
                        this.DepthWriteEnabled = (bool)value;
                        break;
                    case 21:
                        this.Stencil = (StencilMode)value;
                        break;
                    case 22:
                        this.Blend = (BlendMode)value;
                        break;
                    case 23:
                        this.SortByMaterial = (bool)value;
                        break;
                    default:
                        throw new FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// Uses the same token scheme as SetFastValue, but all 25 tokens are readable. Tokens 14,
        /// 24 and 25 return values computed by their properties.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level > 0)
            {
                return GetFastValueAtLevel(token, --level);
            }            
            switch (token)
            {
                case 1:
                    return this.applyMaterialOnCreate;
                case 2:
                    return this.applyTechniqueOnCreate;
                case 3:
                    return this.applyParametersOnCreate;
                case 4:
                    return this.meshByMaterials;
                case 5:
                    return this.fileName;
                case 6:
                    return this.PropertyProviderChanged;
                case 7:
                    return this.ParameterChanged;
                case 8:
                    return this.technique;
                case 9:
                    return this.material;
                case 10:
                    return this.parameters;
                case 11:
                    return this.namedOverride;
                case 12:
                    return this.updatingMaterials;
                case 13:
                    return this.providers;
                case 14:
                    return this.ColladaRoot;
                case 15:
                    return this.FileName;
                case 16:
                    return this.Technique;
                case 17:
                    return this.CullMode;
                case 18:
                    return this.Advanced;
                case 19:
                    return this.DepthTestEnabled;
                case 20:
                    return this.DepthWriteEnabled;
                case 21:
                    return this.Stencil;
                case 22:
                    return this.Blend;
                case 23:
                    return this.SortByMaterial;
                case 24:
                    return this.Material;
                case 25:
                    return this.TechniqueNames;
                default:
                    throw new FastAccessException(token);
            }
        }
        #endregion
    }
}
