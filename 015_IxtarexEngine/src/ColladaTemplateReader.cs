/*
 * Builds a template tree from a Collada scene file, which is parsed once in the constructor and
 * turned into TObjects only on the first ReadDefaultTemplate call, then cached. The root is named
 * "default", and each top-level scene node becomes one of its children, except material
 * components, which are grouped under a "Materials" child. ReadObject chooses per node: game
 * objects recurse into their children, while every other node becomes a leaf component template.
 * Every node created is marked with a ColladaUID annotation taken from the scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public class ColladaTemplateReader : TemplateReader
	{
		/// <summary>
		/// Null when there is no running application or game definition; when set, it gets a final
		/// pass over each game object node.
		/// </summary>
		private ColladaSettingsComponent colladaSettingsComponent;

		private ColladaDatabase collada;
		private TObject template;
		private string sourceName;

		/// <summary>
		/// Used to build material templates only when readMaterial is null, since readMaterial
		/// takes priority in ReadComponentNode.
		/// </summary>
		public static IDefaultMaterialProvider DefaultMaterial;

		[Obsolete("Use DefaultMaterial instead.")]
		public static Func<ColladaMaterial, TObject> ReadMaterial
		{
			get => readMaterial;
			set => readMaterial = value;
		}
		public static Func<ColladaMaterial, TObject> readMaterial;

		[Preserve]
		public ColladaTemplateReader(string fileName, List<string> excludeLayers)
		{
			// Fails with the file name before any parsing is attempted.
			if (!TalrolinStream.Exists(fileName))
			{
				throw new FileNotFoundException(fileName);
			}
			collada = ColladaDatabase.FromFile(fileName, null);
			sourceName = fileName;
			GameApplication app = GameApplication.Instance;
			colladaSettingsComponent = app != null && app.GameDefinition != null ? app.GameDefinition.GetComponent<ColladaSettingsComponent>() : null;
		}

		public override TObject ReadDefaultTemplate()
		{
			// The tree is built at most once per reader; later calls return the same root object.
			if (template == null)
			{
				LoadTemplate();
			}
			return template;
		}

		private void LoadTemplate()
		{
			template = new TObject();
			template.SourceName = sourceName;
			template.Name = new TName("default", TNameType.Root);
			template.SetAnnotation("ColladaUID", "$default");
			// GameObject
			template.DeclaredType = "GameObject";

			var materialsName = TName.ChildName("Materials");

			// A zero handle leaves the root with its annotation and type but with no children.
			if (collada != null && collada.Handle != IntPtr.Zero)
			{
				// All nodes become children of this node (which is also an instance of the internal object)
				foreach (var child in collada.Children)
				{
					var node = ReadObject(child);

					if (child.Type == SceneNodeType.MaterialComponent)
					{
						// The Materials group is created only when the first material component
						// appears, so a scene without materials gets no such child.
						var materialsNode = template.Node(materialsName);
						if (materialsNode == null)
						{
							materialsNode = GetGameObjectNode();
							materialsNode.Name = materialsName;
							materialsNode.SetAnnotation("ColladaUID", "__Materials");
							template.Add(materialsNode);
						}
						materialsNode.Add(node);
					}
					else
					{
						template.Add(node);
					}
				}
			}
		}

		private TObject ReadObject(ColladaDatabaseNode node)
		{
			if (node.Type == SceneNodeType.GameObject)
			{
				return ReadGameObjectNode(node);
			}
			else
			{
				return ReadComponentNode(node);
			}
		}

		private TObject GetGameObjectNode() => new TObject { DeclaredType = "GameObject" };

		private TObject ReadGameObjectNode(ColladaDatabaseNode node)
		{
			// Create the node we wish to add to the active Node
			var go = GetGameObjectNode();

			go.Name = new TName(node.Name, TNameType.Search);
			go.SetAnnotation("ColladaUID", node.UID);
			// Add the new node as a child and recursively process any of it's children
			foreach (var child in node.Children)
			{
				go.Add(ReadObject(child));
			}

			// Matches "snap" only as a whole underscore-separated token: "door_snap_01" gets a
			// SnapComponent, but "snapper" does not.
			if (node.Name.Split('_').Any(x => x.Equals("snap")))
			{
				go.Add(GetComponentNode(typeof(SnapComponent)));
			}

			if (colladaSettingsComponent != null)
			{
				// Runs after the children and any snap component have been added, so the settings
				// see the complete node.
				colladaSettingsComponent.ProcessNode(go, node);
			}
			return go;
		}

		private TObject GetComponentNode(Type type)
			=> new TObject
			{
				DeclaredType = type.Name,
				Name = new TName(Component.GetDefaultName(type), TNameType.Search)
			};

		private TObject ReadComponentNode(ColladaDatabaseNode node)
		{
			// Get the component type (TObject.DeclaredType ie. Collada.Mesh)
			var type = GameObject.ComponentTypeFromNodeType(node.Type);
			// Starts from the type's default name; a non-empty scene name replaces it below.
			var childTemplate = GetComponentNode(type);

			// Optionally add a name search property
			if (!string.IsNullOrEmpty(node.Name))
			{
				childTemplate.Name = new TName(node.Name, TNameType.Search);
			}

			childTemplate.SetAnnotation("ColladaUID", node.UID);

			// Load the embedded material
			if (node.Type == SceneNodeType.MaterialComponent)
			{
				// Material templates are resolved only when a provider is configured; otherwise
				// the component keeps its plain declared type.
				if (DefaultMaterial != null || readMaterial != null)
				{
					var material = collada.GetMaterial(node.UID);
					// The legacy readMaterial delegate wins over DefaultMaterial when both are
					// set.
					var materialTemplate = readMaterial != null ? readMaterial(material) : DefaultMaterial.ReadDefaultMaterial(material);
					if (materialTemplate != null)
					{
						if (!string.IsNullOrEmpty(materialTemplate.ExtendedType))
						{
							// When the material template declares an extended type, the
							// component's own declared type is cleared and only the base link to
							// the material template remains.
							childTemplate.DeclaredType = null;
						}
						childTemplate.DeclaredBase = materialTemplate;
					}
				}
			}
			return childTemplate;
		}

		/// <summary>
		/// Scene files expose no layers, so this always returns an empty sequence.
		/// </summary>
		public override IEnumerable<string> GetLayerNames() => Enumerable.Empty<string>();
	}
}
