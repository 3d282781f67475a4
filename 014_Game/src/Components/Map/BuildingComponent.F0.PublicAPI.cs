using Game.Components.Animation;
using Game.Components.FX;
using Game.Components.Map.MapArea;
using Ixtarex.Engine;
using Ixtarex.Engine.Core;
using Ixtarex.Engine.Math;
using Ixtarex.Portal.Kernel;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Components.Map;
using Game.Components.Cinematic;
using Game.Components.SpecialActions;
using Game.Components.Economy.Kiosk;
using Game.Components.Online.SocialComponents;
using Ixtarex.Portal.ComponentInterfaces;
using Game.Components.Player;
using Game.Components.State;
using Game.Online;
using Game.Online.MethodsResultClasses;
using Game.Logic.Utilities;
using Game.Online.HTTPParams.Params;
using Game.Online.MethodsResultClasses.JSONResponses;
using Ixtarex.Aspects;
using Ixtarex.Util.Platform;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using EngineOnline.OnlinePlatform.Grease.PlayerProfile;

namespace Game.Components.Map
{
	/// <summary>
	/// Response for adding a building; NewBuildingGameObject carries the game object created for
	/// it.
	/// </summary>
	public class AddNewBuildingResponse : RequestResponse
	{
		public Ixtarex.Engine.GameObject NewBuildingGameObject;
		public AddNewBuildingResponse () : base () {}
	}
}
