using Game.Components.Gameplay.MiniGames.Events;
using Ixtarex.VSS;
using Ixtarex.Util;
using Game.Utils;
using Game.Data.Misc;

namespace Game.Data.MiniGameEvents
{
}
