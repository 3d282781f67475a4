using System.Collections;
using System.Collections.Generic;
using System.Security;
using Newtonsoft.Json;
using Ixtarex.Aspects;

using Ixtarex.Engine;
using Ixtarex.Logs;

using Game.Data.Economy;


using static Game.Data.Economy.Projects;



using Game.Components.Map;



namespace Game.Utils.TokenTables
{
	/// <summary>
	/// A list of token entries; the membership test by token and the slim form are the
	/// TokenTablesExtensions.
	/// </summary>
	public interface ITokenTable : IList< ITokenTableEntry >
	{
	}
	
}
