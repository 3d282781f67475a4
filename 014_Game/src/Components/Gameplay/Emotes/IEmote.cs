/*
 * Contract for an emote: its data, message arguments, listener object, a hinted building as data
 * and as instance, and cost and reward tables.
 */
using Game.Components.Gameplay.Buildings.Generic;
using Ixtarex.Engine;
using Game.Data;
using Game.Utils.TokenTables;

namespace Game.Components.Gameplay.Emotes
{
    public interface IEmote
    {
        Emote Data { get; }
        string[] MessageArgs { get; }
        GameObject ListenerObject { get; }
        Building HintBuildingData { get; }
        BuildingComponent HintBuildingInst { get; }
        ITokenTable CostTable { get; }
        ITokenTable RewardsTable { get; }
    }
}
