/*
 * Defines error objects passed around as event arguments. Each records the source file, line and
 * member where it was constructed, through caller-info default parameters. Each also exposes a
 * Message, which subclasses take from a localization key, a raw text or an Error data record.
 * ToString joins the location and the message for logs.
 */
using Game.Data.Misc;

namespace Game.Utils
{
    using System.Runtime.CompilerServices;
    using Ixtarex.Engine;
    using Game.Components.Gameplay.Buildings.Generic;
    using Game.Utils;

    public class GameError : System.EventArgs
    {
        public string DEBUG_File { get; set; }
        public int DEBUG_Line { get; set; }
        public string DEBUG_Caller { get; set; }

        public virtual string Message => "menu.UNSPECIFIED_ERROR".LocString();

        /// <summary>
        /// Callers leave the three parameters out and the compiler fills in the call site; passing
        /// them explicitly overrides it.
        /// </summary>
        public GameError([CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0,
            [CallerMemberName] string caller = "")
        {
            DEBUG_File = file;
            DEBUG_Line = line;
            DEBUG_Caller = caller;
        }

        /// <summary>
        /// Leaves the DEBUG fields at null and zero. UnknownAdError and UnknownError have only
        /// implicit constructors, which bind here rather than to the optional-parameter overload,
        /// so they carry no call site.
        /// </summary>
        protected GameError()
        {
        }

        public override string ToString() => $"{DEBUG_File}:{DEBUG_Line} ({DEBUG_Caller}) => {Message}";
    }

    public class InternalGameError : GameError
    {
        string _message;

        /// <summary>
        /// Returned as given, without localization.
        /// </summary>
        public override string Message => _message;

        public InternalGameError(string message, [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0,
            [CallerMemberName] string caller = "")
            : base(file, line, caller)
        {
            _message = message;
        }

        protected InternalGameError()
        {
        }
    }

    public class UnknownAdError : GameError
    {
        public override string Message => "Unknown Ad error";
    }

    public class UnknownError : GameError
    {
        public override string Message => "Unknown error";
    }

    public class NonOperationalGameError : InternalGameError
    {
        /// <summary>
        /// Reads b.Data, b.Stage and b.Inventory while building the message, so b and those members
        /// must be set. File, line and caller are forwarded so the recorded call site is the code
        /// that created this error.
        /// </summary>
        public NonOperationalGameError(BuildingComponent b,
            [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0,
            [CallerMemberName] string caller = "")
            : base($"NON OPERATIONAL : Enabled={b.Enabled}, IsNotPreview={!b.IsPreview}, IsNotVisiting={!b.VisitedPlayer}, Data={b.Data}, Operational={b.Stage.Operational}, Unlocked={b.Data.IsUnlocked(b.Inventory)}", file: file, line: line, caller: caller)
         {
         }

        protected NonOperationalGameError()
        {
        }
    }

    /*
     * If it's worth having a whole class for something as simple as displaying a single dialog,
     * this one goes out to you.
     */
    public class SimpleGameError : GameError
    {
        protected string StringID { get; }

        public override string Message => StringID.LocString();

        public SimpleGameError(string stringID,
            [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0,
            [CallerMemberName] string caller = "")
            : base(file, line, caller)
        {
            StringID = stringID;
        }

        protected SimpleGameError()
        {
        }
    }

    public class SimpleCompleteGameError : GameError
    {
        protected string TitleID { get; }
        /// <summary>
        /// Each read looks the key up again, so the text follows the current localization.
        /// </summary>
        public string Title => TitleID.LocString();

        protected string SubTitleID { get; }
        public string SubTitle => SubTitleID.LocString();

        protected string DescriptionID { get; }

        public override string Message => DescriptionID.LocString();

        /// <summary>
        /// Argument order is title, description, subtitle, which differs from the order of the
        /// properties.
        /// </summary>
        public SimpleCompleteGameError(string titleID, string descriptionID, string subTitleID,
            [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0,
            [CallerMemberName] string caller = "")
            : base(file, line, caller)
        {
            TitleID = titleID;

            SubTitleID = subTitleID;

            DescriptionID = descriptionID;
        }

        protected SimpleCompleteGameError()
        {
        }
        
        // Preset error for feature maintenance
        public static SimpleCompleteGameError MaintenanceFeature => new SimpleCompleteGameError("menu.ERROR_UNDER_MAINTENANCE_TITLE", "menu.ERROR_UNDER_MAINTENANCE_DESC", "menu.ERROR_UNDER_MAINTENANCE_SUBTITLE");
    }

    /*
     * A Data Game Error is simply an error which has a Data
     * component attached to it where you can store some arbitrary
     * content.
     *
     * Why not wage GameError w/ parameters all along?
     * - For unique objects, it's better to preserve it
     *   until the time of display.
     * - There's perhaps a lot of error messages to be made,
     *   keep the implementations constrained to the construction.
     */
    public class DataGameError : GameError
    {
        /// <summary>
        /// Public and settable; if it is later set to null, Title and Message return null.
        /// </summary>
        public Error Data;

        public virtual string Title => Data?.Title;
        public override string Message => Data?.Desc;

        public DataGameError(Error error,
            [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0,
            [CallerMemberName] string caller = "")
            : base(file, line, caller)
        {
            // A null error becomes Error.Empty, so a freshly built instance always has Data.
            Data = error ?? Error.Empty;
        }

        protected DataGameError()
        {
        }
    }
}
