/*
 * Adapts five kinds of game data (tokens, buildings, level-up unlocks, interactable actions and
 * tasks) to the IToolTipData shape that a tooltip reads. A generic base stores the wrapped object
 * and six display flags as public fields with defaults. Each subclass computes Name, Desc,
 * Duration, CurrentQuantity, Recipe and TokenTable from the wrapped object on every read. It also
 * exposes the flags as properties backed by those same fields. Values that mean nothing for a kind
 * come back as -1, 0, an empty string or null.
 */
using UserInterface.Menus.Shop;
using UserInterface.Bridges.Layout;
using UserInterface.Bridges.Gameplay;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Bridges.Gameplay.VO;
using UserInterface.Menus.Store;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI;
using EngineOnline.Engine;
using Game;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Utils;
using Game.Data;
using Game.Data.Generic;
using Game.Components.PlayerProfile;
using Game.Progression;
using Game.Utils.TokenTables;
using Game.Utils.Extensions;
using GameUtils = Game.Utils.GameUtils;
using UserInterface.Menus.HUD.Controls;
using System.Security;

namespace UserInterface.Components.Info
{
    /// <summary>
    /// Description and current quantity start hidden, and the other four flags start shown. Callers
    /// change them per instance before handing the object on.
    /// </summary>
    public class ToolTipData<T> where T : class
    {
        /// <summary>
        /// Set only by the constructor, with no null check. A null data therefore makes the
        /// subclasses' data-reading properties throw NullReferenceException when they are read.
        /// </summary>
        public T Data { get; }
        public bool showDesc = false;
        public bool showCurrentQuantity = false;
        public bool isTap = true;
        public bool showFind = true;
        public bool showDuration = true;
        public bool showTime = true;

        public ToolTipData(T data)
        {
            Data = data;
        }
    }

    /// <summary>
    /// Token tooltips carry the token's recipe and report its production time as Duration.
    /// </summary>
    public class TokenToolTipData : ToolTipData<Token>, IToolTipData
    {
        public string Name => Data.Name;
        public string Desc => Data.Desc;
        /// <summary>
        /// Reads through Data.Recipe on every call and casts to int, dropping any fraction.
        /// </summary>
        public int Duration => (int)Data.Recipe.TimeToProduce.Seconds;
        /// <summary>
        /// -1 here, and in the building and unlock classes, marks quantity as not applicable.
        /// </summary>
        public int CurrentQuantity => -1;
        public Recipe Recipe => Data.Recipe;
        public ITokenTable TokenTable => null;
        /// <summary>
        /// Each flag property reads and writes the matching base field, so setting ShowDesc or
        /// showDesc changes the same value. The same pattern repeats in every subclass.
        /// </summary>
        public bool ShowDesc
        {
            get
            {
                return showDesc;
            }
            set
            {
                showDesc = value;
            }
        }

        public bool ShowCurrentQuantity
        {
            get
            {
                return showCurrentQuantity;
            }
            set
            {
                showCurrentQuantity = value;
            }
        }

        public bool IsTap
        {
            get
            {
                return isTap;
            }
            set
            {
                isTap = value;
            }
        }

        public bool ShowFind
        {
            get
            {
                return showFind;
            }
            set
            {
                showFind = value;
            }
        }

        public bool ShowDuration
        {
            get
            {
                return showDuration;
            }
            set
            {
                showDuration = value;
            }
        }

        public bool ShowTime
        {
            get
            {
                return showTime;
            }
            set
            {
                showTime = value;
            }
        }


        /// <summary>
        /// Only forwards the token to the base; every displayed value is computed later from it.
        /// </summary>
        public TokenToolTipData(Token data) : base(data) { }
    }

    /// <summary>
    /// Buildings report their build time as Duration and have neither a recipe nor a cost table.
    /// </summary>
    public class BuildingToolTipData : ToolTipData<Building>, IToolTipData
    {
        public string Name => Data.Name;
        public string Desc => Data.Desc;
        /// <summary>
        /// Cast to int, dropping any fraction of the build time.
        /// </summary>
        public int Duration => (int)Data.TimeToBuild;
        public int CurrentQuantity => -1;
        public Recipe Recipe => null;
        public ITokenTable TokenTable => null;
        public bool ShowDesc
        {
            get
            {
                return showDesc;
            }
            set
            {
                showDesc = value;
            }
        }

        public bool ShowCurrentQuantity
        {
            get
            {
                return showCurrentQuantity;
            }
            set
            {
                showCurrentQuantity = value;
            }
        }

        public bool IsTap
        {
            get
            {
                return isTap;
            }
            set
            {
                isTap = value;
            }
        }

        public bool ShowFind
        {
            get
            {
                return showFind;
            }
            set
            {
                showFind = value;
            }
        }

        public bool ShowDuration
        {
            get
            {
                return showDuration;
            }
            set
            {
                showDuration = value;
            }
        }

        public bool ShowTime
        {
            get
            {
                return showTime;
            }
            set
            {
                showTime = value;
            }
        }

        public BuildingToolTipData(Building data) : base(data) { }
    }

    /// <summary>
    /// Unlock tooltips take name, description and duration from the level-up info, with no recipe,
    /// cost or quantity.
    /// </summary>
    public class UnlockableToolTipData : ToolTipData<PlayerProfileComponent.ILevelUpInfo>, IToolTipData
    {
        public string Name => Data.Name;
        public string Desc => Data.Desc;
        public int Duration => (int)Data.Duration;
        public int CurrentQuantity => -1;
        public ITokenTable TokenTable => null;
        public Recipe Recipe => null;
        public bool ShowDesc
        {
            get
            {
                return showDesc;
            }
            set
            {
                showDesc = value;
            }
        }

        public bool ShowCurrentQuantity
        {
            get
            {
                return showCurrentQuantity;
            }
            set
            {
                showCurrentQuantity = value;
            }
        }

        public bool IsTap
        {
            get
            {
                return isTap;
            }
            set
            {
                isTap = value;
            }
        }

        public bool ShowFind
        {
            get
            {
                return showFind;
            }
            set
            {
                showFind = value;
            }
        }

        public bool ShowDuration
        {
            get
            {
                return showDuration;
            }
            set
            {
                showDuration = value;
            }
        }

        public bool ShowTime
        {
            get
            {
                return showTime;
            }
            set
            {
                showTime = value;
            }
        }

        /// <summary>
        /// Forwards the info to the base, so the flags start at the base defaults.
        /// </summary>
        public UnlockableToolTipData(PlayerProfileComponent.ILevelUpInfo data) : base(data) { }
    }

    /// <summary>
    /// Actions are the only kind here that pass through a live quantity and a cost table.
    /// </summary>
    public class ActionToolTipData : ToolTipData<InteractableComponent.IAction>, IToolTipData
    {
        public string Name => Data.Name;
        public string Desc => Data.Desc;
        /// <summary>
        /// An action without a timer gets -1; otherwise it gets the value SmartSeconds returns for
        /// its timer. Here -1 marks no duration, unlike the 0 that tasks return.
        /// </summary>
        public int Duration => (Data.HasTimer ? Data.Timer.SmartSeconds() : -1);
        public int CurrentQuantity => Data.CurrentQuantity;
        /// <summary>
        /// Data.Cost is read only when HasCost is true; otherwise the table is null.
        /// </summary>
        public ITokenTable TokenTable => Data.HasCost ? Data.Cost : null;
        public Recipe Recipe => null;

        public bool ShowDesc
        {
            get
            {
                return showDesc;
            }
            set
            {
                showDesc = value;
            }
        }

        public bool ShowCurrentQuantity
        {
            get
            {
                return showCurrentQuantity;
            }
            set
            {
                showCurrentQuantity = value;
            }
        }

        public bool IsTap
        {
            get
            {
                return isTap;
            }
            set
            {
                isTap = value;
            }
        }

        public bool ShowFind
        {
            get
            {
                return showFind;
            }
            set
            {
                showFind = value;
            }
        }

        public bool ShowDuration
        {
            get
            {
                return showDuration;
            }
            set
            {
                showDuration = value;
            }
        }

        public bool ShowTime
        {
            get
            {
                return showTime;
            }
            set
            {
                showTime = value;
            }
        }

        public ActionToolTipData(InteractableComponent.IAction data) : base(data) { }
    }

    /// <summary>
    /// Task tooltips show only the task message as Name. Desc is an empty string, and Duration and
    /// CurrentQuantity are 0 rather than the -1 that the other kinds use.
    /// </summary>
    public class TaskToolTipData : ToolTipData<ITask>, IToolTipData
    {
        /// <summary>
        /// Plain public field that no constructor sets, so it stays null until a caller assigns it.
        /// </summary>
        public string AchievementId;

        public string Name => Data.Message;
        public string Desc => "";
        public int Duration => 0;
        public int CurrentQuantity => 0;
        public ITokenTable TokenTable => null;
        public Recipe Recipe => null;
        public bool ShowDesc
        {
            get
            {
                return showDesc;
            }
            set
            {
                showDesc = value;
            }
        }

        public bool ShowCurrentQuantity
        {
            get
            {
                return showCurrentQuantity;
            }
            set
            {
                showCurrentQuantity = value;
            }
        }

        public bool IsTap
        {
            get
            {
                return isTap;
            }
            set
            {
                isTap = value;
            }
        }

        public bool ShowFind
        {
            get
            {
                return showFind;
            }
            set
            {
                showFind = value;
            }
        }

        public bool ShowDuration
        {
            get
            {
                return showDuration;
            }
            set
            {
                showDuration = value;
            }
        }

        public bool ShowTime
        {
            get
            {
                return showTime;
            }
            set
            {
                showTime = value;
            }
        }

        /// <summary>
        /// Stores only the task; AchievementId has to be assigned separately.
        /// </summary>
        public TaskToolTipData(ITask data) : base(data) { }
    }
}
