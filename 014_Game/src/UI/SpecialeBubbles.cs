/*
 * Defines marker bubble elements that carry no data and are told apart only by their type, which
 * is what AddUniqueElement compares. It also defines EmoteBubble, a bubble with the Moving hint
 * shown over a traffic vehicle. EmoteBubble fills itself at construction from the emote's data
 * type, using a message picked once from the flavour. Its open, close and discard hooks pause and
 * resume the vehicle, focus the emote and finally consume it with the discard result.
 */
using System;
using Ixtarex.Engine;
using Game.Components.Gameplay.Emotes;
using Game.Data;
using static Game.Components.Map.TrafficComponent;
using Game.Utils;

namespace Game.UI
{
    /// <summary>
    /// Each marker has no members, so code that draws bubbles can distinguish them only by class,
    /// and AddUniqueElement keeps at most one of each class in a bubble.
    /// </summary>
    public class ActionsElement : EmptyBubbleElement { }
    public class CarRankUpElement : EmptyBubbleElement { }
    public class CarUnlockElement : EmptyBubbleElement { }
    public class CarUpgradeElement : EmptyBubbleElement { }
    public class InactiveElement : EmptyBubbleElement { }
    public class MissingPowerElement : EmptyBubbleElement { }
    public class NewElement : EmptyBubbleElement { }

    public class AdsAvailableElement : EmptyBubbleElement { }
    public class RacingAvailableElement : EmptyBubbleElement { }
    public class OrderCollectAvailable : EmptyBubbleElement { }

    // Car Race Available
    public class CarRaceElement : EmptyBubbleElement { }
    // Rewards Available
    public class RewardsElement : EmptyBubbleElement { }
    // SoftCurrency Available
    public class SoftCurrencyElement : EmptyBubbleElement { }
    // Upgrades Available
    public class UpgradesElement : EmptyBubbleElement { }

    public class EmoteBubble : Bubble
    {
        Game.Components.Gameplay.Emotes.EmoteManagerComponent.EmoteInfo _emote;
        string _messageId;
        Components.Gameplay.Emotes.EmoteManagerComponent _Manager
        { get => Components.Gameplay.Emotes.EmoteManagerComponent.SafeLoader.GetInst(Vehicle.Owner); }
        public Components.Gameplay.Emotes.IEmote Emote { get => _emote; }
        public Data.EmoteFlavour EmoteFlavour { get; }
        /// <summary>
        /// Message resolves the stored ID through the emote on every read rather than caching the
        /// text.
        /// </summary>
        public string Message
        { get => _emote.GetMessage(_messageId); }
        public Components.Map.TrafficComponent.Vehicle Vehicle { get; }
        public Character Character
        { get => Vehicle.Character; }
        internal EmoteBubble(
            Components.Map.TrafficComponent.Vehicle vehicle,
            EmoteManagerComponent.EmoteInfo emote,
            EmoteFlavour emoteFlavour
            ) : base(EBubbleHint.Moving)
        {
            _emote = emote;
            // The message ID is drawn once here, so Message always asks for the same ID. If the
            // flavour yields no message IDs, the ID stays null.
            _messageId = emoteFlavour.GetMessageIDs()?.GetNextMessageID();
            EmoteFlavour = emoteFlavour;

            Vehicle = vehicle;
            // The flavour image is always the first element, placed before any content chosen by
            // emote type.
            AddElement(new ImageBubbleElement(EmoteFlavour.GetBubbleImagePath()));
            // Flavour emotes add the character's head image and the message text. Rewards add one
            // token with its amount per reward. Trade adds the costs tagged group 0 and then the
            // rewards tagged group 1, so the two sides can be shown apart. Any other type leaves
            // only the flavour image.
            switch (Emote.Data.Type)
            {
                case Game.Data.Emote.EType.Flavour:
                    AddElement(new ImageBubbleElement(Character.HeadImagePath));
                    AddElement(new TextBubbleElement(Message));
                    break;
                case Game.Data.Emote.EType.Rewards:
                    foreach (var r in Emote.RewardsTable)
                        AddElement(new TokenBubbleElement(r.Token, r.Amount));
                    break;
                case Game.Data.Emote.EType.Trade:
                    foreach (var r in Emote.CostTable)
                        AddElement(new TokenBubbleElement(r.Token, r.Amount, 0));
                    foreach (var r in Emote.RewardsTable)
                        AddElement(new TokenBubbleElement(r.Token, r.Amount, 1));
                    break;
            }
        }

        /// <summary>
        /// Opening pauses the vehicle and focuses its emote. Closed only undoes the pause; the
        /// emote is consumed solely in Discarded.
        /// </summary>
        protected override void Opened()
        {
            Vehicle.BubblePause();
            Vehicle.FocusEmote();
            base.Opened();
        }
        protected override void Closed()
        {
            Vehicle.BubbleResume();
            base.Closed();
        }
        protected override void Discarded(bool result)
        {
            base.Discarded(result);
            // Actually this actually does happen
            // When exiting the experience being destroyed
            // Causing the supposedly weak references to become nulled while the handler is still listening
            if (Emote?.Data == null) return;
            // Resume first to allow for a next emote instead of looping this one
            Vehicle?.BubbleResume();
            Vehicle?.ConsumeEmote(result);
        }
    }
}
