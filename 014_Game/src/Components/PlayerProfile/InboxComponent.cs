/*
 * Keeps the player's inbox by merging CRM newsfeed items and gift messages into one Messages list
 * that tracks read, claim and expiry state. OnReady subscribes to CRM refreshes, CRM pointcut
 * actions and incoming secure messages. Refreshes go through ProcessNewsfeed and then
 * BuildMessageList. Gifts from pointcuts and secure messages are either stored as gift messages
 * through CreateGiftMessage or claimed at once through AutoClaimGifts, and both paths deposit
 * items via DepositGifts. Profile-reset gifts that carry message data wait in _queuedResets until
 * OnUpdate sees UIReadyForError set, and two counters supply the ids for messages and gifts.
 */
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.Messaging;
using static EngineOnline.OnlinePlatform.StandardCrm;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Attributes;
using Game.Components.CRM;
using Game.Components.Legal;
using Game.Components.Settings;
using Game.Data;
using Game.Data.Extensions;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Game.Components.PlayerProfile
{
    /// <summary>
    /// News and Gifts hold the source records; Messages is what the player sees, and each entry
    /// links to at most one news record by NewsID and one gift message by GiftID.
    /// </summary>
    [Component("Game Specific/Online/Inbox")]
    public class InboxComponent : GameComponent, IFastAccess
    {
        #region Fields

        /// <summary>
        /// Built from the CRM newsfeed; items that drop out of the feed are flagged with
        /// ForceExpireNews instead of being removed here.
        /// </summary>
        [TemplateOverride(true)]
        [Browsable(false)]
        public List<NewsFeedInstance> News { get; set; } = new List<NewsFeedInstance>();

        /// <summary>
        /// Gift messages are identified by ID (a trigger counter value) plus Group;
        /// BuildMessageList wraps each one in an inbox message.
        /// </summary>
        [TemplateOverride(true)]
        [Browsable(false)]
        public List<GiftMessageInstance> Gifts { get; set; } = new List<GiftMessageInstance>();

        /// <summary>
        /// Entries leave this list only in ClearExpiredMessages (or the clear cheat), which also
        /// drops their linked news and gift records.
        /// </summary>
        [Browsable(false)]
        [TemplateOverride(true)]
        public List<InboxMessageInstance> Messages { get; set; } = new List<InboxMessageInstance>();

        /// <summary>
        /// Post-incremented when BuildMessageList creates an entry, so ids run 1, 2, 3 and so on;
        /// since it starts at 1 it never hands out 0, which MarkMessageAsRead treats as every
        /// message.
        /// </summary>
        [Browsable(false)]
        [TemplateOverride(true)]
        public int CurrentMessageID { get; set; } = 1;

        /// <summary>
        /// Consumed once per pointcut gift group, per customer-care message and per secure gift
        /// message; the value taken becomes a gift message ID.
        /// </summary>
        [Browsable(false)]
        [TemplateOverride(true)]
        public int CurrentPointcutTriggerID { get; set; } = 1;

        /// <summary>
        /// Days from reading or claiming until a message expires; a message read at time T gets
        /// ExpirationDate T plus 10 days with the default.
        /// </summary>
        [TemplateIgnore(true)]
        public int MessageExpireDays { get; set; } = 10;
        
        /// <summary>
        /// Reset gifts that carry MessageData wait here keyed by data.Id, so a second message with
        /// the same Id replaces the first; writers lock the dictionary and _HandleResets takes the
        /// same monitor.
        /// </summary>
        private Dictionary<string, ResetGiftInfo> _queuedResets = new Dictionary<string, ResetGiftInfo>();
        
        /// <summary>
        /// Arguments captured so a deferred DepositGifts or profile reset can run later with the
        /// original data, items, source and context.
        /// </summary>
        private class ResetGiftInfo
        {
            public MessageData data;
            public List<GiftItemInstance> items;
            public EMessageSource source;
            public string context;
        }
        #endregion
        #region Components

        /// <summary>
        /// Resolved anew on every access from the CRM world for FedId; either step can yield null,
        /// so callers check it.
        /// </summary>
        private EngineOnline.Engine.CRMComponent crm => CRMExtensions.GetCRM(World)?.GetUserComponent<CRMComponent>(FedId);

        /// <summary>
        /// Null whenever crm is null; handed to FetchAssets for news items.
        /// </summary>
        public GameCRMAssetsComponent AssetManager => crm?.GetComponent<GameCRMAssetsComponent>();

        private GameMessagingManager messagingManager => World.GetGlobalComponent<GameMessagingManager>();

        #endregion

        #region NewsFeed

        /// <summary>
        /// Raised from CreateGiftMessage for each gift message that is created or updated, before
        /// the message list is rebuilt.
        /// </summary>
        public event EventHandler<GiftMessageInstance> OnGiftAdded;
        /// <summary>
        /// Raised by the cheat helpers and ClearExpiredMessages; BuildMessageList does not raise
        /// it.
        /// </summary>
        public event EventHandler OnInboxUpdated;

        /// <summary>
        /// On each CRM refresh the stored news is reconciled with the new feed and inbox entries
        /// are added for anything new; expired entries stay until ClearExpiredMessages runs.
        /// </summary>
        private void Crm_CrmRefreshAttempted(object sender, EngineOnline.OnlinePlatform.StandardCrm.Data e)
        {
            ProcessNewsfeed(e.NewsFeed);
            BuildMessageList();
        }

        /// <summary>
        /// Every stored news item is first flagged as force-expired, then FindAndCreateNews clears
        /// the flag for items still in the feed. With A and B stored and a feed of B and C, A stays
        /// flagged, B is refreshed and C is added. A null feed or item list leaves everything
        /// flagged.
        /// </summary>
        private void ProcessNewsfeed(NewsFeedData newsFeed)
        {
            News.ForEach(x => x.ForceExpireNews = true);

            if (newsFeed == null || newsFeed.Items == null)
            {
                return;
            }

            foreach (NewsFeedItem ni in newsFeed.Items)
            {
                FindAndCreateNews(ni);
            }
        }


        /// <summary>
        /// Linear scan returning the first match or null.
        /// </summary>
        public NewsFeedInstance GetNews(String newsID)
        {
            return News.FirstOrDefault(x => x.NewsID == newsID);
        }

        /// <summary>
        /// Reuses the stored item with the same id or makes a new one, then copies every field from
        /// the CRM item, so later CRM edits overwrite local values. A feed item with an empty Id
        /// gets a fresh GUID, so it never matches an earlier copy and is added again on each
        /// refresh.
        /// </summary>
        private NewsFeedInstance FindAndCreateNews(NewsFeedItem crmNews)
        {
            Boolean newNews = false;

            String newsID = crmNews.Id;

            if (String.IsNullOrEmpty(newsID))
            {
                newsID = Guid.NewGuid().ToString();
            }

            NewsFeedInstance existingNews = GetNews(newsID);

            if (existingNews == null)
            {
                existingNews = new NewsFeedInstance { NewsID = newsID };
                newNews = true;
            }

            if (existingNews != null)
            {
                existingNews.ForceExpireNews = false;
                existingNews.BackgroundImage = crmNews.GetCustomFieldValue<String>("backgroundImage");
                existingNews.IsPinned = crmNews.GetCustomFieldValue<Boolean>("pinned");
                existingNews.ShowOnLaunch = crmNews.GetCustomFieldValue<Boolean>("showOnLaunch");
                existingNews.CreatedDateTime = crmNews.CreationDate;
                existingNews.EndDateTime = crmNews.EndDate;
                existingNews.Text = crmNews.Body;
                existingNews.Title = crmNews.Title;
                existingNews.Video = crmNews.YouTubeLink;
                existingNews.Redirection = crmNews.RedirectLink;
                existingNews.AssetName = crmNews.AssetName;
                // Assets are fetched again on every update, using whatever AssetManager resolves
                // to at that moment.
                existingNews.FetchAssets(AssetManager);

                // New items are added only after all their fields are set.
                if (newNews)
                {
                    News.Add(existingNews);
                }
            }

            return existingNews;
        }

        /// <summary>
        /// Looks the id up in the current CRM config; returns null when there is no CRM component
        /// or no feed item with that id.
        /// </summary>
        private NewsFeedInstance FindAndCreateNews(String newsID)
        {
            if (crm == null)
            {
                return null;
            }

            NewsFeedItem crmNews = crm.CrmConfig.NewsFeed.Items.Find(x => x.Id == newsID);

            if (crmNews == null)
            {
                return null;
            }

            return FindAndCreateNews(crmNews);
        }

        /// <summary>
        /// Set only as a side effect of reading ShowOnStartup; 0 means no particular message should
        /// open.
        /// </summary>
        public int ShowOnStartupMessageID { get; private set; } = 0;
        /// <summary>
        /// Recomputed on every read, so read this before ShowOnStartupMessageID.
        /// </summary>
        public bool ShowOnStartup => DetectStartupMethod();

        /// <summary>
        /// An unread message marked ShowOnLaunch wins whatever StartupMethod says and records its
        /// id. Otherwise none gives false, always gives true, and content gives true only if some
        /// message is unread. For example, with StartupMethod none and an unread ShowOnLaunch
        /// message with ID 7, the result is true and ShowOnStartupMessageID is 7.
        /// </summary>
        private Boolean DetectStartupMethod()
        {
            ShowOnStartupMessageID = 0;

            InboxMessageInstance unreadMsg = Messages.FirstOrDefault(x => !x.IsRead && x.ShowOnLaunch);
            if (unreadMsg != null)
            {
                ShowOnStartupMessageID = unreadMsg.ID;
                return true;
            }

            if (StartupMethod == EInboxStartupMethod.none)
            {
                return false;
            }

            if (StartupMethod == EInboxStartupMethod.always)
            {
                return true;
            }

            return Messages.Any(x => !x.IsRead);
        }

        #endregion

        #region Gift messages

        /// <summary>
        /// Fallback rule used by DetectStartupMethod when no unread message asks to be shown on
        /// launch.
        /// </summary>
        [TemplateIgnore(true)]
        public EInboxStartupMethod StartupMethod { get; set; } = EInboxStartupMethod.none;

        public enum EInboxStartupMethod
        {
            none,
            content,
            always
        }

        public enum EAutoClaimResult
        {
            depositGifts,
            profileReset
        }

        /// <summary>
        /// Customer-care lookups match on group alone because CreateCustomerCareMessage passes a
        /// new counter value on each call; a repeated id therefore reuses the existing gift. A new
        /// gift takes the given trigger id and group.
        /// </summary>
        private GiftMessageInstance FindOrCreateGiftMessage(String group, int pointcutTriggerID, EMessageSource messageSource)
        {
            // Find based on group + trigger id
            GiftMessageInstance gift = Gifts.FirstOrDefault(x => pointcutTriggerID == x.ID && group == x.Group);

            // Overwrite for customer care gifts
            if (messageSource == EMessageSource.CustomerCare)
            {
                gift = Gifts.FirstOrDefault(x => x.Group == group);
            }

            // create new object, a new gift has arrived!
            if (gift == null)
            {
                gift = new GiftMessageInstance { ID = pointcutTriggerID, Group = group, MessageSource = messageSource };
                Gifts.Add(gift);
            }

            return gift;
        }

        /// <summary>
        /// Goes through the customer-care path with a random GUID as group, so each call creates a
        /// separate gift.
        /// </summary>
        public void Cheat_AddGift(String text, List<GiftItemInstance> items)
        {
            CreateCustomerCareMessage(Guid.NewGuid().ToString(), text, items, "customer_care");
            OnInboxUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Empties all three lists, then asks for a CRM config refresh without awaiting it; that
        /// refresh's event repopulates the news.
        /// </summary>
        public void Cheat_ClearMessages()
        {
            Gifts.Clear();
            News.Clear();
            Messages.Clear();
            crm.RefreshCrmConfig(World.CancellationToken).FireAndForgetTask();
            OnInboxUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// An empty description or a null list keeps the values already stored, so updating an
        /// existing gift does not blank its text or items. OnGiftAdded fires for existing gifts
        /// too, and the inbox is rebuilt on every call.
        /// </summary>
        public GiftMessageInstance CreateGiftMessage(EMessageSource messageSource, String group = "", int pointcutTriggerID = 0, String description = "", List<GiftItemInstance> gifts = null)
        {
            GiftMessageInstance gift = FindOrCreateGiftMessage(group, pointcutTriggerID, messageSource);

            if (gift != null)
            {
                if (!string.IsNullOrEmpty(description))
                {
                    gift.Description = description;
                }

                if (gifts != null)
                {
                    gift.Gifts = gifts;
                }

                OnGiftAdded?.Invoke(this, gift);
            }

            BuildMessageList();

            return gift;
        }

        /// <summary>
        /// An id of 0 marks every message whose CanBeMarkAsRead is set and always returns true,
        /// even when none match. Any other id returns false if the message is missing or cannot be
        /// marked. The work is synchronous: the callback runs before the completed task is
        /// returned.
        /// </summary>
        public Task<Boolean> MarkMessageAsRead(int messageID = 0, Action<Boolean> callback = null)
        {
            Boolean returnApply = false;
            List<InboxMessageInstance> markAsRead = null;

            if (messageID == 0)
            {
                // mark all inbox message
                markAsRead = Messages.Where(x => x.CanBeMarkAsRead).ToList();
                TrackInboxInteraction(null);
            }
            else
            {
                // mark unique inbox message
                InboxMessageInstance msgInstance = Messages.FirstOrDefault(x => x.ID == messageID && x.CanBeMarkAsRead);

                if (msgInstance != null)
                {
                    TrackInboxInteraction(msgInstance);
                }

                // Wraps the single match in a one-item list so both branches share the loop below.
                markAsRead = (msgInstance == null) ? null : msgInstance.Yield().ToList();
            }

            // apply changes
            if (markAsRead != null)
            {
                foreach (InboxMessageInstance msg in markAsRead)
                {
                    msg.IsRead = true;
                    msg.ReadDateTime = ServerTime.Now;

                    // Plain messages start their expiry countdown when read; gift messages keep
                    // their expiration here, and ClaimGifts sets it at claim time.
                    if (msg.GiftMessage == null)
                    {
                        msg.ExpirationDate = msg.ReadDateTime.AddDays(MessageExpireDays);
                    }
                }

                returnApply = true;
            }

            callback?.Invoke(returnApply);
            return Task.FromResult(returnApply);
        }

        /// <summary>
        /// Claims only a message that has gifts and is neither claimed nor expired; the items go
        /// through DepositGifts with context "MailBox". Pinned messages get no expiry date. Nothing
        /// is awaited, so the task is already complete on return. For an unknown id the callback
        /// receives false and null.
        /// </summary>
        public async Task<Boolean> ClaimGifts(int messageID, Action<Boolean, InboxMessageInstance> callback = null)
        {
            Boolean success = false;

            InboxMessageInstance messageInstance = Messages.FirstOrDefault(x => messageID == x.ID);
            if (messageInstance != null)
            {
                if (messageInstance.HasGifts && !messageInstance.IsClaimed && !messageInstance.IsExpired)
                {
                    DepositGifts(messageInstance.GiftMessage.Gifts, messageInstance.Text, messageInstance.GiftMessage.MessageSource, "MailBox");

                    messageInstance.GiftMessage.IsClaimed = true;

                    if (!messageInstance.IsPinned)
                    {
                        messageInstance.ReadDateTime = ServerTime.Now;
                        messageInstance.ExpirationDate = messageInstance.ReadDateTime.AddDays(MessageExpireDays);
                    }

                    success = true;
                }
            }

            callback?.Invoke(success, messageInstance);
            return success;
        }

        /// <summary>
        /// Collects ordinary items into one token table and makes a single deposit, which is
        /// tracked. Special Age gifts clear the stored age right away and defer a legal-manager
        /// reset to the error's completion action. Reset errors are raised after the deposit:
        /// currency first, then age.
        /// </summary>
        private void DepositGifts(List<GiftItemInstance> gifts, String text, EMessageSource source, String context)
        {
            var resetCurrency = false;
            var resetAge = false;
            Action resetAgeCallback = null;
            
            var inventory = Inventory;
            var itemTable = new Game.Utils.TokenTables.BaseTokenTable();
            foreach (GiftItemInstance gift in gifts)
            {
                if (gift.IsSpecialGift == false)
                {
                    switch (gift.Operation)
                    {
                        case GiftItemInstance.EGiftOperation.Add:
                            itemTable.Add(gift.TokenId.ToToken(), gift.Quantity, false);
                            break;

                        case GiftItemInstance.EGiftOperation.Set:
                            // Set turns an absolute target into a delta against the current
                            // inventory: with a target of 100 and 250 held, the table gets -150.
                            int currentQuantity = inventory.GetToken(gift.TokenId.ToToken());
                            itemTable.Add(gift.TokenId.ToToken(), gift.Quantity - currentQuantity, false);
                            resetCurrency = true;
                            break;
                    }
                }
                else
                {
                    switch (gift.Special)
                    {
                        case GiftItemInstance.ESpecialGIft.Age:
                            // The profile is taken from GameDll.World here rather than from this
                            // component's World.
                            PlayerProfileComponent playerProfile = GameDll.World.GetProfileComponent<PlayerProfileComponent>(FedId);
                            if(playerProfile != null)
                            {
                                playerProfile.SetAgeAndGender(0, null, GameDll.World.CancellationToken);
                            }
                            GreaseSettingsComponent settingsComponent = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
                            if(settingsComponent?.SavedSettings != null)
                            {
                                settingsComponent.SavedSettings.UserAge = 0;
                                settingsComponent.SaveToFile();
                            }
                            resetAge = true;
                            // Deferred, not run now; it travels with the Age ResetProfileError
                            // raised below.
                            resetAgeCallback = () =>
                            {
                                World.GetGlobalComponent<LegalManagerComponent>()?.Reset();
                            };
                            break;
                    }
                }
            }

            // An empty table (all items special) makes no deposit and records no transaction.
            if (itemTable.Count > 0)
            {
                var depositContext = new InventoryComponent.OperationContext(itemTable, InventoryComponent.OperationContext.EReason.Gift);

                Inventory.Deposit(depositContext);
                TrackingGift(itemTable, source, context);
            }

            if (resetCurrency)
            {
                RaiseGameError(new ResetProfileError(GiftItemInstance.ESpecialGIft.CurrencyReset, text));
            }

            if (resetAge)
            {
                RaiseGameError(new ResetProfileError(GiftItemInstance.ESpecialGIft.Age, text, resetAgeCallback));
            }
        }

        #endregion

        #region DeltaDNA

        /// <summary>
        /// A null message records a "Mark all as read" action; otherwise it records "read message".
        /// </summary>
        private void TrackInboxInteraction(InboxMessageInstance message)
        {
            GameEvent e = new GameEvent("uiInteraction")
                .AddParam("UIAction", message == null ? "Mark all as read" : "read message")
                .AddParam("UIName", "inbox")
                .AddParam("UILocation", "inbox")
                .AddParam("UIType", "promotion message");

            DDNA.Instance.RecordEvent(e);
        }

        /// <summary>
        /// Records a transaction with empty player progress and empty spent and received products.
        /// </summary>
        private void TrackingResetProfileGift()
        {
            this.Record(new GameEvent("transaction").AddEmptyPlayerProgress(Player).AddTransaction("Reset Profile Gift", "customer service gifting").AddParam("productsSpent", new Product()).AddParam("productsReceived", new Product()));
        }

        /// <summary>
        /// The transaction label is "inbox gifting" only for CRM gifts; customer-care and other
        /// sources are labelled "customer service gifting".
        /// </summary>
        private void TrackingGift(Game.Utils.TokenTables.BaseTokenTable itemTable, EMessageSource source, String context)
        {
            this.Record(new GameEvent("transaction").AddPlayerProgress(Player).AddTransaction("Claim Gift", source == EMessageSource.CRM ? "inbox gifting" : "customer service gifting", context).AddParam("productsSpent", new Product()).AddProduct("productsReceived", itemTable));
        }
        #endregion

        #region Hub

        #region Build News, Gifts and GiftMessage into a single list to represent the Inbox

        /// <summary>
        /// Safe to call repeatedly, because existing entries are reused and only their links
        /// refresh. For each gift it looks for an entry with the same GiftID, or a news-only entry
        /// whose NewsID equals the gift's Group, so a pointcut group "x" and a news item "x" share
        /// one entry. Any news item without an entry then gets its own.
        /// </summary>
        private void BuildMessageList()
        {
            foreach (GiftMessageInstance giftMessage in Gifts)
            {
                InboxMessageInstance giftInboxMessage = Messages.FirstOrDefault(x => x.GiftID == giftMessage.ID || (!string.IsNullOrEmpty(x.NewsID) && !x.HasGifts && x.NewsID == giftMessage.Group));

                if (giftInboxMessage == null)
                {
                    // ReceivedDateTime is the time of this first build, not when the gift was
                    // sent.
                    giftInboxMessage = new InboxMessageInstance { ID = CurrentMessageID++, GiftID = giftMessage.ID, ReceivedDateTime = ServerTime.Now, NewsID = giftMessage.Group };
                    Messages.Add(giftInboxMessage);
                }

                giftInboxMessage.GiftID = giftMessage.ID;
                // The lookup stays null when no news item has the gift's group as its id.
                giftInboxMessage.News = GetNews(giftInboxMessage.NewsID);
                giftInboxMessage.GiftMessage = giftMessage;
            }

            foreach (NewsFeedInstance news in News)
            {
                InboxMessageInstance newsInboxMessage = Messages.FirstOrDefault(x => x.NewsID == news.NewsID);

                if (newsInboxMessage == null)
                {
                    newsInboxMessage = new InboxMessageInstance { ID = CurrentMessageID++, ReceivedDateTime = ServerTime.Now, NewsID = news.NewsID };
                    Messages.Add(newsInboxMessage);
                }

                newsInboxMessage.News = GetNews(newsInboxMessage.NewsID);
            }
        }

        /// <summary>
        /// Removing the linked news and gift records too keeps the next BuildMessageList from
        /// creating a fresh entry for them out of the stored lists. OnInboxUpdated fires even when
        /// nothing was removed.
        /// </summary>
        public void ClearExpiredMessages()
        {
            // Cleaning up all expired messages
            Messages.RemoveAll(g =>
            {
                bool result = g.IsExpired;
                if (result == true)
                {
                    if (g.News != null)
                        News.Remove(g.News);
                    if (g.GiftMessage != null)
                        Gifts.Remove(g.GiftMessage);
                }
                return result;
            });
            OnInboxUpdated?.Invoke(this, new EventArgs());
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Carries the reset type, the text to show and an optional action handed on with the
        /// error.
        /// </summary>
        public class ResetProfileError : GameError
        {
            public GiftItemInstance.ESpecialGIft ResetType { get; } = GiftItemInstance.ESpecialGIft.None;
            public Action ActionOnComplete { get; } = null;
            public override string Message { get; } = "";

            public ResetProfileError(GiftItemInstance.ESpecialGIft resetType, string message, Action actionOnComplete = null)
            {
                ResetType = resetType;
                ActionOnComplete = actionOnComplete;
                Message = message;
            }
        }
        #endregion

        /// <summary>
        /// Queued reset gifts are drained from the update loop.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            _HandleResets();
        }

        /// <summary>
        /// Static, so it is shared by every inbox instance; nothing is drained from the queue until
        /// it is set.
        /// </summary>
        public static bool UIReadyForError { get; set; } = false;

        /// <summary>
        /// TryEnter keeps the update from blocking; if another thread holds the monitor, the queue
        /// is tried again on the next update. When any entry holds a ProfileReset item, the whole
        /// batch becomes one profile reset and no item is deposited. Otherwise each entry is
        /// deposited and the profile is saved once. The queue is cleared in finally, even if a step
        /// throws.
        /// </summary>
        private void _HandleResets()
        {
            if (_queuedResets.Count > 0 && UIReadyForError)
            {
                if(Monitor.TryEnter(_queuedResets))
                {
                    try
                    {
                        var resets = _queuedResets.Values;
                        var reset = resets.Where(r => r.items.Any(i => i.Special == GiftItemInstance.ESpecialGIft.ProfileReset));
                        // Every queued entry goes through DepositGifts, including entries that
                        // also contain plain items.
                        var mixedGifts = resets;


                        // Deleting the queued secure messages starts in both branches and covers
                        // every entry.
                        var deleteTask = messagingManager.DeleteSecureMessages(
                            resets.Select(r => r.data), CancellationToken.None
                        );
                        if (reset.Any())
                        {
                            var first = reset.First();
                            var message = first.data.Message;

                            var resetTask = World.GetGlobalComponent<GameClientComponent>().ResetProfile(false, CancellationToken.None);

                            // The completion action waits for both the reset and the deletions
                            // before closing the app.
                            var actionOnComplete = new Action(async () =>
                            {
                                await Task.WhenAll(resetTask, deleteTask);

                                World.KillApp();
                            });

                            // Track reset gifts only
                            TrackingResetProfileGift();

                            RaiseGameError(new ResetProfileError(GiftItemInstance.ESpecialGIft.ProfileReset, message, actionOnComplete));
                        }
                        else
                        {
                            foreach (var paramSet in mixedGifts)
                            {
                                DepositGifts(paramSet.items, paramSet.data.Message, paramSet.source, paramSet.context);
                                // An entry made only of special items also gets an error typed by
                                // its first item's Special value; for example, an entry holding
                                // just an Age item.
                                if (paramSet.items.All(i => i.Special != GiftItemInstance.ESpecialGIft.None))
                                    RaiseGameError(new ResetProfileError(paramSet.items.First().Special, paramSet.data.Message));
                            }
                            World.GetProfileComponent<PlayerProfileComponent>(FedId)?.Save();
                        }

                    }
                    finally
                    {
                        _queuedResets.Clear();
                        Monitor.Exit(_queuedResets);
                    }

                }
            }
        }

        /// <summary>
        /// There are three routes. ProfileReset with data is queued, and without data the reset
        /// starts now with an error whose action awaits it and closes the app. Other reset items
        /// with data are queued so their deposit waits for UIReadyForError. Everything else,
        /// including reset items without data, is deposited at once and the profile saved.
        /// </summary>
        public void AutoClaimGifts(List<GiftItemInstance> gifts, String text, EMessageSource source, String context = "", MessageData data = null)
        {
            if(gifts.Any(g => g.Special == GiftItemInstance.ESpecialGIft.ProfileReset))
            {
                if (data != null)
                {
                    lock (_queuedResets)
                    {
                        // Keyed by message Id, so redelivery of the same message overwrites rather
                        // than duplicates.
                        _queuedResets[data.Id] = new ResetGiftInfo {
                            items = gifts,
                            data = data,
                            source = source,
                            context = context
                        };
                    }
                }
                else
                {
                    // Track reset gifts only
                    TrackingResetProfileGift();

                    var resetProfileTask = World.GetGlobalComponent<GameClientComponent>().ResetProfile(false, CancellationToken.None);

                    RaiseGameError(new ResetProfileError(GiftItemInstance.ESpecialGIft.ProfileReset, text,
                          new Action(async () =>
                          {
                              await resetProfileTask;
                              World.KillApp();
                          })));
                }
            }
            else if(gifts.Any(g => g.IsReset) && data != null)
            {
                lock (_queuedResets)
                {
                    _queuedResets[data.Id] = new ResetGiftInfo {
                        items = gifts,
                        data = data,
                        source = source,
                        context = context
                    };
                }
            }
            else
            {
                DepositGifts(gifts, text, source, context);

                World.GetProfileComponent<PlayerProfileComponent>(FedId)?.Save();
            }
        }

        /// <summary>
        /// The pointcut group is used as the gift group, and the trigger id as its ID.
        /// </summary>
        public GiftMessageInstance CreateCRMGiftMessage(string group, int triggerID, string description, List<GiftItemInstance> gifts)
        {
            return CreateGiftMessage(EMessageSource.CRM, group, triggerID, description, gifts);
        }

        /// <summary>
        /// The id becomes the gift group and a new trigger id is taken each call; a giftType of
        /// "hacker_redeem" selects HackerRedeem, and any other value selects CustomerCare.
        /// </summary>
        public GiftMessageInstance CreateCustomerCareMessage(string id, string description, List<GiftItemInstance> gifts, string giftType)
        {
            EMessageSource source = EMessageSource.CustomerCare;
            if(giftType == "hacker_redeem")
            {
                source = EMessageSource.HackerRedeem;
            }
            return CreateGiftMessage(source, id, CurrentPointcutTriggerID++, description, gifts);
        }

        private void TriggerResetMessage(GiftItemInstance.ESpecialGIft resetType, Action actionOnComplete)
        {

        }

        /// <summary>
        /// Pointcut action types that CrmComponent_PointcutActionTriggered treats as gift bundles.
        /// </summary>
        private static string[] gift_bundles_values = {
            "give_object_secured",
            "give_object",
            "give_bundle_secured",
            "give_bundle"
        };
        #endregion

        #region Component Life Cycle

        /// <summary>
        /// Does nothing in the editor. CRM handlers are removed before being added, so repeated
        /// OnReady calls leave one subscription each. When CRM is already initialized, the current
        /// feed is processed and expired messages cleared at once. Stored news then refetches
        /// assets, and secure messages are requested now and again on every session initialization.
        /// </summary>
        protected override void OnReady()
        {
            
            base.OnReady();

            if (MainLoop.IsEditor == false)
            {
                if (crm != null)
                {
                    crm.CrmRefreshAttempted -= Crm_CrmRefreshAttempted;
                    crm.CrmRefreshAttempted += Crm_CrmRefreshAttempted;
                    crm.PointcutActionTriggered -= CrmComponent_PointcutActionTriggered;
                    crm.PointcutActionTriggered += CrmComponent_PointcutActionTriggered;
                    if (crm.IsInitialized)
                    {
                        ProcessNewsfeed(crm.CrmConfig.NewsFeed);
                        BuildMessageList();
                        ClearExpiredMessages();
                    }
                }

                var assetManager = AssetManager;
                News.ForEach(x => x.FetchAssets(assetManager));

                if (messagingManager != null)
                {
                    messagingManager.OnSecureMessage += HandleGift;
                    messagingManager.OnSessionInitialized += MessagingManager_OnSessionInitialized;
                    messagingManager.RetrieveSecureMessages();
                }
            }
        }

        private void MessagingManager_OnSessionInitialized(object sender, EventArgs e)
        {
            messagingManager.RetrieveSecureMessages();
        }

        /// <summary>
        /// Keeps only actions whose type is in gift_bundles_values and groups them by the "id"
        /// category field; an action without one gets a fresh GUID and forms its own group. Two
        /// actions with id "spring" and one without make two groups.
        /// </summary>
        private void CrmComponent_PointcutActionTriggered(object sender, CRMComponent.PointcutActionTriggeredArgs e)
        {
            var pointCuts = e.Actions.Where(x => gift_bundles_values.Any(y => y == x.Action.Type)).Select(x => x.Action).ToLookup(x => {
                var id = x.GetCategoryFieldValue<string>("id");
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString();
                }
                return id;
            });

            var groupedPointCuts = pointCuts.ToDictionary(x => x.Key, y => y.ToList());

            foreach (var pointCut in groupedPointCuts)
            {
                // One trigger id per group, taken even when the group is auto-claimed.
                var pcTriggerID = CurrentPointcutTriggerID++;
                var rewards = pointCut.Value.SelectMany(x => x.Items);
                var categoryIts = pointCut.Value.SelectMany(x => x.CategoryFields);

                var description = pointCut.Value.FirstOrDefault(x => !string.IsNullOrEmpty(x.Description))?.Description ?? "";

                var group = pointCut.Key;
                var id = pointCut.Key;

                // Only the presence of an "autoclaim" field is tested, not its value.
                var autoClaim = categoryIts.Any(x => x.Name == "autoclaim");

                var gifts = new List<GiftItemInstance>();
                foreach (var reward in rewards)
                {
                    GiftItemInstance gift = new GiftItemInstance(reward.Item, reward.Quantity, GiftItemInstance.EGiftOperation.Add);
                    // Items that fail IsValid are dropped silently; a group can end up with no
                    // gifts.
                    if (gift.IsValid)
                    {
                        gifts.Add(gift);
                    }
                }

                if (autoClaim)
                {
                    // Auto-claimed pointcut gifts pass no message data, so a ProfileReset among
                    // them resets at once, and other items are deposited immediately.
                    AutoClaimGifts(gifts, "", EMessageSource.CRM);
                }
                else
                {
                    CreateCRMGiftMessage(id, pcTriggerID, description, gifts);
                }
            }
        }

        /// <summary>
        /// Only the messaging subscriptions are removed; the CRM handlers stay attached.
        /// </summary>
        protected override void OnUnready()
        {
            base.OnUnready();
            if (messagingManager != null)
            {
                messagingManager.OnSecureMessage -= HandleGift;
                messagingManager.OnSessionInitialized -= MessagingManager_OnSessionInitialized;
            }
        }

        /// <summary>
        /// Handles only GiftData messages with at least one item. Reset items use the Set operation
        /// so they hold an absolute quantity. If any item is auto-claim, the gifts are claimed with
        /// giftData as data, so reset items are queued, and the server message is deleted without
        /// awaiting. Otherwise the gift is stored with giftData.Id as group, so a redelivered
        /// message updates its existing gift.
        /// </summary>
        private void HandleGift(IEnumerable<MessageData> newMessages)
        {
            foreach (GiftData giftData in newMessages.Where(m => m.IsGift).OfType<GiftData>())
            {
                if (giftData != null && giftData.Gifts?.Count > 0)
                {
                    List<GiftItemInstance> gifts = new List<GiftItemInstance>();
                    foreach (GiftData.Gift g in giftData.Gifts)
                    {
                        GiftItemInstance gift = new GiftItemInstance(g.RealItemName(), g.Quantity, g.RealItemIsReset() ? GiftItemInstance.EGiftOperation.Set : GiftItemInstance.EGiftOperation.Add);
                        if (gift.IsValid)
                        {
                            gifts.Add(gift);
                        }
                    }

                    bool autoClaim = gifts.Any(i => i.IsAutoClaim);
                    int crmPowertrainID = CurrentPointcutTriggerID++;

                    if (autoClaim)
                    {
                        AutoClaimGifts(gifts, giftData.Message, EMessageSource.CustomerCare, "", giftData);
                        giftData.DeleteMessage(World.CancellationToken).FireAndForgetTask();
                    }
                    else
                    {
                        CreateCustomerCareMessage(giftData.Id, giftData.Message, gifts, giftData.GiftType);
                    }
                }
            }
        }
        #endregion
    }
}
