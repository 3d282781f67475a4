/*
 * A SimpleGameError subtype whose public Token and MissingAmount fields are set by its creator
 * after construction.
 */
using Ixtarex.Util;
using Game.Components;
using Game.UI;
using Game.Data;
using Game.Data.Misc;
using Game.Utils.TokenTables;

namespace Game.Utils
{
public class MissingEventEnergyError : SimpleGameError
{
    public Token Token;
    public int MissingAmount;

    public MissingEventEnergyError() : base()
    {
    }
}
}
