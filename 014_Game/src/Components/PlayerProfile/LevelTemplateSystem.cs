/*
 * Keeps a template of the level taken after start and, on each save, writes only the changes made
 * since the last save into it and returns it as JSON. Invalidate and the component add and remove
 * hooks record one entry per object path, with null meaning removed. SerializeAsync hands these
 * entries to Serialize, which patches each path into the stored template through
 * UpdatePartialTemplate. The template keeps every patch, so each later save still holds all
 * earlier changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Components.PlayerProfile
{
	/// <summary>
	/// used to serialize upon "save" (changed data).
	/// </summary>
	[ComponentSystem(ComponentSystemCreationMode.Accessed)]
	public sealed class LevelTemplateSystem : ComponentSystem<GameComponent>
	{
		/// <summary>
		/// Keyed by object path, so only the newest change for a path is kept.
		/// </summary>
		private readonly Dictionary<string, TNode> pendingChanges = new Dictionary<string, TNode>();
		private TObject? levelTemplate;

		public override void OnPostStart()
		{
			pendingChanges.Clear();
			// Taken after start so that changes are measured against the started world.
			levelTemplate = GameObject.World.SaveToTemplate();
		}

		public async Task<string> SerializeAsync(System.Threading.CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();
			// Copied and cleared before the background work, so any change recorded while that
			// runs goes into the next save.
			var changes = new Dictionary<string, TNode>(pendingChanges);
			pendingChanges.Clear();
			return await Task.Run(() => Serialize(levelTemplate!, changes));
		}

		private static string Serialize(TObject levelTemplate, Dictionary<string, TNode> changes)
		{
			foreach (var change in changes)
			{
				UpdatePartialTemplate(levelTemplate, change.Key, change.Value);
			}

			return levelTemplate.ToString("j"); // json
		}

		private static void UpdatePartialTemplate(TObject levelTemplate, string path, TNode? nodeContent)
		{
			TNode content = levelTemplate;
			// For "a/b/c", "a" and "b" are walked (created as empty objects if missing) and "c" is
			// set or removed.
			var tokens = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var name in tokens.Take(tokens.Length - 1))
			{
				var child = content.Nodes().FirstOrDefault(x => x.Name.Name == name);
				if (child is null)
				{
					child = new TObject(TName.ChildName(name));
					content.Add(child);
				}
				content = child;
			}

			if (nodeContent is not null)
			{
				content.SetNode(TName.ChildName(tokens.Last()), nodeContent);
			}
			else
			{
				// Does nothing if there is no node with that name.
				content.Nodes().FirstOrDefault(x => x.Name.Name == tokens.Last())?.RemoveSelf();
			}

		}

		public void Invalidate(GameComponent? gameComponent)
		{
			// Components under the world's own components are not saved.
			if (gameComponent is null || gameComponent.Parents.Any(x => x == World.WorldComponents))
			{
				return;
			}

			var atts = gameComponent.GetType().GetCustomAttributes(true);
			var keepInHeadlessModeAttribute = atts.OfType<KeepInHeadlessModeAttribute>().FirstOrDefault();
			if (keepInHeadlessModeAttribute is not null && !keepInHeadlessModeAttribute.Keep)
			{
				return;
			}

			var override2 = gameComponent.GameObject.CreateOverrideTemplate();
			override2.Name = TName.ChildName(gameComponent.Name);
			// A base with no source name is dropped from the override.
			if (override2.DeclaredBase is not null && override2.DeclaredBase.SourceName == null)
			{
				override2.DeclaredBase = null;
			}
			pendingChanges[gameComponent.GameObject.Path] = override2;
		}

		protected override void OnComponentAdded(Component component, ComponentGroup group)
		{
			var gameComponent = component as GameComponent;
			Invalidate(gameComponent);
		}

		protected override void OnComponentRemoved(Component component, ComponentGroup group)
		{
			var gameComponent = component as GameComponent;
			// Null marks the path as removed.
			pendingChanges[gameComponent.GameObject.Path] = null;
		}
	}
}
