namespace Ixtarex.Engine
{
	using System.Collections.Generic;
	using Ixtarex;
	using Ixtarex.Aspects;

	using Ixtarex.Templates;
    /// <summary>
    /// Used to inject templates into collada models at import (compile) time
    /// </summary>
    [Component("Graphics", filterable: true)]
    public class ColladaSettingsComponent : Component, IFastAccess
    {
        public List<ColladaTemplateRule> TemplateRules { get; set; } = new List<ColladaTemplateRule>();

        /// <summary>
        /// Go through each of our template rules to see if the node will match with the name pattern of our template rule
        /// </summary>
        /// <param name="obj">The current model root object</param>
        /// <param name="node">A node in the model, which should match one of the template rules</param>
        public void ProcessNode(TObject obj, ColladaDatabaseNode node)
        {
            foreach (ColladaTemplateRule rule in TemplateRules)
            {
                // Every matching rule contributes, so a node matched by several rules gets each of
                // their templates appended, in list order.
                if (rule.Matches(node))
                {
                    // Got a match, now go through each of the nodes in that file,
                    //  make a copy of them, and append them to the model object

                    TObject templateObj;
                    // The template file is loaded again for every match; nothing is cached between
                    // nodes.
                    templateObj = TObject.FromFile(rule.TemplateFileName, null) as TObject;

                    IEnumerable<TNode> nodesInFile = templateObj.Nodes();
                    foreach (TNode newNode in nodesInFile)
                    {
                        // Copies are added so the loaded template nodes are never shared with the
                        // model.
                        obj.Add(newNode.Copy());
                    }
                }
            }
        }
    }
    public class ColladaTemplateRule
    {
        [Ixtarex.Util.FileName("All", "*.tx")]
        public string TemplateFileName { get; set; }
        public string NamePattern { get; set; }

        System.Text.RegularExpressions.Regex nameRegEx;

        public bool Matches(ColladaDatabaseNode node)
        {
            // Always fail if we don't have a name pattern, which would prevent templating altogether

            if (string.IsNullOrEmpty(NamePattern))
                return false;

            // The regex is built from NamePattern once and kept, so changing NamePattern after the
            // first match has no effect on this rule.
            if (nameRegEx == null)
            {
                nameRegEx = Util.MoreReflection.CreateRegexNewInstance(NamePattern);
            }

            // Matches scans the whole name for any occurrence, so a pattern without anchors
            // matches substrings too.
            if (nameRegEx.Matches(node.Name).Count == 0)
            {
                return false;
            }

            return true;
        }
    }
}
