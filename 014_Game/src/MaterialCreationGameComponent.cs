using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Templates;
using System.IO;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Game
{
    /// <summary>
    /// Creates and manage Grease-specific material callbacks for objects
    /// </summary>
    [Component("Util/MaterialCreation")]
    class MaterialCreationGameComponent : Component
    {
        #region Properties

        /// <summary>
        /// Setting the list after creation rebuilds both lookups at once, so they always match it;
        /// before creation OnCreate builds them instead.
        /// </summary>
        public List<MaterialCreationRule> MaterialCreationRuleList
        {
            get => MaterialCreationRuleList_Internal;
            set
            {
                MaterialCreationRuleList_Internal = value;
                if (Created)
                {
                    // The cast holds because Enumerable.ToLookup returns a Lookup instance.
                    MaterialCreationRuleConditionLookup   = (Lookup<string, string>)MaterialCreationRuleList_Internal.ToLookup(k => k.MaterialNameCondition, k => k.FileNameCondition);
                    // ToDictionary throws on two rules sharing the same file and material
                    // condition, so each pair must be unique.
                    MaterialCreationRuleMap               = MaterialCreationRuleList_Internal.ToDictionary(k => new Tuple<string, string>(k.FileNameCondition, k.MaterialNameCondition), k => new Tuple<string, string, string>(k.DefaultShader, k.DefaultTechnique, k.DefaultSampler));
                }
            }
        }
        
        private List<MaterialCreationRule>                              MaterialCreationRuleList_Internal   = new List<MaterialCreationRule>();
        private Dictionary<Tuple<string, string>, Tuple<string, string, string>>
                                                                        MaterialCreationRuleMap             = null;
        private Lookup<string, string>                                  MaterialCreationRuleConditionLookup = null;

        /// <summary>
        /// Not read anywhere in this component.
        /// </summary>
        public NameValueCollection MaterialCreationRuleKey = new NameValueCollection();

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public MaterialCreationGameComponent() : base()
        {
            SetName("MaterialCreation");
            // With no renderer in headless mode, Collada materials are left to the reader's own
            // handling.
            if (World.Headless == false)
                ColladaTemplateReader.ReadMaterial = CreateGreaseMaterial;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            // Rules added before creation only take effect here, so lookups are null until
            // OnCreate runs.
            MaterialCreationRuleConditionLookup = (Lookup<string, string>)MaterialCreationRuleList_Internal.ToLookup(k => k.MaterialNameCondition, k => k.FileNameCondition);
            MaterialCreationRuleMap             = MaterialCreationRuleList_Internal.ToDictionary(k => new Tuple<string, string>(k.FileNameCondition, k.MaterialNameCondition), k => new Tuple<string, string, string>(k.DefaultShader, k.DefaultTechnique, k.DefaultSampler));            
        }

        #endregion // Methods

        /// <summary>
        /// A grease shader material creating function (called from ColladaTemplateReader)
        /// </summary>
        private TObject CreateGreaseMaterial(ColladaMaterial material)
        {
            // IMPORTANT; we do not create a shader material for non-default maya material
            if (material.IsDefault == false)
                return null;

            // Only the file name without folder or extension is matched, e.g.
            // "art/cars/car_red.dae" gives "car_red".
            string MatName = material.Name;
            string SourceName = material.SourceName;
            string fileNameRaw = System.IO.Path.GetFileNameWithoutExtension(SourceName);

            return CreateDefault(material.BaseColor, MatName, fileNameRaw);
        }

        private TObject CreateDefault(string diffuseTexture, string MatName, string SourceName)
        {
            // The material is returned even when no rule matches, with only its name and
            // SourceName set.
            TObject default_material = new TObject(new TName("default", TNameType.Property));
            default_material.SourceName = SourceName + " : " + MatName;

            // An ILookup returns an empty sequence for an unknown key, never null, so this block
            // always runs once lookups exist.
            IEnumerable<string> FileNameRules = MaterialCreationRuleConditionLookup[MatName];
            if (FileNameRules != null)
            {
                // Used when no file condition matches; a rule with file and material condition
                // "DEFAULT" must exist, or the indexer below throws KeyNotFoundException.
                Tuple<string, string> key = new Tuple<string, string> ("DEFAULT", "DEFAULT");
                foreach (var subkey in FileNameRules)
                {
                    // The first matching condition in rule-list order wins, so more specific
                    // substrings must come earlier. An empty condition matches every file.
                    if (SourceName.Contains(subkey))
                    {
                        key = new Tuple<string, string> (subkey, MatName);
                        break;
                    }
                }

                Tuple<string, string, string> rules = MaterialCreationRuleMap[key];
                // Empty strings mean "leave unset", which is the rule defaults.
                if ((rules.Item1 != null) && (rules.Item1 != ""))
                {
                    default_material.Add(new TValue(TName.PropertyName("FileName"), rules.Item1));
                }
                if ((rules.Item2 != null) && (rules.Item2 != ""))
                {
                    default_material.Add(new TValue(TName.PropertyName("Technique"), rules.Item2));
                }
                // The sampler is the property name itself, and it is only written when the mesh
                // has a base-colour texture.
                if ((rules.Item3 != null) && (rules.Item3 != "") && (string.IsNullOrEmpty(diffuseTexture)==false))
                {
                    default_material.Add(new TValue(TName.PropertyName(rules.Item3), diffuseTexture));
                }
            }

            return default_material;
        }

        /// <summary>
        /// Specifies a POD entity that stores a rule for assigning material to mesh
        /// </summary>
        [FastAccess]
        public class MaterialCreationRule
        {
            /// <summary>
            /// Text that the mesh's file name must contain for this rule to apply
            /// </summary>
            public string FileNameCondition { get; set; } = "";

            /// <summary>
            /// Name of the material this rule applies to
            /// </summary>
            public string MaterialNameCondition { get; set; } = "";

            /// <summary>
            /// Which shader does this material use - this is the value written to the property 'FileName'
            /// </summary>
            public string DefaultShader { get; set; } = "";

            /// <summary>
            /// Which technique does this material use - this is the value written to the property 'Technique'
            /// </summary>
            public string DefaultTechnique { get; set; } = "";

            /// <summary>
            /// Name of the property that receives the diffuse texture of the material.
            /// </summary>
            public string DefaultSampler { get; set; } = "";
        }
    }
}
