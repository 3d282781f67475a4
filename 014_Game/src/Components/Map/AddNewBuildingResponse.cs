/*
 * Request response that also carries the game object created for a new building; the field starts
 * null.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Components.Map;
using Game.Online;
using Ixtarex.Aspects;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;

namespace Game.Components.Map
{
	public class AddNewBuildingResponse : RequestResponse
	{
		public Ixtarex.Engine.GameObject NewBuildingGameObject;
		public AddNewBuildingResponse () : base () {}
	}
}
