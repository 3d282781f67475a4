/*
 * Keeps a name-to-display-object map for a fixed list of names in step with a container's
 * children. SetSprite fills or clears a slot: a parentless sprite is inserted at a position that
 * follows the name list order, a replaced sprite is removed from the container only if the manager
 * inserted it, and SpriteAdded and SpriteRemoved report each change. The container's ChildAdded
 * and ChildRemoved handlers route outside changes through SetSprite. Around its own inserts and
 * removals the manager detaches those handlers so they do not re-enter.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine.UI.Controls
{
	class SpritesManager
	{
		internal delegate void SpriteChange(DisplayObject sprite, string spriteName);
		internal SpriteChange SpriteAdded;
		internal SpriteChange SpriteRemoved;

		/// <summary>
		/// A slot holding null has been cleared, and GetSprite returns null for it as for an
		/// unknown name.
		/// </summary>
		Dictionary<string, DisplayObject> sprites = new Dictionary<string, DisplayObject>();
		/// <summary>
		/// Only sprites in this list are taken out of the container when replaced. Children that
		/// arrived any other way stay.
		/// </summary>
		List<DisplayObject> addedByManager = new List<DisplayObject>();
		IEnumerable<string> spritesNames;
		DisplayObjectContainer container;

		public SpritesManager(DisplayObjectContainer container, IEnumerable<string> managedSpritesNames)
		{
			spritesNames = managedSpritesNames;
			this.container = container;

			container.ChildAdded += OnChildAdded;
			container.ChildRemoved += OnChildRemoved;
		}

		internal bool SetSprite(DisplayObject sprite, string spriteName)
		{
			// A return of false tells Control to treat the sprite as an ordinary child.
			if (spritesNames.IndexOf(spriteName) == -1)
			{
				return false;
			}

			bool addToContainer = sprite != null && sprite.Parent == null;
			DisplayObject oldSprite = GetSprite(spriteName);

			// Assigning the object already in the slot, including null to an empty slot, changes
			// nothing and still reports the name as managed.
			if(oldSprite == sprite)
			{
				return true;
			}

			// An unnamed sprite takes the slot name, so a later lookup by name finds it.
			if (sprite != null && sprite.Name.Length == 0)
			{
				sprite.Name = spriteName;
			}

			if (addToContainer)
			{
				// Detached so the insertion does not call SetSprite again through OnChildAdded.
				container.ChildAdded -= OnChildAdded;
				AddChildAtBestIndex(sprite, spriteName, spritesNames);
				addedByManager.Add(sprite);
				container.ChildAdded += OnChildAdded;
			}

			sprites[spriteName] = sprite;
			// Removing the old sprite would otherwise reach OnChildRemoved and clear the slot that
			// was just assigned.
			container.ChildRemoved -= OnChildRemoved;
			if (oldSprite != null)
			{
				if (addedByManager.Contains(oldSprite))
				{
					addedByManager.Remove(oldSprite);
					oldSprite.Parent?.RemoveChild(oldSprite);
				}
		
				SpriteRemoved?.Invoke(oldSprite, spriteName);
			}
			container.ChildRemoved += OnChildRemoved;
			if (sprite != null)
			{
				SpriteAdded?.Invoke(sprite, spriteName);
			}

			return true;
		}

		internal DisplayObject GetSprite(string spriteName)
		{
			DisplayObject sprite;
			sprites.TryGetValue(spriteName, out sprite);
			return sprite;
		}

		void OnChildAdded(DisplayObjectContainer sender, DisplayListEventArgs eventArgs)
		{
			// Every added child comes through here, and children whose names are not managed are
			// ignored by SetSprite.
			SetSprite(eventArgs.Child, eventArgs.Child.Name);
		}

		void OnChildRemoved(DisplayObjectContainer sender, DisplayListEventArgs eventArgs)
		{
			if(addedByManager.Contains(eventArgs.Child))
			{
				addedByManager.Remove(eventArgs.Child);
			}

			if (sprites.ContainsValue(eventArgs.Child))
			{
				// Clears the slot that held the removed child, which raises SpriteRemoved for it.
				var entry = sprites.FirstOrDefault(o => o.Value == eventArgs.Child);
				SetSprite(null, entry.Key);
			}
		}

		/// <summary>
		/// Searches backwards from the sprite's own name for a filled slot, then forwards, and
		/// inserts against the first one found. The bool is false for an earlier name and true for
		/// a later one. Example: with names bg, icon and label and only bg filled, adding icon
		/// inserts against bg. If no slot is filled, the sprite is appended.
		/// </summary>
		int AddChildAtBestIndex(DisplayObject sprite, string name, IEnumerable<string> namesList)
		{
			int index = namesList.IndexOf(name);
			// An empty container or an unlisted name simply appends.
			if(container.NumChildren == 0 || index == -1)
			{
				container.AddChild(sprite);
			}
			else if(index == 0)
			{
				container.AddChildAt(sprite, 0);
			}
			else
			{
				int searchingIndex = index;
				DisplayObject referenceSprite = null;
				while(searchingIndex >= 0)
				{
					referenceSprite = GetSprite(namesList.ElementAt(searchingIndex));
					if(referenceSprite != null)
					{
						container.AddChildAt(sprite, referenceSprite, false);
						break;
					}
					--searchingIndex;
				}

				if(referenceSprite == null)
				{
					searchingIndex = index;
					while (searchingIndex < namesList.Count())
					{
						referenceSprite = GetSprite(namesList.ElementAt(searchingIndex));
						if (referenceSprite != null)
						{
							container.AddChildAt(sprite, referenceSprite, true);
							break;
						}
						++searchingIndex;
					}
				}

				if(referenceSprite == null)
				{
					container.AddChild(sprite);
				}
			}

			return container.GetChildIndex(sprite);
		}
	}
}
