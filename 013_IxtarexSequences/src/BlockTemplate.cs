/*
 * Describes one preconfigured block: which block type to build, which property values to preset on
 * it, and how it is presented. CreateBlock asks the factory registered under BlockName for a new
 * block and then writes InitializationList onto it. The category, visibility and display name come
 * from the SequenceBlockAttribute on that block type. Each call looks the factory up again by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Util;

namespace Ixtarex.Sequences
{
    public class BlockTemplate
    {
        public BlockTemplate(String templateName, String blockname, Dictionary<string, string> initializationList, String filePath = null)
        {
            TemplateName = templateName;
            BlockName = blockname;

            InitializationList = initializationList;
            FilePath = filePath;
        }

        /// <summary>
        /// Looked up again on every read, so it reflects whatever factory is currently registered
        /// under BlockName.
        /// </summary>
        public BlockFactory Factory
        {
            get { return BlockFactory.FromName(BlockName); }
        }

        public String TemplateName { get; private set; }
        public String BlockName { get; private set; }
        public Dictionary<string, string> InitializationList { get; private set; }
        public string FilePath { get; private set; }

        public Block CreateBlock()
        {
            // The properties are applied after creation, so a block's defaults from its
            // constructor are overwritten only for the keys listed in the template.
            var block = BlockFactory.FromName(BlockName).CreateBlock();
            InitBlockProperties(block);
            return block;
        }

        public String GetCategory()
        {
            // Inherited attributes count too (the true argument). With no attribute, or one
            // without a category, the result is the empty string.
            var att = (SequenceBlockAttribute)BlockFactory.FromName(BlockName).BlockType.GetCustomAttributes(typeof(SequenceBlockAttribute), true).FirstOrDefault();
            if (att != null && att.Category != null)
                return att.Category;
            return "";
        }

        public Boolean GetVisibility()
        {
            var att = (SequenceBlockAttribute)BlockFactory.FromName(BlockName).BlockType.GetCustomAttributes(typeof(SequenceBlockAttribute), true).FirstOrDefault();
            // A block type with no SequenceBlockAttribute is treated as visible.
            return att == null || att.Visible;
        }

        public String GetCustomName()
        {
            var att = (SequenceBlockAttribute)BlockFactory.FromName(BlockName).BlockType.GetCustomAttributes(typeof(SequenceBlockAttribute), true).FirstOrDefault();
            if (att != null && att.Name != null)
                return att.Name;
            return "";
        }

        /// <summary>
        /// A null list leaves every property at its default. Keys with no matching property name
        /// are skipped silently.
        /// </summary>
        private void InitBlockProperties(Block block)
        {
            if (InitializationList == null)
                return;

            var properties = block.Properties;
            // Change notifications are off while the values are written, so the block is not asked
            // to react to each preset value one at a time.
            block.DisableOnChangeEvent = true;
            foreach (var pair in InitializationList)
            {
                SequenceProperty prop;
                if (block.PropertiesByName.TryGetValue(pair.Key, out prop))
                {
                    // The text is parsed into the property's own type, e.g. "2.5" for a float
                    // property becomes 2.5f.
                    prop.ImmediateValue = SequenceProperty.ParseAs(prop.PropertyType, pair.Value);
                }
            }
            block.DisableOnChangeEvent = false;
        }
    }
}
