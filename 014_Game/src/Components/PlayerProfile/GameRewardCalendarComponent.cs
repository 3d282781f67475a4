/*
 * Keeps a player's reward calendars: which RewardsCalendar entries are held, the day reached in
 * each and when each expires. IsAvailable and Activate set Unlocked from the player's level, and
 * many members do nothing or return false while it is off. CheckLogin runs the login pass: add
 * calendars the player now qualifies for, drain the static ToUnlock queue, remove expired or
 * finished calendars, then flag any claimable reward in HasCalendarUnlock. A deposit of a
 * calendar's unlock token runs that pass, while a negative amount withdraws the rewards of days
 * already passed and drops the calendar. UnlockReward claims one day and advances Day.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.DeltaDNA;

using Game;
using Game.Data;
using Game.Data.Extensions;
using Game.Data.Misc;
using Game.Components.PlayerProfile;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Attributes;
using Ixtarex.Engine.UI;
using Ixtarex.Sequences;
using Ixtarex.Aspects;
using Ixtarex.Atlas;

namespace Game.Components.PlayerProfile
{
    [Component("Game Specific/Online/RewardsCalendar", false)]
    public class GameRewardCalendarComponent : GameComponent, IFastAccess
    {
        /// <summary>
        /// Lazily built map from (type name, member name) keys to the numeric tokens used by the
        /// IFastAccess switch statements; static, so every instance shares it.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Static queue shared by every instance. CheckLogin drains it front to back and passes
        /// each entry's CalendarID, MaxDays and EndDate to UnlockCalendarOrGroup; nothing in this
        /// class adds to it.
        /// </summary>
        public static List<PlayerCalendarProgression> ToUnlock = new List<PlayerCalendarProgression>();

        /// <summary>
        /// Only read and written through IsInit, SetInitCheck and fast-access token 1; no logic in
        /// this class branches on it.
        /// </summary>
        private bool initChecked = false;

        /// <summary>
        /// Holds one entry per calendar ID, because UnlockCalendar returns early when the ID is
        /// already present. Entries are removed by CleanupCalendars, by a negative unlock-token
        /// deposit and by ResetCalendars.
        /// </summary>
        [TemplateOverride(true)]
        [Browsable(false)]
        public List<PlayerCalendarProgression> PlayerCalendars { get; set; } = new List<PlayerCalendarProgression>();

        /// <summary>
        /// Changed only through Activate or fast-access token 3. While it is false, the reward
        /// queries return false and UnlockCalendar, UnlockReward and CheckForCalendarUnlock return
        /// without changing anything.
        /// </summary>
        [TemplateOverride(true)]
        [Browsable(false)]
        public bool Unlocked { get; private set; } = false;

        /// <summary>
        /// Set by SendEvent when a calendar is added and by CheckLogin when a reward is pending;
        /// cleared only when UnlockReward claims a day.
        /// </summary>
        public bool HasCalendarUnlock { get; private set; } = false;

        /// <summary>
        /// Static, so handlers hear unlocks from every instance; SendEvent always passes an empty
        /// string.
        /// </summary>
        public static event EventHandler<string> OnCalendarUnlocked;

        public bool IsInit()
        {
            return initChecked;
        }

        public void SetInitCheck(bool set)
        {
            initChecked = set;
        }

        public override void OnStart()
        {
            base.OnStart();

            var inventory = base.World.GetGlobalComponent<InventoryComponent>();
            if (inventory != null)
            {
                // Removing the handler before adding it leaves exactly one subscription, because
                // OnReady runs the same pair again.
                inventory.OnDeposit -= OnInventoryDeposit;
                inventory.OnDeposit += OnInventoryDeposit;
            }
        }

        /// <summary>
        /// Detaches both handlers so a stopped component no longer reacts to deposits or level-ups.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            var inventory = base.World.GetGlobalComponent<InventoryComponent>();
            if (inventory != null)
            {
                inventory.OnDeposit -= OnInventoryDeposit;
            }

            var profile = base.World.GetPlayerProfile();
            if (profile != null)
            {
                profile.OnPlayerLeveledUp -= OnPlayerLevelUp;
            }
        }

        protected override void OnReady()
        {
            base.OnReady();

            var inventory = base.World.GetGlobalComponent<InventoryComponent>();
            if (inventory != null)
            {
                inventory.OnDeposit -= OnInventoryDeposit;
                inventory.OnDeposit += OnInventoryDeposit;
            }

            // The level-up handler is only needed to flip Unlocked on; once unlocked, OnReady
            // stops attaching it, though one attached earlier stays until OnStop.
            if (!Unlocked)
            {
                var profile = base.World.GetPlayerProfile();
                if (profile != null)
                {
                    profile.OnPlayerLeveledUp -= OnPlayerLevelUp;
                    profile.OnPlayerLeveledUp += OnPlayerLevelUp;
                }
            }

        }

        /// <summary>
        /// Runs for every inventory deposit and only acts on tokens that some calendar uses as its
        /// unlock token. A non-negative amount runs the login pass restricted to the calendars that
        /// token unlocks. A negative amount finds each held calendar for that token, sums the
        /// rewards of its days below the current Day, logs them, removes the entry, and at the end
        /// withdraws all those sums in one operation.
        /// </summary>
        public void OnInventoryDeposit(InventoryComponent.OperationContext context)
        {
            // Calendars with an empty unlock token are reached only through the level and date
            // rules in GetUnlockables, never through the inventory.
            var potentialUnlocks = RewardsCalendar.Table.Where(c => c.UnlockToken != "");
            foreach (var token in context.Tokens)
            {
                var cals = potentialUnlocks.Where(c => c.UnlockToken == token.Token.ID);
                if (cals.Count() > 0)
                {
                    if (token.Amount >= 0)
                    {
                        CheckLogin(ServerTime.Now, cals);
                    }
                    else
                    {
                        var inventory = base.World.GetGlobalComponent<InventoryComponent>();
                        var tokenTable = new BaseTokenTable();
                        foreach (var cal in cals)
                        {
                            // Copied into a new list so that PlayerCalendars.Remove inside the
                            // loop does not change the sequence being enumerated.
                            List<PlayerCalendarProgression> toRem = new List<PlayerCalendarProgression>(PlayerCalendars.Where(c => c.CalendarID == cal.CalendarID));
                            foreach (var rem in toRem)
                            {
                                // Pay out the last reward
                                GameDataTableList<RewardCalendarDays> days = RewardCalendarDays.GetCalendarDays(rem.CalendarID);
                                if (days != null)
                                {
                                    // Days below Day are the ones UnlockReward has already served,
                                    // because it claims the row matching Day and then increments
                                    // Day. Example: with Day at 3, rows whose Day is 0, 1 or 2 are
                                    // included.
                                    var daysToGet = days.Where(day => day.Day < rem.Day);
                                    // tokenTable collects totals across every removed calendar for
                                    // the single withdrawal below, while productTokenTable holds
                                    // only this calendar's share for its own transaction event.
                                    BaseTokenTable productTokenTable = new BaseTokenTable();
                                    foreach (var day in daysToGet)
                                    {
                                        if (day != null && day.Amount > 0)
                                        {
                                            var token2 = day.Reward.ToToken();
                                            // Scaled with the same GetTokenAmountScaled call that
                                            // UnlockReward applies to each day's deposit.
                                            var amount = GetTokenAmountScaled(token2, day.Amount);
                                            tokenTable.Add(token2, amount);
                                            productTokenTable.Add(token2, amount);
                                        }
                                    }

                                    // Log the DDNA event
                                    new GameEvent("transaction")
                                        .AddPlayerProgress(Player)
                                        .AddTransaction("CALENDAR", "calendarReward", "calendarMenu")
                                        .AddParam("productID", rem.CalendarID)
                                        .AddParam("calendarIndex", rem.Day)
                                        .AddParam("productsSpent", new Product())
                                        .AddProduct("productsReceived", productTokenTable, false)
                                        .Record();
                                }


                                PlayerCalendars.Remove(rem);
                            }
                        }
                        // Runs even when no held calendar matched, in which case the table is
                        // empty.
                        var opCtx = new InventoryComponent.OperationContext(tokenTable, InventoryComponent.OperationContext.EReason.CalendarReward, InventoryComponent.OperationContext.EInteraction.OnlyIfError);
                        inventory?.Withdraw(opCtx);
                    }
                }
            }
        }

        /// <summary>
        /// Both levels are ignored; any level change just re-runs the availability check while the
        /// feature is locked.
        /// </summary>
        public void OnPlayerLevelUp(int previousLevel, int newLevel)
        {
            if (!Unlocked)
            {
                Activate(IsAvailable());
            }
        }

        /// <summary>
        /// Order matters here. Activate runs first because the unlock and reward checks return
        /// early while Unlocked is false. New calendars are then added, and the queued ones after
        /// them. Cleanup runs after unlocking, so an entry that is already expired or has no days
        /// left is removed in the same pass. HasAnyReward then sees the final list. Visiting
        /// another player's profile skips the whole pass.
        /// </summary>
        public void CheckLogin(DateTime loginTime, IEnumerable<RewardCalendar> potentialUnlocks = null)
        {
            if (VisitedPlayer)
            {
                return;
            }

            Activate(IsAvailable());
            // A duration of 0 and a default end date leave each calendar's lifetime to its table
            // row.
            CheckForCalendarUnlock(loginTime, potentialUnlocks, 0, new DateTime());
            // A queued CalendarID may name a whole group; UnlockCalendarOrGroup decides which case
            // applies.
            while (ToUnlock.Count() > 0)
            {
                var cal = ToUnlock.First();
                ToUnlock.RemoveAt(0);
                UnlockCalendarOrGroup(cal.CalendarID, cal.MaxDays, cal.EndDate);
            }
            CleanupCalendars(loginTime);

            // Only raises the flag and never lowers it, so a flag already set by SendEvent stays
            // set even with nothing to claim.
            if (HasAnyReward(loginTime))
            {
                HasCalendarUnlock = true;
            }
        }

        /// <summary>
        /// Removes expired calendars, and finished ones whose table row has DeleteOnCompletion. For
        /// every removed calendar, the player's whole balance of its unlock token is withdrawn in
        /// one operation; the Contains check stops two calendars that share a token from adding it
        /// twice. Entries are removed after the withdrawal, and ForceRefreshCRM(0) runs when either
        /// step changed something.
        /// </summary>
        public void CleanupCalendars(DateTime loginTime)
        {
            var tokenTable = new BaseTokenTable();
            List<PlayerCalendarProgression> calsToRem = new List<PlayerCalendarProgression>(PlayerCalendars.Where(c => c.IsExpired(loginTime)));
            // GetRemainingDays is the number of distinct table days minus Day. Example: 7 distinct
            // days with Day at 7 gives 0, so the calendar counts as finished; a missing day list
            // gives -1 and also lands here.
            List<PlayerCalendarProgression> toRem = new List<PlayerCalendarProgression>(PlayerCalendars.Where(c => GetRemainingDays(c.CalendarID) <= 0));
            foreach (var cal in toRem)
            {
                var calData = RewardsCalendar.Table.Where(c => c.CalendarID == cal.CalendarID).FirstOrDefault();
                if (calData != null)
                {
                    if (calData.DeleteOnCompletion)
                    {
                        calsToRem.Add(cal);
                    }
                }
            }

            InventoryComponent inventory = base.World.GetGlobalComponent<InventoryComponent>();
            foreach (var cal in calsToRem)
            {
                var calData = RewardsCalendar.Table.Where(c => c.CalendarID == cal.CalendarID).FirstOrDefault();
                if (calData != null)
                {
                    // Takes the full current balance of the unlock token, not a single unit.
                    if (inventory.GetToken(calData.UnlockToken) > 0 && !tokenTable.Contains(calData.UnlockToken.ToToken()))
                    {
                        tokenTable.Add(calData.UnlockToken.ToToken(), inventory.GetToken(calData.UnlockToken));
                    }
                }
            }

            bool doSave = false;
            if (tokenTable.Count > 0)
            {
                var opCtx = new InventoryComponent.OperationContext(tokenTable, InventoryComponent.OperationContext.EReason.CalendarExpired, InventoryComponent.OperationContext.EInteraction.OnlyIfError);
                inventory?.Withdraw(opCtx);
                doSave = true;
            }

            foreach (var cal in calsToRem)
            {
                PlayerCalendars.Remove(cal);
                doSave = true;
            }

            if (doSave)
            {
                PlayerProfileComponent profile = base.World.GetPlayer();
                profile.ForceRefreshCRM(0);
            }
        }

        /// <summary>
        /// UnlockReward only edits entries and never adds or removes them, so iterating
        /// PlayerCalendars directly holds. Calendars already claimed today or expired are skipped
        /// inside UnlockReward.
        /// </summary>
        public void ClaimAllRewards(DateTime loginTime)
        {
            foreach (var cal in PlayerCalendars)
            {
                UnlockReward(cal.CalendarID, loginTime);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the table's CalendarType; an unknown ID is reported as
        /// not premium.
        /// </summary>
        public bool IsPremiumCalendar(string calendarID)
        {
            var rewardCalendar = RewardsCalendar.Table.Where(c => c.CalendarID == calendarID).FirstOrDefault();
            if (rewardCalendar != null)
            {
                if (rewardCalendar.CalendarType == "Premium")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A reward is pending only when the feature is on, the ID exists in the table and the
        /// player holds that calendar. It must also not have been claimed on loginTime's date and
        /// must not be expired. Finally, the days table needs a row for the current Day with a
        /// positive amount. Because only dates are compared, a new claim becomes possible at
        /// midnight of loginTime's clock.
        /// </summary>
        public bool HasReward(string calendarID, DateTime loginTime)
        {
            if (!Unlocked)
            {
                return false;
            }

            var unlockReward = RewardsCalendar.Table.Where(c => c.CalendarID == calendarID).FirstOrDefault();
            if (unlockReward == null)
            {
                return false;
            }

            PlayerCalendarProgression playerCalendar = PlayerCalendars.Where(c => c.CalendarID == calendarID).FirstOrDefault();
            if (playerCalendar == null || playerCalendar.LastLogin.Date == loginTime.Date || playerCalendar.IsExpired(loginTime))
            {
                return false;
            }
            else if (playerCalendar.LastLogin.Date == loginTime.Date)
            {
                return false;
            }

            GameDataTableList<RewardCalendarDays> days = RewardCalendarDays.GetCalendarDays(calendarID);
            if (days == null)
            {
                return false;
            }

            // Example: with Day at 2, the row numbered 2 decides. Once Day has passed the last
            // row, no row matches and no reward is reported.
            var calendarDay = days.Where(day => day.Day == playerCalendar.Day).FirstOrDefault();
            return calendarDay != null && calendarDay.Amount > 0;
        }

        public bool HasAnyReward(DateTime loginTime)
        {
            if (!Unlocked)
            {
                return false;
            }

            var calendars = PlayerCalendars.Select(c => c.CalendarID);
            foreach (string calendar in calendars)
            {
                if (HasReward(calendar, loginTime))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ignores calendarID and returns the time until the next midnight. Example: a loginTime of
        /// 18:30 gives 5 hours 30 minutes.
        /// </summary>
        public TimeSpan TimeToNextReward(string calendarID, DateTime loginTime)
        {
            DateTime nextLogin = (loginTime.Date + new TimeSpan(1, 0, 0, 0)).Date;
            return nextLogin.Date - loginTime;
        }

        /// <summary>
        /// duration and endDate pass straight to UnlockCalendar, where they override the table
        /// lifetime of every calendar unlocked by this call.
        /// </summary>
        public void CheckForCalendarUnlock(DateTime loginTime, IEnumerable<RewardCalendar> potentialUnlocks = null, int duration = 0, DateTime endDate = new DateTime())
        {
            if (!Unlocked)
            {
                return;
            }

            var unlockables = GetUnlockables(loginTime, potentialUnlocks);
            if (unlockables != null)
            {
                foreach (var unlockable in unlockables)
                {
                    UnlockCalendar(unlockable.CalendarID, duration, endDate);
                }
            }
        }

        /// <summary>
        /// With potentialUnlocks null, the whole table is scanned but token-gated calendars are
        /// excluded, so those come only through a deposit or a group or token lookup.
        /// Caller-supplied candidates may be token-gated. With skipUnlocked, held calendars are
        /// excluded, and so is every calendar whose group matches a held calendar's group. Returns
        /// null while locked.
        /// </summary>
        private IEnumerable<RewardCalendar> GetUnlockables(DateTime loginTime, IEnumerable<RewardCalendar> potentialUnlocks = null, bool skipUnlocked = true)
        {
            if (!Unlocked)
            {
                return null;
            }

            IEnumerable<string> alreadyUnlocked = new List<string>();
            IEnumerable<string> excludedGroups = new List<string>();
            if (skipUnlocked)
            {
                // Both queries are deferred and re-run for each candidate. A calendar that
                // UnlockCalendar adds while CheckForCalendarUnlock walks the result therefore
                // already excludes later candidates of its group in that same walk.
                alreadyUnlocked = PlayerCalendars.Select(c => c.CalendarID);
                excludedGroups = RewardsCalendar.Table?.Where(calendar => alreadyUnlocked.Contains(calendar.CalendarID) && !string.IsNullOrEmpty(calendar.CalendarGroup)).Select(c => c.CalendarGroup);
            }

            var excludeTokens = false;
            if (potentialUnlocks == null)
            {
                potentialUnlocks = RewardsCalendar.Table;
                excludeTokens = true;
            }
            // The player's level must lie within LevelMin..LevelMax inclusive, so LevelMin 5 and
            // LevelMax 10 admit levels 5 through 10. StartDate is compared as a full timestamp,
            // but EndDate by date only, so a calendar stays eligible through its whole end day.
            // Both strings are parsed with Convert.ToDateTime, which follows the current culture.
            return potentialUnlocks?.Where(calendar => (!excludeTokens || String.IsNullOrEmpty(calendar.UnlockToken))
                                                        && !alreadyUnlocked.Contains(calendar.CalendarID)
                                                        && !excludedGroups.Contains(calendar.CalendarGroup)
                                                        && calendar.LevelMin <= Player.Level && Player.Level <= calendar.LevelMax
                                                        && (String.IsNullOrEmpty(calendar.StartDate) || Convert.ToDateTime(calendar.StartDate) <= loginTime)
                                                        && (String.IsNullOrEmpty(calendar.EndDate) || loginTime.Date <= Convert.ToDateTime(calendar.EndDate).Date));
        }

        /// <summary>
        /// Claims the current Day of one held calendar, and refuses when it was already claimed on
        /// loginTime's date or has expired. Day and LastLogin are updated even when the calendar
        /// has no day list, in which case nothing is deposited.
        /// </summary>
        public void UnlockReward(string calendarID, DateTime loginTime)
        {
            if (!Unlocked)
            {
                return;
            }

            PlayerCalendarProgression playerCalendar = PlayerCalendars.FirstOrDefault(c => c.CalendarID == calendarID);
            if (playerCalendar == null || playerCalendar.LastLogin.Date == loginTime.Date || playerCalendar.IsExpired(loginTime))
            {
                return;
            }

            GameDataTableList<RewardCalendarDays> days = RewardCalendarDays.GetCalendarDays(playerCalendar.CalendarID);
            if (days != null)
            {
                var inventory = base.World.GetGlobalComponent<InventoryComponent>();
                var tokenTable = new BaseTokenTable();
                // A single day may have several rows, one per reward token; all rows for that day
                // are deposited together.
                var daysToGet = days.Where(day => day.Day == playerCalendar.Day);
                foreach (var day in daysToGet)
                {
                    if (day != null && day.Amount > 0)
                    {
                        var token = day.Reward.ToToken();
                        var amount = GetTokenAmountScaled(token, day.Amount);
                        tokenTable.Add(token, amount);
                    }
                }

                var opCtx = new InventoryComponent.OperationContext(tokenTable, InventoryComponent.OperationContext.EReason.CalendarReward, InventoryComponent.OperationContext.EInteraction.OnlyIfError);
                inventory?.Deposit(opCtx);

                // Log the DDNA event
                new GameEvent("transaction")
                        .AddPlayerProgress(Player)
                        .AddTransaction("CALENDAR", "calendarReward", "calendarMenu")
                        .AddParam("productID", calendarID)
                        .AddParam("calendarIndex", playerCalendar.Day)
                        .AddParam("productsSpent", new Product())
                        .AddProduct("productsReceived", tokenTable, false)
                        .Record();
            }

            // Update Player Calendar
            playerCalendar.Day++;
            // Stamping loginTime is what makes the same-date checks here and in HasReward refuse a
            // second claim that day.
            playerCalendar.LastLogin = loginTime;
            HasCalendarUnlock = false;
        }

        /// <summary>
        /// Creates a progress entry for a calendar the player does not hold yet, and returns
        /// without one when the table row is missing or sets neither an end date nor a duration. A
        /// caller's endDate replaces the end date unless it is default or MaxValue. A positive
        /// duration then sets MaxDays, so the entry expires at whichever limit comes first.
        /// SendEvent fires only when an entry is actually added.
        /// </summary>
        public void UnlockCalendar(string calendarID, int duration = 0, DateTime endDate = new DateTime())
        {
            if (!Unlocked)
            {
                return;
            }

            IEnumerable<PlayerCalendarProgression> playerCalendar = PlayerCalendars.Where(c => c.CalendarID == calendarID);
            if (playerCalendar.Count() > 0)
            {
                // Already exists a calendar with this id
                return;
            }

            PlayerCalendarProgression newCalendar = null;
            var calendarData = RewardsCalendar.Table.Where(c => c.CalendarID == calendarID).FirstOrDefault();
            if (calendarData == null)
            {
                return;
            }

            // End Date has priority over Duration
            if (!string.IsNullOrEmpty(calendarData.EndDate))
            {
                newCalendar = new PlayerCalendarProgression(calendarID, Convert.ToDateTime(calendarData.EndDate));
            }
            else if (calendarData.Duration > 0)
            {
                newCalendar = new PlayerCalendarProgression(calendarID, calendarData.Duration);
            }
            else
            {
                return;
            }

            if (endDate != default(DateTime) && endDate != DateTime.MaxValue)
            {
                newCalendar.EndDate = endDate;
            }

            if (duration > 0)
            {
                // An entry built from an end date still has StartDate at MinValue; left there,
                // IsExpired would count days from year 1 and treat the MaxDays limit as already
                // exceeded.
                if (newCalendar.StartDate == DateTime.MinValue)
                {
                    newCalendar.StartDate = ServerTime.Now;
                }
                newCalendar.MaxDays = duration;
            }

            PlayerCalendars.Add(newCalendar);
            SendEvent();
        }

        public bool IsCompleted(string calendarID)
        {
            if (!Unlocked)
            {
                return false;
            }

            PlayerCalendarProgression playerCalendar = PlayerCalendars.Where(c => c.CalendarID == calendarID).FirstOrDefault();
            if (playerCalendar == null)
            {
                return false;
            }

            // Complete once the current day is past the last reward day
            GameDataTableList<RewardCalendarDays> days = RewardCalendarDays.GetCalendarDays(calendarID);
            if (days == null)
            {
                return false;
            }

            // Example: rows numbered 0 to 6 make the calendar complete once Day reaches 7.
            var maxDayReward = days.OrderByDescending(c => c.Day);
            return playerCalendar.Day > maxDayReward.First().Day;
        }

        /// <summary>
        /// Runs after every successful UnlockCalendar; the raised flag tells the rest of the game a
        /// new calendar exists.
        /// </summary>
        public void SendEvent()
        {
            HasCalendarUnlock = true;
            OnCalendarUnlocked?.Invoke(this, "");
        }

        /// <summary>
        /// Returns a deferred query of the table rows whose CalendarGroup equals groupID, or null
        /// for an empty ID.
        /// </summary>
        public IEnumerable<RewardCalendar> GetCalendarsFromGroup(string groupID)
        {
            if (string.IsNullOrEmpty(groupID))
            {
                return null;
            }

            return RewardsCalendar.Table?.Where(calendar => !string.IsNullOrEmpty(calendar.CalendarGroup) && calendar.CalendarGroup == groupID);
        }

        /// <summary>
        /// The ID counts as a group when any table row uses it as CalendarGroup. In that case the
        /// group's calendars go through the normal eligibility filter with token-gated ones
        /// allowed. The first calendar added puts the group into the excluded set, so at most one
        /// calendar of the group is added per call. Otherwise the ID is unlocked as a single
        /// calendar.
        /// </summary>
        public void UnlockCalendarOrGroup(string ID, int duration, DateTime endDate)
        {
            if (string.IsNullOrEmpty(ID))
            {
                return;
            }

            IEnumerable<RewardCalendar> calsFromGroup = GetCalendarsFromGroup(ID);
            if (calsFromGroup != null && calsFromGroup.Count() > 0)
            {
                CheckForCalendarUnlock(ServerTime.Now, calsFromGroup, duration, endDate);
            }
            else
            {
                UnlockCalendar(ID, duration, endDate);
            }
        }

        public void Activate(bool unlock)
        {
            Unlocked = unlock;
        }

        /// <summary>
        /// Available once the player's level reaches the UnlockLevel of the building looked up from
        /// that string. With no profile the level is -1; with no building, the lifted comparison
        /// against null yields false.
        /// </summary>
        public bool IsAvailable()
        {
            int level = base.World.GetPlayerProfile()?.Level ?? -1;
            var building = "menu_login_bonus".ToBuilding();
            return building?.UnlockLevel <= level;
        }

        /// <summary>
        /// Clears progress only; Unlocked and HasCalendarUnlock keep their values.
        /// </summary>
        public void ResetCalendars()
        {
            PlayerCalendars.Clear();
        }

        /// <summary>
        /// Debug entry point: wipes the current player's calendars and immediately runs a login
        /// pass, so eligible calendars are added again from day zero.
        /// </summary>
        [Debug("Debug")]
        public static void ResetLoginCalendars()
        {
            PlayerProfileComponent profile = GameDll.World.GetPlayerProfile();
            var calendarComp = profile?.GetComponent<GameRewardCalendarComponent>();
            calendarComp?.ResetCalendars();
            calendarComp?.CheckLogin(ServerTime.Now);
        }

        /// <summary>
        /// Only SCToken amounts are scaled: the table amount is divided by the profile's SCScaling
        /// and rounded, and a missing or non-positive factor counts as 1. Example: 100 with a
        /// scaling of 1.5 gives Math.Round(66.67) = 67; exact halves round to the even neighbour.
        /// </summary>
        public int GetTokenAmountScaled(Game.Data.Token token, int amount)
        {
            if (token == Game.Data.Token.SCToken)
            {
                var scaling = base.World.GetPlayerProfile(FedId).Progression?.SCScaling ?? 1.0f;
                if (scaling <= 0)
                {
                    scaling = 1.0f;
                }

                return (int)Math.Round((float)amount / scaling);
            }

            return amount;
        }

        /// <summary>
        /// Lists the calendars this token unlocks that the player currently qualifies for,
        /// including ones already held because skipUnlocked is false. Returns null for an unknown
        /// token.
        /// </summary>
        public IEnumerable<RewardCalendar> GetCalendarsFromToken(DateTime loginTime, string tokenID)
        {
            var token = tokenID.ToToken();
            if (token == null)
            {
                return null;
            }

            var potentialCalendars = RewardsCalendar.Table.Where(c => c.UnlockToken == token.ID);
            return GetUnlockables(loginTime, potentialCalendars, false);
        }

        /// <summary>
        /// Counts distinct day numbers, not rows, so rows for days 1, 1, 2 and 3 give 3. Returns -1
        /// when the ID is not in the table or it has no day list.
        /// </summary>
        public int GetNumberOfDays(string calendarID)
        {
            if (RewardsCalendar.Table.Where(c => c.CalendarID == calendarID).Count() == 0)
            {
                return -1;
            }

            var dayList = RewardCalendarDays.GetCalendarDays(calendarID);
            if (dayList == null)
            {
                return -1;
            }

            return dayList.Select(x => x.Day).Distinct().Count();
        }

        /// <summary>
        /// Groups the rows by reward token ID. Amount sums the raw, unscaled table amounts and Days
        /// counts the rows. Example: a reward X on two days with 50 each gives Days 2 and Amount
        /// 100.
        /// </summary>
        public Dictionary<string, CalendarReward> GetRewards(string calendarID)
        {
            Dictionary<string, CalendarReward> rewards = new Dictionary<string, CalendarReward>();
            var dayList = RewardCalendarDays.GetCalendarDays(calendarID);
            if (dayList == null)
            {
                return rewards;
            }

            foreach (RewardCalendarDays reward in dayList)
            {
                if (rewards.ContainsKey(reward.Reward))
                {
                    rewards[reward.Reward].Amount += reward.Amount;
                    rewards[reward.Reward].Days += 1;
                }
                else
                {
                    rewards[reward.Reward] = new GameRewardCalendarComponent.CalendarReward() { Days = 1, Amount = reward.Amount };
                }
            }

            return rewards;
        }

        /// <summary>
        /// True when the player holds any calendar that this token unlocks; false for an unknown
        /// token.
        /// </summary>
        public bool IsAlreadyPurchased(string tokenID)
        {
            var token = tokenID.ToToken();
            if (token == null)
            {
                return false;
            }

            var calendarIDs = RewardsCalendar.Table.Where(c => c.UnlockToken == token.ID).Select(c => c.CalendarID);
            foreach (PlayerCalendarProgression playerCalendar in PlayerCalendars)
            {
                if (calendarIDs.Contains(playerCalendar.CalendarID))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For a held calendar this is distinct days minus Day; otherwise it is all days. A missing
        /// day list gives -1, and because GetNumberOfDays can return -1 itself, the result can be
        /// negative.
        /// </summary>
        public int GetRemainingDays(string calendarID)
        {
            var dayList = RewardCalendarDays.GetCalendarDays(calendarID);
            if (dayList == null)
            {
                return -1;
            }

            var cal = PlayerCalendars.Where(c => c.CalendarID == calendarID).FirstOrDefault();
            if (cal != null)
            {
                return GetNumberOfDays(calendarID) - cal.Day;
            }
            else
            {
                return GetNumberOfDays(calendarID);
            }
        }

        /// <summary>
        /// One player's progress in one calendar. Day is the next day number to claim, and
        /// LastLogin is the time of the last claim. StartDate, EndDate and MaxDays bound the
        /// lifetime checked by IsExpired, where MinValue, MaxValue and 0 mean no limit.
        /// </summary>
        public class PlayerCalendarProgression
        {
            public string CalendarID { get; set; } = "";
            public int Day { get; set; } = 0;
            /// <summary>
            /// Starts one day before creation, so the same-date checks treat a new entry as not yet
            /// claimed today and the first day can be claimed at once.
            /// </summary>
            public DateTime LastLogin { get; set; } = (ServerTime.Now - new TimeSpan(1, 0, 0, 0));


            public DateTime StartDate = DateTime.MinValue; // Start date
            public DateTime EndDate = DateTime.MaxValue; // End date
            public int MaxDays = 0; // Max number of days to get out of this calendar

            /// <summary>
            /// Leaves CalendarID empty; every other member keeps its initializer.
            /// </summary>
            public PlayerCalendarProgression()
            {
                Day = 0;
            }

            private PlayerCalendarProgression(String id)
            {
                CalendarID = id;
                Day = 0;
            }


            public PlayerCalendarProgression(String id, int duration) : this(id)
            {
                StartDate = ServerTime.Now;
                MaxDays = duration;
            }

            public PlayerCalendarProgression(String id, System.DateTime endDate) : this(id)
            {
                EndDate = endDate;
            }

            /// <summary>
            /// Compares dates only. Example: with StartDate on the 1st and MaxDays 7, the 8th is 7
            /// days later and still valid, while the 9th is 8 days later and expired.
            /// </summary>
            public bool IsExpired(DateTime loginTime)
            {
                return (loginTime.Date > EndDate.Date
                        || (MaxDays != 0 && (loginTime.Date - StartDate.Date).Days > MaxDays));
            }

        }

        /// <summary>
        /// Per-token totals built by GetRewards: Days is the number of rows for that token and
        /// Amount the sum of their amounts.
        /// </summary>
        public class CalendarReward
        {
            public int Days { get; set; } = 0;
            public int Amount { get; set; } = 0;

            public CalendarReward()
            {
            }
        }

        /// <summary>
        /// Writes a field chosen by numeric token. A non-zero level is handed to the base class's
        /// SetFastValueAtLevel with one less level, and tokens 1 to 4 match the entries of
        /// __FastAccessMap. Any other token at level 0 throws FastAccessException.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) base.SetFastValueAtLevel(token, level - 1, value); else switch (token)
            {
                case 1:
                    initChecked = (bool)value;
                    break;
                case 2:
                    PlayerCalendars = (List<PlayerCalendarProgression>)value;
                    break;
                case 3:
                    Unlocked = (bool)value;
                    break;
                case 4:
                    HasCalendarUnlock = (bool)value;
                    break;
                default:
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Read counterpart of SetFastValue with the same token numbers and level handling; bool
        /// fields come back boxed.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            object result_layers;
            if (level != 0) result_layers = base.GetFastValueAtLevel(token, level - 1); else switch (token)
            {
                case 1:
                    result_layers = initChecked;
                    break;
                case 2:
                    result_layers = PlayerCalendars;
                    break;
                case 3:
                    result_layers = Unlocked;
                    break;
                case 4:
                    result_layers = HasCalendarUnlock;
                    break;
                default:
                    throw new FastAccessException(token);
            }

            return result_layers;
        }

        /// <summary>
        /// Resolves a (type, member) key to a token and stores the level in bits 24 and up; keys
        /// not in this class go to GameComponent with level plus one. Example: Unlocked at level 2
        /// gives 3 | (2 &lt;&lt; 24) = 33554435. Synchronized makes the lazy creation of the map
        /// run on one thread at a time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(4) { [new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.GameRewardCalendarComponent", "initChecked")] = 1, [new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.GameRewardCalendarComponent", "PlayerCalendars")] = 2, [new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.GameRewardCalendarComponent", "Unlocked")] = 3, [new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.GameRewardCalendarComponent", "HasCalendarUnlock")] = 4 };
            int result;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result = GameComponent.GetFastAccessToken(fastTokenKey, level + 1); else result |= level << 24;
            return result;
        }
    }
}
