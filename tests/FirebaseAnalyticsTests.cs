/*
 * Checks the analytics wrapper through its shared FirebaseAnalytics.Instance. Starting analytics
 * must create the default app exactly once. Event names, parameters, user properties and the user
 * id are held to length, prefix and count rules, and a broken rule shows up as
 * InvalidOperationException. No test resets the singleton, so every test acts on the same
 * instance.
 */
using System;
using System.Linq;
using Ixtarex.Firebase.Analytics;
using Ixtarex.Firebase.App;
using Xunit;

namespace Tests
{
    public class FirebaseAnalyticsTests
    {
        /// <summary>
        /// Building a parameter already runs its checks, so the refusal tests below can put these
        /// helpers straight into Assert.Throws.
        /// </summary>
        static EventParameter Str(string name, string value) => new EventParameter(name, EventParameter.E_Type.STRING_PARAM, value);
        static EventParameter Int(string name, long value) => new EventParameter(name, EventParameter.E_Type.INT_PARAM, value);

        [Fact]
        public void StartedAnalyticsCreatesTheDefaultAppOnceAndTakesTheUserId()
        {
            // The launcher starts both parts, then the game's CRM component starts analytics once it knows the player's id.
            NativeFirebaseAnalyticsDll.OnInitialize();
            NativeFirebaseAppDll.OnInitialize();
            // Native initialisation of both parts comes before Init, in that order, as the
            // launcher does.
            FirebaseAnalytics.Instance.Init();
            var app = FirebaseAppManager.Instance.AppInstance;
            Assert.NotNull(app);
            // A second Init must reuse the app instead of making a new one, and Assert.Same checks
            // this by reference.
            FirebaseAnalytics.Instance.Init();
            Assert.Same(app, FirebaseAppManager.Instance.AppInstance);
            FirebaseAnalytics.Instance.SetUserID("fed-id-42");
            // A 257-character id is refused, while the short id above is accepted.
            Assert.Throws<InvalidOperationException>(() => FirebaseAnalytics.Instance.SetUserID(new string('a', 257)));
        }

        [Fact]
        public void EventNamesParametersAndValuesOutsideTheRulesAreRefused()
        {
            // Each name breaks one rule: the reserved screen_view, a leading digit, a space, the
            // firebase_ prefix, or a length of 40.
            foreach (var name in new[] { "screen_view", "1race", "race end", "firebase_race", new string('a', 40) })
                Assert.Throws<InvalidOperationException>(() => new EventDefinition(name, new string[0], null));
            // 39 characters pass, so names must stay under 40; error_count is accepted as an
            // ordinary name.
            new EventDefinition(new string('a', 39), new string[0], null);
            new EventDefinition("error_count", new string[0], null);
            // A definition with 20 plus 6 parameter slots, 26 in all, is refused.
            Assert.Throws<InvalidOperationException>(() => new EventDefinition("big", new string[20], new string[6]));

            Assert.Throws<InvalidOperationException>(() => Str("ga_track", "x"));
            // Only the STRING_PARAM and INT_PARAM types are accepted here; LONG is refused at
            // construction.
            Assert.Throws<InvalidOperationException>(() => new EventParameter("position", EventParameter.E_Type.LONG, 2));
            // String values are refused at 100 characters and accepted at 99, and values starting
            // with google_ are refused.
            Assert.Throws<InvalidOperationException>(() => Str("track", new string('a', 100)));
            Assert.Throws<InvalidOperationException>(() => Str("track", "google_x"));
            Str("track", new string('a', 99));
        }

        [Fact]
        public void LogEventRefusesParametersTheDefinitionDoesNotAllow()
        {
            var definition = new EventDefinition("lap_done", new[] { "lap" }, new[] { "track" });
            Action<EventParameter[]> log = parameters => FirebaseAnalytics.Instance.LogEvent(definition, parameters);
            // Both calls are refused: the first passes only the string track, the second adds car,
            // which the definition does not name.
            Assert.Throws<InvalidOperationException>(() => log(new[] { Str("track", "harbor") }));
            Assert.Throws<InvalidOperationException>(() => log(new[] { Int("lap", 1), Str("car", "red") }));
            // A repeated parameter name fails with ArgumentException, not
            // InvalidOperationException.
            Assert.Throws<ArgumentException>(() => log(new[] { Int("lap", 1), Int("lap", 2) }));
            // 26 integer parameters are refused whatever their names.
            Assert.Throws<InvalidOperationException>(() => log(Enumerable.Range(0, 26).Select(i => Int("p" + i, i)).ToArray()));
            log(new[] { Int("lap", 3) });
        }

        [Fact]
        public void UserPropertiesAreCheckedStoredAndLimited()
        {
            // user_id is a reserved property name, 24-character names are refused, and so are
            // 36-character values.
            Assert.Throws<InvalidOperationException>(() => new UserProperty("user_id", "x"));
            Assert.Throws<InvalidOperationException>(() => new UserProperty(new string('a', 24), "x"));
            Assert.Throws<InvalidOperationException>(() => new UserProperty("garage", new string('a', 36)));

            var storage = FirebaseAnalytics.Instance.UserPropertyStorageObject;
            storage.RegisterUserPropertyByName(new UserProperty("garage", "large"));
            Assert.Equal("large", storage["garage"].Value.Value);
            // Lookups for a name never registered return null, while the SIGN_UP_METHOD default is
            // always present.
            Assert.Null(storage["unknown"]);
            Assert.NotNull(storage[FirebaseAnalytics.E_DefaultUserProperties.SIGN_UP_METHOD]);

            // 25 distinct properties are accepted and prop0 can take a new value, but a 26th
            // distinct name is refused.
            for (int i = 0; i < 25; i++)
                FirebaseAnalytics.Instance.SetUserProperty(new UserProperty("prop" + i, "v"));
            FirebaseAnalytics.Instance.SetUserProperty(new UserProperty("prop0", "w"));
            Assert.Throws<InvalidOperationException>(() => FirebaseAnalytics.Instance.SetUserProperty(new UserProperty("prop25", "v")));
        }
    }
}
