/*
 * Offers one block template per registered factory, passing the factory name twice and an empty
 * settings dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
	public class BlockInventory
	{
		public BlockInventory()
		{
			// Select is lazy, so each enumeration builds fresh templates from the factories
			// present at that time.
			templates = BlockFactory.AllFactories.Select(f => new BlockTemplate(f.Name, f.Name, new Dictionary<string, string>(), null));
		}

		public IEnumerable<BlockTemplate> AllTemplates
		{
			get
			{
				return templates;
			}
		}
		private IEnumerable<BlockTemplate> templates;
	}
}
