/*
 * Read-only pairing of a Token with an integer Amount. ITokenTable is a list of these, so any type
 * that exposes both getters can be stored there.
 */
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
	public interface ITokenTableEntry
	{
		Token Token { get; }
		int Amount { get; }
	}
}
