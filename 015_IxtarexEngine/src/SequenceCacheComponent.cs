/*
 * Loads and caches parsed XML assets and resolved game objects, with one cache component
 * registered per World in a static map. FromWorld adds the component to the World's components on
 * first request. GetXml reads an asset once and returns the stored document afterwards. OnStop
 * empties both caches, and OnDestroy drops the World's registration so the next FromWorld adds a
 * fresh component.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Linq;
using Ixtarex.Aspects;
using Ixtarex.Sequences;

namespace Ixtarex.Engine
{
	public class SequenceCacheComponent : Component
	{
		private Dictionary<string, GameObject> resolvedGameObjects = new Dictionary<string, GameObject>();
		private ConcurrentDictionary<string, XDocument> preloadedXmlDocs = new ConcurrentDictionary<string, XDocument>();

		/// <summary>
		/// Keyed by World; entries are removed only in OnDestroy.
		/// </summary>
		private static ConcurrentDictionary<World, SequenceCacheComponent> loadingCaches = new ConcurrentDictionary<World, SequenceCacheComponent>();

		public Dictionary<string, GameObject> GetGameObjectCache() { return resolvedGameObjects; }

		private XDocument ReadXml(string path)
		{
			XDocument doc = null;
			using (AssetStream assetStream = AssetStream.OpenRead(path))
			{
				using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(assetStream))
				{
					try
					{
						doc = XDocument.Load(reader);
					}
					catch (System.Xml.XmlException ex)
					{
						// Parse errors surface as SequenceException, with the XmlException kept as
						// the inner exception.
						throw new SequenceException("xml parsing error", ex);
					}
				}
			}
			return doc;
		}

		public XDocument GetXml(string path)
		{
			return GetXml(path, false);
		}

		internal XDocument GetXml(string path, bool replaceCache)
		{
			if (preloadedXmlDocs != null)
			{
				// Forces a fresh read: the old entry is removed so GetOrAdd below calls ReadXml
				// again.
				if (replaceCache)
				{
					XDocument doc;
					preloadedXmlDocs.TryRemove(path, out doc);
				}
				return preloadedXmlDocs.GetOrAdd(path, x => ReadXml(x));
			}
			return ReadXml(path);
		}

		public override void OnStop()
		{
			base.OnStop();

			resolvedGameObjects.Clear();
			preloadedXmlDocs.Clear();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			SequenceCacheComponent sequenceCache;
			loadingCaches.TryRemove(World, out sequenceCache);
		}

		public static SequenceCacheComponent FromWorld(World world)
		{
			return loadingCaches.GetOrAdd(world, x => x.WorldComponents.AddComponent<SequenceCacheComponent>());
		}
	}
}
