/*
 * Describes tooltip content: read-only name, description, duration, quantity, recipe and token
 * table, plus settable flags that switch parts of it on or off. IToolTippable exposes such data.
 */
namespace UserInterface.Components.Info
{
    public interface IToolTipData
    {
        string Name { get; }
        string Desc { get; }
        int Duration { get; }
        int CurrentQuantity { get; }
        bool ShowDesc { get; set; }
        bool ShowCurrentQuantity { get; set; }
        bool IsTap { get; set; }
        Game.Data.Recipe Recipe { get; }
        Game.Utils.TokenTables.ITokenTable TokenTable { get; }
        bool ShowFind { get; set; }
        bool ShowDuration { get; set; }
        bool ShowTime { get; set; }
    }

    public interface IToolTippable
    {
        IToolTipData TooltipData { get; }
    }
}
