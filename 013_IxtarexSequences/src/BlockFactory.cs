/*
 * Static registry of block factories, built when the class is first used. It scans the cached
 * application assemblies. For each assembly whose full name starts with "Ixtarex." or a Game
 * prefix, it registers a factory for every type marked SequenceBlock, indexed by type and by short
 * name. Marked types that do not derive from Block get simple factories that produce SimpleBlock
 * wrappers. FromType, FromName and FromBlock look factories up, and CreateBlock instantiates
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
	public class BlockFactory
	{
		private static Dictionary<Type, BlockFactory> factories;

		private static Dictionary<string, BlockFactory> names;

		private static List<Assembly> loadedAssemblies;

		static BlockFactory()
		{
			factories = new Dictionary<Type, BlockFactory>();

			names = new Dictionary<string, BlockFactory>();

			loadedAssemblies = new List<Assembly>();

			foreach (var assembly in AssemblyManager.GetAllAssemblies())
			{
				CreateAssemblyFactories(assembly);
			}
		}

		public static void CreateAssemblyFactories(Assembly assembly)
		{
			// Registering an assembly twice would throw on the duplicate dictionary keys, so
			// already-scanned assemblies are skipped.
			if (loadedAssemblies.Contains(assembly))
			{
				return;
			}

            // "Game," matches an assembly named Game followed by its version fields.
            if (!assembly.FullName.StartsWith("Ixtarex.") && !assembly.FullName.StartsWith("Game.dll") && !assembly.FullName.StartsWith("Game,"))
            {
                return;
			}

			loadedAssemblies.Add(assembly);

			string defaultDomain = GetAssemblyDefaultDomain(assembly);

			foreach (var type in assembly.GetTypes())
			{
				// inherit is true, and the attribute's usage leaves Inherited at its default, so a
				// subclass of a marked type is registered too.
				if (type.GetCustomAttributes(typeof(SequenceBlockAttribute), true).Length > 0)
				{
					CreateFactory(type, !typeof(Block).IsAssignableFrom(type), defaultDomain);
				}
			}
		}

		private static string GetAssemblyDefaultDomain(Assembly assembly)
		{
			var attributes = (DefaultSequenceDomainAttribute[])assembly.GetCustomAttributes(typeof(DefaultSequenceDomainAttribute), false);

			// An assembly without the domain attribute gives an empty category to blocks that name
			// none.
			string domain = "";

			if (attributes.Length > 0)
			{
				domain = attributes[0].Name;
			}

			return domain;
		}

		private static BlockFactory CreateFactory(Type type, bool simple, string defaultCategory)
		{
			var factory = new BlockFactory(type, simple);

			string name = type.Name;
			string category = defaultCategory;

			// For example, "AngleBlock" becomes "Angle", while "BT_Echo" stays as is.
			if (name.EndsWith("Block"))
			{
				name = name.Substring(0, name.Length - 5);
			}

			var attr = (SequenceBlockAttribute)type.GetCustomAttributes(typeof(SequenceBlockAttribute), true).FirstOrDefault();

			if (attr != null && attr.Category != null)
			{
				category = attr.Category;
			}

			// This throws on duplicate short names, e.g. types "Foo" and "FooBlock" both map to
			// "Foo".
			names.Add(name, factory);
			
			factory.Name = name;
			factory.Category = category;

			factories.Add(type, factory);

			return factory;
		}

		private BlockFactory(Type type, bool simple)
		{
			BlockType = type;
			// CreateFactory later overwrites this with the shortened name.
			Name = type.Name;
			Simple = simple;
		}

		/// <summary>
		/// If T is unregistered, FromType returns null and the call throws. For a simple factory
		/// the block is a SimpleBlock, so the cast must suit that.
		/// </summary>
		public static T CreateBlock<T>()
		{
			return (T)(object)FromType(typeof(T)).CreateBlock();
		}

		public Block CreateBlock()
		{
			Block block;

			// The wrapper is built from the factory's short name, not from the type.
			if (Simple)
			{
				block = new SimpleBlock(Name);
			}
			else
			{
				// Activator.CreateInstance needs a public parameterless constructor on the block
				// type.
				block = (Block)Activator.CreateInstance(BlockType);
			}

			return block;
		}

		public static BlockFactory FromType(Type type)
		{
			BlockFactory factory;
			factories.TryGetValue(type, out factory);
			return factory;
		}

		public static BlockFactory FromName(string name)
		{
			BlockFactory factory;
			names.TryGetValue(name, out factory);
			return factory;
		}

		/// <summary>
		/// A SimpleBlock maps back through the type it wraps, so it finds the same factory that
		/// created it.
		/// </summary>
		public static BlockFactory FromBlock(Block block)
		{
			if (block is SimpleBlock)
			{
				return FromType(((SimpleBlock)block).ClassType);
			}
			else
			{
				return FromType(block.GetType());
			}
		}

		public static IEnumerable<BlockFactory> AllFactories
		{
			get
			{
				return factories.Values;
			}
		}

		public static IEnumerable<BlockFactory> GetCategoryFactories(string category)
		{
			return AllFactories.Where(f => f.Category == category);
		}

		public Type BlockType { get; private set; }
		public string Name { get; private set; }
		public bool Simple { get; private set; }
		public string Category { get; private set; }
	}
}
