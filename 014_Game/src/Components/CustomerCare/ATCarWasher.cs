/*
 * Watches inventory and balance changes for tampering and reports suspicious results as anti-cheat
 * events. Each inventory change goes through AddInvOperation, which keeps a running MergedBalance
 * and a local operation list, and IAP operations also go into an id-numbered list for the server.
 * Before each local profile save, the current inventory is compared with the snapshot in
 * InvFile.data, which is then rewritten. A mismatch with the recorded operations is passed to
 * Report. After each valid portal save, the server's anti-cheat response trims the IAP list, sets
 * IsCheater and merges server events into AtEventsList, and new server events are recorded through
 * DDNA.Instance.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using System.IO;
using Ixtarex.Engine.UI.Diagnostics;
using Portal.Common;
using System.Linq;
using Google.Protobuf.Collections;
using Game.Utils.Extensions;
using Game.Components.PlayerProfile;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Utils;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Game.Components.CustomerCare
{
    /// <summary>
    /// Anti Tamper Car Washer is system that tracks unexpected values for certain stats. After analyze the data 
    /// it determines if the user represents a threath. For now only the inventory and balance check is enabled
    /// </summary>
    public class ATCarWasher : GameComponent
    {
        /// <summary>
        /// Shared SafeLoader instance for this component type.
        /// </summary>
        public static readonly SafeLoader<ATCarWasher> SafeLoader = new SafeLoader<ATCarWasher>();

        /// <summary>
        /// Raised with a readable message each time an event is tracked, but only while
        /// DBG_ForceAntiCheat is on.
        /// </summary>
        [TemplateIgnore(true)]
        public Action<string> OnDetectionTriggered;

        /// <summary>
        /// Defaults to CurrentVersionNumber, so only a lower value set before OnPostStart causes
        /// ResetAtCarWasherData to run.
        /// </summary>
        public int VersionNumber { get; set; } = CurrentVersionNumber;
        /// <summary>
        /// Recomputed at the start of Report and of both pre-save hooks.
        /// </summary>
        public bool IsRelease { get; set; } = false;

        /// <summary>
        /// Forces IsRelease to true, so events are recorded in development builds too, and turns on
        /// OnDetectionTriggered.
        /// </summary>
        [Debug("Debug")]
        public static bool DBG_ForceAntiCheat { get; set; } = false;

        private List<ATEvent> _atEventsList = new List<ATEvent>();
        private List<InvOperation> _invOperations = new List<InvOperation>();
        private List<InvOperation> _invLocalOperations = new List<InvOperation>();
        /// <summary>
        /// Next id for an IAP operation; the post-increment in AddInvOperation makes the first id
        /// 0.
        /// </summary>
        private int _lastIdUsed = 0;
        /// <summary>
        /// Sum of every Amount passed to AddInvOperation since the last compare, which resets it to
        /// 0. ResetAtCarWasherData does not reset it.
        /// </summary>
        public int MergedBalance { get; set; } = 0;

        /// <summary>
        /// Raising this makes OnPostStart reset data for any instance whose VersionNumber is lower.
        /// </summary>
        public const int CurrentVersionNumber = 4;

        /// <summary>
        /// Add component to the current event list
        /// </summary>
        /// <param name="platformType"> Platform type </param>
        /// <param name="eventType"> type of event you want to report </param>
        /// <param name="accuracy"> this variable represents the accuracy of the error </param>
        /// <param name="trackInfo">log information you want to save for this type of event</param>
        public void Report(ATPlatformType platformType, ATEventType eventType, DateTime lastDate, float accuracy, int occurency, string trackInfo = "", string extraInfo = "")
        {
            // IsRelease is true outside development builds, or when the environment key is LIVE,
            // or when DBG_ForceAntiCheat is set. Without one of these, the event is neither stored
            // nor tracked.
            IsRelease = !PlatformInfo.IsDevelopment();
            IsRelease = IsRelease || (!IsRelease && DDNA.Instance.Config.environmentKey == EnvironmentKey.LIVE) || DBG_ForceAntiCheat;

            if (!IsRelease)
                return;

            ATEvent tmpEvent = new ATEvent();

            // The AtEventsList setter accepts null, so the list is recreated here before it is
            // searched.
            if (AtEventsList == null)
            {
                AtEventsList = new List<ATEvent>();
            }

            // Only the client-side (ClientEvent) entry of this event type is merged into; a report for
            // the other platform type always appends a new entry, even if one with the same type
            // already exists.
            ATEvent similarEvent = AtEventsList.Where(e => e.PlatformType == ATPlatformType.ClientEvent && e.EventType == eventType).FirstOrDefault();

            tmpEvent.ExtraInfo = extraInfo;

            tmpEvent.PlatformType = platformType;
            tmpEvent.EventType = eventType;
            tmpEvent.LastDate = lastDate;
            tmpEvent.Accuracy = accuracy;
            tmpEvent.Occurency = occurency;
            tmpEvent.TrackInfo = trackInfo;


            if (similarEvent == null)
            {
                AtEventsList.Add(tmpEvent);
            }
            else
            {
                // Merging keeps the highest accuracy seen. For example, stored 40 and reported 100
                // gives 100. The count goes up by one whatever occurency was passed.
                similarEvent.Accuracy = (similarEvent.Accuracy < tmpEvent.Accuracy) ? tmpEvent.Accuracy : similarEvent.Accuracy;

                similarEvent.ExtraInfo = extraInfo;
                similarEvent.LastDate = lastDate;
                similarEvent.Occurency++;
            }

            // Tracking uses the values of this one report, not the merged entry, so analytics gets
            // the single-report accuracy and occurency.
            trackAtEvent(tmpEvent);
        }

        public List<ATEvent> AtEventsList
        {
            get => _atEventsList;
            set => _atEventsList = value;
        }

        public List<InvOperation> InvOperations
        {
            get => _invOperations;
            set => _invOperations = value;
        }

        public List<InvOperation> InvLocalOperations
        {
            get => _invLocalOperations;
            set => _invLocalOperations = value;
        }

        public bool IsCheater { get; set; }

        public int LastIdUsed { get => _lastIdUsed; set => _lastIdUsed = value; }

        /// <summary>
        /// Every operation counts toward MergedBalance and the local list, but only IAP operations
        /// get an id and join InvOperations for the server to check.
        /// </summary>
        public void AddInvOperation(InvOperation invOp)
        {

            // Only IAP operations are stored in the server sent list
            if (invOp.Reason == InventoryComponent.OperationContext.EReason.IAP)
            {
                invOp.Id = _lastIdUsed++;
                InvOperations.Add(invOp);
            }

            InvLocalOperations.Add(invOp);

            MergedBalance += invOp.Amount;
        }

        /// <summary>
        /// Writes a snapshot of every token amount to InvFile.data, replacing the previous
        /// snapshot, and returns the same dictionary so ComputeInvDiff can compare it with the old
        /// one.
        /// </summary>
        private Dictionary<string, FileStore.Item> SaveInventoryToFile()
        {
            var invComp = World.GetGlobalComponent<InventoryComponent>();
            Dictionary<string, FileStore.Item> invDictionary = new Dictionary<string, FileStore.Item>();


            foreach (var kvp in invComp.__Tokens)
            {
                invDictionary[kvp.Key] = new FileStore.Item(kvp.Value, kvp.Key, string.Empty);
            }

            // The file name must stay the same here, in ResetAtCarWasherData and in
            // GetInventoryFile, or the snapshot will not be found.
            var filePath = System.IO.Path.Combine(TalrolinStream.SavePath, "InvFile.data");


            FileStore.Write(invDictionary, filePath, true);

            return invDictionary;
        }

        /// <summary>
        /// With the file deleted, the next ComputeInvDiff returns null, so the next local save only
        /// records a new baseline and reports nothing. InvOperations, MergedBalance and LastIdUsed
        /// are not touched.
        /// </summary>
        public void ResetAtCarWasherData()
        {
            InvLocalOperations.Clear();

            var filePath = System.IO.Path.Combine(TalrolinStream.SavePath, "InvFile.data");

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Any read failure, including a missing file, yields an empty dictionary, which
        /// ComputeInvDiff treats as having no baseline.
        /// </summary>
        private Dictionary<string, FileStore.Item> GetInventoryFile()
        {
            try
            {
                var existingFilePath = System.IO.Path.Combine(TalrolinStream.SavePath, "InvFile.data");

                var oldInvFile = FileStore.Read(existingFilePath, true);

                return oldInvFile;
            }
            catch (Exception)
            {
                return new Dictionary<string, FileStore.Item>();
            }
        }

        /// <summary>
        /// This is a workarround for a bug that makes that the Inventorycomponent doesn't log some
        /// operations. The InventoryFile will contain all operations in case the InventoryComponent
        /// misses something so when saving portal or local event we will log the diference between the InvFile
        /// </summary>
        private void CompareMergedBalanceWithInvDiff()
        {
            // This also rewrites the snapshot, so each local save checks only the changes since
            // the previous one.
            var invDiff = ComputeInvDiff();

            if (invDiff == null)
            {
                InvLocalOperations.Clear();
                MergedBalance = 0;
                return;
            }

            // totalBalance is the net change of all tokens between snapshots. MergedBalance and
            // totalBalanceInvOp are two sums of the amounts recorded in the same period.
            int totalBalance = invDiff.Sum(e => e.Value);
            int totalBalanceInvOp = InvLocalOperations.Sum(e => e.Amount);

            // A report needs at least one recorded operation. An inventory that changed with no
            // recorded operation is not reported here.
            if (InvLocalOperations != null && InvLocalOperations.Count > 0 && (totalBalance != MergedBalance || totalBalance != totalBalanceInvOp))
            {
                JProperty InvDiffProp = new JProperty("InvDiff", JObject.FromObject(invDiff));
                JProperty mergedBalanceProp = new JProperty("mergedBalance", MergedBalance);

                //Get grouped values
                Dictionary<string, int> groumpedValues = new Dictionary<string, int>();
                foreach (var item in InvLocalOperations)
                {
                    // Amounts are summed per token and reason. For example, two operations on
                    // "gold" with reason IAP, worth 50 and 25, become one entry "goldIAP" worth
                    // 75.
                    string key = item.TokenID + item.Reason.ToString();

                    if (!groumpedValues.Keys.Contains(key))
                    {
                        groumpedValues.Add(key, item.Amount);
                    }
                    else
                    {
                        groumpedValues[key] += item.Amount;
                    }
                }

                JProperty invLocalOp = new JProperty("invLocalOperations", JObject.FromObject(groumpedValues));

                JObject extraInfoJson = new JObject(InvDiffProp, mergedBalanceProp, invLocalOp);

                Report(ATPlatformType.ClientEvent, ATEventType.InventoryDataManipulation, lastDate: ServerTime.Now.ToUniversalTime(), accuracy: 100, occurency: 1, $"balance diff totalBalance - MergedBalance {totalBalance - MergedBalance} or totalBalance - totalBalanceInvOp {totalBalance - totalBalanceInvOp}", extraInfo: JsonConvert.SerializeObject(extraInfoJson));
            }

            // The clear and reset run whether or not a report was made, so the next comparison
            // starts from zero.
            InvLocalOperations.Clear();
            MergedBalance = 0;
        }

        private Dictionary<string, int> ComputeInvDiff()
        {
            // The old file must be read before SaveInventoryToFile overwrites it, or both sides
            // would be equal.
            Dictionary<string, FileStore.Item> oldInv = GetInventoryFile();
            Dictionary<string, FileStore.Item> newInv = SaveInventoryToFile();

            if (oldInv.Count == 0) return null;

            // Keys from both snapshots are combined, and a token missing from one side counts as 0
            // there. For example, old {gems:10, coins:5} and new {gems:12, keys:1} give {gems:2,
            // coins:-5, keys:1}.
            Dictionary<string, int> invDiff = newInv.Concat(oldInv).Select(x => x.Key).Distinct().Select(x =>
           {
               FileStore.Item v1;
               FileStore.Item v2;

               return new { Key = x, Value1 = (newInv.TryGetValue(x, out v1) ? v1.itemAmount : 0), Value2 = (oldInv.TryGetValue(x, out v2) ? v2.itemAmount : 0) };
           }).ToDictionary(x => x.Key, x => x.Value1 - x.Value2);


            // Zero entries are dropped, so an unchanged inventory gives an empty dictionary and a
            // total of 0.
            invDiff = invDiff.Where(e => e.Value != 0).ToDictionary(i => i.Key, i => i.Value);

            return invDiff;
        }

        #region GameComponent Callbacks

        /// <summary>
        /// The component is looked up again on each access and may be null, in which case no hooks
        /// are attached or detached.
        /// </summary>
        private ProfileManagerComponent _profileManagerComponent
        {
            get
            {
                return this.World.GetGlobalComponent<ProfileManagerComponent>();
            }
        }

        public override void OnPostStart()
        {
            if (VersionNumber < CurrentVersionNumber)
            {
                VersionNumber = CurrentVersionNumber;
                ResetAtCarWasherData();
            }

            if (_profileManagerComponent != null)
            {
                // OnStop detaches these four handlers, so any handler added here must also be
                // removed there.
                _profileManagerComponent.PostSavePortalEvent += OnPostSavePortalEvent;

                _profileManagerComponent.PreSavePortalEvent += PreSavePortalEvent;
                _profileManagerComponent.PreSaveLocalEvent += PreSaveLocalEvent;
                _profileManagerComponent.PostSaveLocalEvent += PostSaveLocalEvent;
            }
        }

        private void PreSaveLocalEvent()
        {
            IsRelease = !PlatformInfo.IsDevelopment();
            IsRelease = IsRelease || (!IsRelease && DDNA.Instance.Config.environmentKey == EnvironmentKey.LIVE) || DBG_ForceAntiCheat;

            CompareMergedBalanceWithInvDiff();
        }

        private void PostSaveLocalEvent()
        {
        }

        private void PreSavePortalEvent()
        {
            IsRelease = !PlatformInfo.IsDevelopment();
            IsRelease = IsRelease || (!IsRelease && DDNA.Instance.Config.environmentKey == EnvironmentKey.LIVE) || DBG_ForceAntiCheat;
        }

        private void OnPostSavePortalEvent(PostSavePortalEvent hookEvent)
        {
            // Nothing from the response is applied unless the save result is Valid.
            if (hookEvent.Response.Result == SetProfileResult.Valid)
            {
                var newDataList = hookEvent?.Response?.AntiCheatResponseList?.AntiCheatEventList;
                int? lastInvOperationChecked = hookEvent?.Response?.AntiCheatResponseList?.LastInvOperationChecked;
                IsCheater = hookEvent?.Response?.AntiCheatResponseList?.IsCheater ?? false;

                if (lastInvOperationChecked.HasValue)
                {
                    // The server reports the highest operation id it has checked. For example, a
                    // value of 5 removes ids 0 to 5 and keeps 6 and above for the next save.
                    InvOperations.RemoveAll(e => e.Id <= lastInvOperationChecked.Value);
                }

                if (newDataList != null)
                {
                    updateLocalCarWasherEventList(ref newDataList);
                }
            }
        }

        private void updateLocalCarWasherEventList(ref RepeatedField<AntiCheatEvent> antiCheatEventList)
        {
            var player = World.GetPlayerProfile(FedId);

            foreach (var atEvent in antiCheatEventList)
            {
                // Server and client entries are matched by event type and platform type together.
                var existedEvent = AtEventsList.Where(e => e.EventType == atEvent.EventType && e.PlatformType == atEvent.PlatformType).FirstOrDefault();
                if (existedEvent != null)
                {
                    // A ServerEvent event is sent to analytics only when its
                    // count has grown, so repeated responses don't send it again; ClientEvent events are
                    // never re-tracked here because Report already tracked them locally.
                    if (atEvent.Occurency > existedEvent.Occurency && atEvent.PlatformType != ATPlatformType.ClientEvent)
                    {
                        trackAtEvent(atEvent);
                    }

                    // The server's values overwrite the local entry, including any count that
                    // Report increased locally. ExtraInfo is left as it was.
                    existedEvent.Occurency = atEvent.Occurency;
                    existedEvent.Accuracy = atEvent.Accuracy;
                    existedEvent.LastDate = atEvent.LastDate.ToDateTime();
                    existedEvent.TrackInfo = atEvent.TrackInfo;

                }
                else
                {
                    // New server entries are stored with an empty ExtraInfo.
                    AtEventsList.Add(new ATEvent(atEvent.PlatformType, atEvent.EventType, atEvent.LastDate.ToDateTime(), atEvent.Accuracy, atEvent.Occurency, atEvent.TrackInfo, ""));

                    if (atEvent.PlatformType != ATPlatformType.ClientEvent)
                    {
                        trackAtEvent(atEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Overload for server events. Their protobuf LastDate is converted with ToDateTime before
        /// it is recorded.
        /// </summary>
        private void trackAtEvent(AntiCheatEvent atEvent)
        {
            if (DBG_ForceAntiCheat)
            {
                OnDetectionTriggered?.Invoke($"Cheat detected ! {atEvent.EventType} {atEvent.PlatformType} {atEvent.LastDate}");
            }

            var gameEvent = new GameEvent("antiCheatEvent")
                .AddParam("atPlatformType", atEvent.PlatformType.ToString())
                .AddParam("atEventType", atEvent.EventType.ToString())
                .AddParam("atDate", atEvent.LastDate.ToDateTime())
                .AddParam("atOccurency", atEvent.Occurency)
                .AddParam("atAccuracy", atEvent.Accuracy)
                .AddParam("atVersionNumber", VersionNumber)
                .AddParam("atExtrainfo", atEvent.TrackInfo.ToString().WithMaxLength(510));

            // When DDNA.Instance is null, the event is silently not recorded.
            DDNA.Instance?.RecordEvent(gameEvent);
        }

        /// <summary>
        /// Same event layout as the server overload, built from a locally stored ATEvent.
        /// </summary>
        private void trackAtEvent(ATEvent atEvent)
        {
            if (DBG_ForceAntiCheat)
            {
                OnDetectionTriggered?.Invoke($"Cheat detected ! {atEvent.EventType} {atEvent.PlatformType} {atEvent.LastDate}");
            }

            var gameEvent = new GameEvent("antiCheatEvent")
                .AddParam("atPlatformType", atEvent.PlatformType.ToString())
                .AddParam("atEventType", atEvent.EventType.ToString())
                .AddParam("atDate", atEvent.LastDate)
                .AddParam("atOccurency", atEvent.Occurency)
                .AddParam("atAccuracy", atEvent.Accuracy)
                .AddParam("atVersionNumber", VersionNumber)
                .AddParam("atExtrainfo", atEvent.TrackInfo.ToString().WithMaxLength(510));

            DDNA.Instance?.RecordEvent(gameEvent);
        }

        public override void OnStop()
        {
            if (_profileManagerComponent != null)
            {
                _profileManagerComponent.PostSavePortalEvent -= OnPostSavePortalEvent;

                _profileManagerComponent.PreSavePortalEvent -= PreSavePortalEvent;
                _profileManagerComponent.PreSaveLocalEvent -= PreSaveLocalEvent;
                _profileManagerComponent.PostSaveLocalEvent -= PostSaveLocalEvent;
            }
        }

        #endregion GameComponent Callbacks

        #region Structures
        /// <summary>
        /// Custom Event class, this is the structure of the event you notify if you ever find one fraud event
        /// </summary>
        [Serializable]
        public class ATEvent
        {
            /// <summary>
            /// Only fields marked Serialize are stored. The properties below just wrap them.
            /// </summary>
            [Serialize]
            private ATPlatformType platformType;
            [Serialize]
            private ATEventType eventType;
            [Serialize]
            private DateTime lastDate;
            [Serialize]
            private float accuracy;
            [Serialize]
            private int occurency;
            [Serialize]
            private string trackInfo;
            [Serialize]
            private string extraInfo;
            public ATPlatformType PlatformType { get => platformType; set => platformType = value; }
            public ATEventType EventType { get => eventType; set => eventType = value; }
            public DateTime LastDate { get => lastDate; set => lastDate = value; }
            public float Accuracy { get => accuracy; set => accuracy = value; }
            public int Occurency { get => occurency; set => occurency = value; }
            public string TrackInfo { get => trackInfo; set => trackInfo = value; }
            public string ExtraInfo { get => extraInfo; set => extraInfo = value; }

            public ATEvent()
            {
            }

            /// <summary>
            /// The parameter named ExtraInfo hides the property, so the property is set through
            /// this.
            /// </summary>
            public ATEvent(ATPlatformType platformType, ATEventType eventType, DateTime lastDate, float accuracy, int occurency, string trackInfo, string ExtraInfo)
            {
                PlatformType = platformType;
                EventType = eventType;
                LastDate = lastDate;
                Accuracy = accuracy;
                Occurency = occurency;
                TrackInfo = trackInfo;
                this.ExtraInfo = ExtraInfo;
            }
        }

        /// <summary>
        /// Represents an inventory operation done in the session
        /// </summary>
        [Serializable]
        public class InvOperation
        {
            private int amount;
            private string tokenID;
            private InventoryComponent.OperationContext.EReason reason;
            private int id;

            public InvOperation(int id, int amount, string tokenID, InventoryComponent.OperationContext.EReason reason)
            {
                this.Id = id;
                this.amount = amount;
                this.tokenID = tokenID;
                this.reason = reason;
            }

            public InvOperation()
            {
            }

            //amount added or substracted from the inventory
            public int Amount { get => amount; set => amount = value; }
            //the token you operated on
            public string TokenID { get => tokenID; set => tokenID = value; }
            //the reason for doing the operation
            public InventoryComponent.OperationContext.EReason Reason { get => reason; set => reason = value; }
            //unique Id so we use it to not remove a non checked operation by the AT service
            public int Id { get => id; set => id = value; }
        }
        #endregion Structures
    }
}
