/*
 * Drives engine services with hand-made inputs and fakes. The keyboard receives key events through
 * its private native callback, and the input manager commits them frame by frame. The notification
 * Scheduler talks to a system that records requests, while RuleSet, Culture, CultureUtils and
 * Curve are called directly. The input tests bind a GameInputPreset to a real Keyboard, then
 * alternate NativeKeyEvent with Frame. Each check on an action comes after a Frame.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Engine.Input;
using Ixtarex.Engine.Notifications;
using Xunit;

namespace Tests
{
    public class EngineServicesTests
    {
        #region Input

        /// <summary>
        /// What the native engine does on a key event: it calls the callback the keyboard handed it.
        /// </summary>
        static void NativeKeyEvent(Keyboard.Key key, bool isDown)
        {
            // Reads the private static delegate the keyboard hands to the native side. If that
            // field is renamed, GetField returns null and the call fails.
            var callback = (Keyboard.OnKeyChangedFunction)typeof(Keyboard)
                .GetField("OnKeyStateChangedCallbackDelegate", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            callback(key, isDown);
        }

        /// <summary>
        /// One frame as the game input manager runs it: devices dispatch, then the inputs commit.
        /// </summary>
        static void Frame(Keyboard keyboard, GameInput input)
        {
            // Each frame passes 0.05 seconds to Dispatch. Commit follows it so the actions take
            // this frame's key changes.
            keyboard.Dispatch(Time.FromSeconds(0.05f));
            input.Commit();
        }

        [Fact]
        public void InputActionFollowsKeyEventsThroughAPreset()
        {
            var input = new GameInput();
            var jump = input.CreateInputAction("Jump");
            var preset = new GameInputPreset("Test");
            preset.AddBinding("Jump", Keyboard.Key.Space);

            using (var keyboard = new Keyboard())
            {
                preset.BindDevice(keyboard, input);

                NativeKeyEvent(Keyboard.Key.Space, true);
                // The first frame after the press reports both the held state and the change.
                Frame(keyboard, input);
                Assert.True(jump.IsPressed);
                Assert.True(jump.WasPressed);

                // Held with no new event, the action stays pressed and HasChanged turns false.
                Frame(keyboard, input);
                Assert.True(jump.IsPressed);
                Assert.False(jump.HasChanged);

                NativeKeyEvent(Keyboard.Key.Space, false);
                Frame(keyboard, input);
                Assert.True(jump.WasReleased);
                // Casting the action to float reads its value, which is 0 once released.
                Assert.Equal(0f, (float)jump);
            }
        }

        [Fact]
        public void InputChordsAxesMutingAndSameFrameChanges()
        {
            var input = new GameInput();
            var save = input.CreateInputAction("Save");
            var left = input.CreateInputAction("Left");
            var right = input.CreateInputAction("Right");
            // The axis reads -1 from Left and +1 from Right.
            var move = input.CreateInputAxisAction(left, right);
            var preset = new GameInputPreset("Test");
            // Passing several keys to one AddBinding makes a chord.
            preset.AddBinding("Save", Keyboard.Key.LeftControl, Keyboard.Key.S);
            preset.AddBinding("Left", Keyboard.Key.Left);
            preset.AddBinding("Right", Keyboard.Key.Right);

            using (var keyboard = new Keyboard())
            {
                preset.BindDevice(keyboard, input);

                // A chord fires only while every key is held.
                NativeKeyEvent(Keyboard.Key.S, true);
                Frame(keyboard, input);
                // S alone does not press Save. The frame that adds LeftControl does.
                Assert.False(save.IsPressed);
                NativeKeyEvent(Keyboard.Key.LeftControl, true);
                Frame(keyboard, input);
                Assert.True(save.WasPressed);
                NativeKeyEvent(Keyboard.Key.LeftControl, false);
                Frame(keyboard, input);
                // Releasing one key of the chord releases the action, even though S is still down.
                Assert.True(save.WasReleased);

                // The most recent side of an axis wins, and releasing it falls back to the other.
                NativeKeyEvent(Keyboard.Key.Left, true);
                Frame(keyboard, input);
                Assert.Equal(-1f, move.Value);
                NativeKeyEvent(Keyboard.Key.Right, true);
                Frame(keyboard, input);
                Assert.Equal(1f, move.Value);
                NativeKeyEvent(Keyboard.Key.Right, false);
                Frame(keyboard, input);
                Assert.Equal(-1f, move.Value);
                NativeKeyEvent(Keyboard.Key.Left, false);
                // Left is released here so the next part starts from an idle axis.
                Frame(keyboard, input);

                // A press and release within one frame still show as two frames.
                NativeKeyEvent(Keyboard.Key.Right, true);
                NativeKeyEvent(Keyboard.Key.Right, false);
                Frame(keyboard, input);
                Assert.True(right.WasPressed);
                Frame(keyboard, input);
                Assert.True(right.WasReleased);

                // A muted action reads released; a key held through the mute shows again on unmute.
                NativeKeyEvent(Keyboard.Key.Right, true);
                Frame(keyboard, input);
                // Right stays physically held through the mute and the unmute.
                right.Mute = true;
                Frame(keyboard, input);
                Assert.False(right.IsPressed);
                right.Mute = false;
                Frame(keyboard, input);
                // After unmuting, the action picks up the key still held, with no new key event.
                Assert.True(right.IsPressed);
            }
        }

        #endregion

        #region Notifications

        class RecordingContext : INotificationSystemContext
        {
            /// <summary>
            /// Fixed capabilities: badges available, no key format, token endpoints.
            /// </summary>
            public bool IconBadgeAvailable => true;
            public NotificationKeyFormat KeyFormat => NotificationKeyFormat.None;
            public NotificationEndpointFormat EndpointFormat => NotificationEndpointFormat.Token;
        }

        /// <summary>
        /// A notification system that records what it is asked to show.
        /// </summary>
        class RecordingSystem : INotificationSystem
        {
            public readonly List<NotificationArgs> Scheduled = new List<NotificationArgs>();
            public readonly List<string> Cancelled = new List<string>();

            public IRegistrationValidator RegistrationValidator { get; set; }
            public int BadgeNumber { get; set; }
            public string SoundName { get; set; }
            public string DeviceToken => null;
            /// <summary>
            /// Records every request and ignores cancelPrevious.
            /// </summary>
            public void ScheduleLocalNotification(NotificationArgs ns, bool cancelPrevious = true) => Scheduled.Add(ns);
            public void CancelLocalNotification(string key) => Cancelled.Add(key);
            /// <summary>
            /// Cancel-all is recorded as "*".
            /// </summary>
            public void CancelAllLocalNotifications() => Cancelled.Add("*");
            public void Register() { }
            public Task RegisterAsync(CancellationToken ct) => Task.CompletedTask;
            public void Unregister() { }
            public Task UnregisterAsync(CancellationToken ct) => Task.CompletedTask;
            public void Start() { }
            public void Pause() { }
            public bool IsPaused => false;
            public IEnumerable<Notification> LaunchNotifications => new Notification[0];
            public INotificationSystemContext Context { get; } = new RecordingContext();
            /// <summary>
            /// These events accept handlers and drop them, so no subscriber is ever called.
            /// </summary>
            public event EventHandler<string> DeviceTokenReceived { add { } remove { } }
            public event EventHandler<Notification> NotificationReceived { add { } remove { } }
            public event EventHandler<int> AlertWasDismissed { add { } remove { } }
        }

        [Fact]
        public void ScheduledNotificationWaitsUntilTheSchedulerIsReady()
        {
            var system = new RecordingSystem();
            var scheduler = new Scheduler(system);

            scheduler.Schedule(new NotificationArgs { Key = "harvest", Message = "Crops are ready", Offset = TimeSpan.FromHours(2) });
            // The scheduler is not ready yet, so it holds the request back and nothing reaches the
            // system.
            Assert.Empty(system.Scheduled);

            // Setting the flag passes the held request on with its key, message and offset
            // unchanged.
            scheduler.ReadyToSchedule = true;
            var shown = Assert.Single(system.Scheduled);
            Assert.Equal("harvest", shown.Key);
            Assert.Equal("Crops are ready", shown.Message);
            Assert.Equal(TimeSpan.FromHours(2), shown.Offset);

            // Once ready, requests go straight through.
            scheduler.Schedule(new NotificationArgs { Key = "race", Message = "Race starts" });
            Assert.Equal(2, system.Scheduled.Count);
        }

        [Fact]
        public void RuleSetResolvesKeysThroughTheirMasterRule()
        {
            var rules = new RuleSet();
            // "Order" is a master rule. Its regex claims every key that starts with "Order_".
            rules.Add(ScheduleConfig.MakeConfig("Order", regex: "Order_.*"));

            Assert.Equal("Order", rules.GetMasterKey("Order_42"));
            // A matching key gets the master's own config object, not a copy.
            Assert.Same(rules.Get("Order"), rules.Get("Order_42"));
            Assert.True(rules.Contains("Order_7"));
            // An unknown key finds nothing; the default rule is the caller's fallback.
            Assert.Null(rules.Get("Visit"));
            Assert.False(rules.IsEnabled("Visit"));
            Assert.Equal("default", rules.DefaultConfig.Key);

            // Disabling a matching key disables the master. Removing the master also drops every
            // key that matched it.
            rules.SetEnabled("Order_42", false);
            Assert.False(rules.IsEnabled("Order"));
            rules.Remove("Order");
            Assert.False(rules.Contains("Order_42"));
            // Adding a second rule with the same key throws ArgumentException.
            Assert.Throws<ArgumentException>(() => { rules.Add(ScheduleConfig.MakeConfig("Shop")); rules.Add(ScheduleConfig.MakeConfig("Shop")); });
        }

        #endregion

        #region Localization

        [Fact]
        public void CulturesResolveCodesAndApplyLanguageRules()
        {
            // Lower-case codes are accepted, and the country comes back in upper case.
            var brazil = new Culture("pt-br");
            Assert.Same(LanguageInfo.BrazilianPortuguese, brazil.Language);
            Assert.Equal("BR", brazil.Country);

            // An unknown country keeps its code and falls back to the language part.
            var french = new Culture("fr-XX");
            Assert.Same(LanguageInfo.French, french.Language);
            Assert.Equal("XX", french.Country);
            // == is true here although the countries are XX and BE.
            Assert.True(french == new Culture(LanguageInfo.French, "BE"));
            Assert.Same(LanguageInfo.AmericanEnglish, new Culture("EN-US").Language);
            // A code whose language is unknown throws instead of falling back.
            Assert.Throws<InvalidOperationException>(() => new Culture("qq"));

            // Loaded French text gets non-breaking spaces before high punctuation.
            Assert.Equal("Prêt\u00A0? Oui\u00A0!", LanguageInfo.French.ApplyGrammaticalRules("Prêt ? Oui !"));
            // Other languages leave the text unchanged.
            Assert.Equal("Prêt ?", LanguageInfo.German.ApplyGrammaticalRules("Prêt ?"));

            // Money is currency signs with digits and separators only.
            Assert.True(CultureUtils.IsMoney("$ 1,000.50"));
            Assert.True(CultureUtils.IsMoney("\u20AC12"));
            Assert.False(CultureUtils.IsMoney("$ abc"));
            // Digits with no currency sign are not money, and neither is a sign followed by
            // letters.
            Assert.False(CultureUtils.IsMoney("1000"));
        }

        #endregion

        #region Curves

        [Fact]
        public void CurveInterpolatesBetweenKeysAndWrapsOutside()
        {
            var curve = new Curve();
            // The interpolation given with a key applies to the segment that starts at it. The
            // curve is linear from 0 to 10 and steps from 10 to 20.
            curve.Add(new Vector2(0, 0), CurveInterpolation.Linear);
            curve.Add(new Vector2(10, 20), CurveInterpolation.Step);
            curve.Add(new Vector2(20, 40), CurveInterpolation.Linear);

            // Halfway between (0, 0) and (10, 20).
            Assert.Equal(10f, curve.Evaluate(5), 4);
            // A step segment holds the left key's value.
            Assert.Equal(20f, curve.Evaluate(15), 4);
            // Clamped by default at both ends.
            Assert.Equal(0f, curve.Evaluate(-5), 4);
            Assert.Equal(40f, curve.Evaluate(25), 4);

            curve.AfterWrapMode = CurveWrapMode.Loop;
            // Looping over the range 0 to 20 maps 25 to 5, which gives 10.
            Assert.Equal(10f, curve.Evaluate(25), 4);
            curve.BeforeWrapMode = CurveWrapMode.Mirror;
            // Mirroring before the start maps -5 to 5, which again gives 10.
            Assert.Equal(10f, curve.Evaluate(-5), 4);

            // Evaluating a curve with no keys throws.
            Assert.Throws<InvalidOperationException>(() => new Curve().Evaluate(1));
        }

        #endregion
    }
}
