using System.Security;

using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Utilities.Tools;
using Ixtarex.Engine;
using Ixtarex.Logs;

using Ixtarex.Vssf.PatcherCommon;
using Newtonsoft.Json;

using Game.Data.Scene;

using Game.Components.MiniGames;
using Game.Utils;
using Game.Data.Building;


namespace Game.Components.Scene
{
	/// <summary>
	/// A downloadable pack, named by tag, with the name of its zip archive.
	/// </summary>
	struct DlcPack
	{
		public string tag;
		public string zip;
	}
}
