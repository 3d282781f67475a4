using System.Collections;
using System.Collections.Generic;
using System.Security;
using Newtonsoft.Json;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Map;

using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Utilities.Tools;

using Ixtarex.Vssf.PatcherCommon;
using Game.Data.Economy;

using Game.Components.Stats;

using Game.Data.Economy.Projects;
using Game.Data.Dailies;

using Game.Data.Story;

using Game.Data.Expedition;

using Game.Components.Map;

using Game.Data.Avatar;

using Game.Components.Services;

namespace Game.Data
{
	/// <summary>
	/// A list of token entries with a membership test by token and a conversion to a slim
	/// dictionary of string keys and integer amounts.
	/// </summary>
	public interface ITokenTable : IList< ITokenTableEntry >
	{
		bool Contains(Token t);
		
		Dictionary<string, int> ToSlim();
	}
	
}
