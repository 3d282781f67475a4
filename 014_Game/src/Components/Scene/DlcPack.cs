/*
 * Plain value pair of a tag string and a zip string; both fields default to null.
 */
using System.Security;

using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Logs;

using Newtonsoft.Json;


using Game.Utils;
using static Game.Data.Building;


namespace Game.Components.Scene
{
	struct DlcPack
	{
		public string tag;
		public string zip;
	}
}
