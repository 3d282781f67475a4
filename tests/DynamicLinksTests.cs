/*
 * Tests the dynamic link layer from start to finish. A builder turns a deep link, a domain and
 * per-platform parameters into a long link whose query carries each set value, or into a short
 * link made asynchronously on the domain. The manager singleton, set up once in the static
 * constructor, takes opened URLs, recognizes links in this format and hands their data to
 * OnNewDynamicLink subscribers, holding them while forwarding is off. The manager and its
 * forwarding switch are shared by every test, so each test attaches its handler only inside
 * try/finally and removes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Ixtarex.Firebase.DynamicLinks;
using Xunit;

namespace Tests
{
    public class DynamicLinksTests
    {
        // As the program starts the part: the launcher's OnInitialize, then the HUD's DynamicLinks.Init.
        static DynamicLinksTests()
        {
            // Runs once, before any test touches the builder or the manager, so every test sees an
            // initialized singleton.
            NativeFirebaseDynamicLinksDll.OnInitialize();
            FirebaseDynamicLinksManager.Instance.Init();
        }

        static DynamicLinkBuilder NewBuilder(string domain = "game.page.link")
        {
            var builder = new DynamicLinkBuilder("com.example.game", "com.example.game.ios");
            // The space tests encoding: it comes back as %20 inside the link parameter.
            builder.Link = new Uri("https://game.example/invite?code=A B");
            builder.Domain = domain;
            return builder;
        }

        [Fact]
        public void ParametersAreBuiltIntoTheLongLink()
        {
            using (var builder = NewBuilder())
            {
                // Zero still appears as amv=0, so zero is sent rather than treated as unset.
                // Likewise, a false ForcedRedirectEnabled gives efr=0.
                builder.AndroidParameters.MinimumVersion = 0;
                builder.AndroidParameters.FallbackUrl = new Uri("https://game.example/android");
                builder.iOSParameters.AppStoreId = "123";
                builder.GoogleAnalyticsParameters.Source = "share";
                builder.GoogleAnalyticsParameters.Campaign = "spring sale";
                builder.iTunesConnectAnalyticsParameters.ProviderToken = "pt1";
                builder.NavigationInfoParameters.ForcedRedirectEnabled = false;
                builder.SocialMetaTagParameters.Title = "Race me";
                builder.OtherPlatformParameters.FallbackUrl = new Uri("https://game.example/web");

                using (var link = builder.BuildLink())
                {
                    Assert.Equal("https://game.page.link/", link.Uri.GetLeftPart(UriPartial.Path));
                    var query = HttpUtility.ParseQueryString(link.Uri.Query);
                    Assert.Equal("https://game.example/invite?code=A%20B", query["link"]);
                    Assert.Equal("com.example.game", query["apn"]);
                    Assert.Equal("0", query["amv"]);
                    Assert.Equal("https://game.example/android", query["afl"]);
                    Assert.Equal("com.example.game.ios", query["ibi"]);
                    Assert.Equal("123", query["isi"]);
                    Assert.Equal("share", query["utm_source"]);
                    Assert.Equal("spring sale", query["utm_campaign"]);
                    Assert.Equal("pt1", query["pt"]);
                    Assert.Equal("0", query["efr"]);
                    Assert.Equal("Race me", query["st"]);
                    Assert.Equal("https://game.example/web", query["ofl"]);
                    // Twelve keys: link plus eleven values. apn and ibi come from the
                    // constructor's package names because Android and iOS parameters were touched.
                    // The third test shows they stay out when those parameters are untouched.
                    Assert.Equal(12, query.Count);
                }
            }
        }

        [Fact]
        public void ShortLinkIsMadeOnTheDomainAndResolvesToTheDeepLink()
        {
            using (var builder = NewBuilder())
            {
                // The pattern below expects exactly four letters or digits after the domain for
                // the Short path length.
                var task = builder.BuildShortLink(DynamicLinkPathLength.Short);
                Assert.True(task.Wait(5000));
                using (var shortLink = task.Result)
                {
                    Assert.Matches("^https://game.page.link/[A-Za-z0-9]{4}$", shortLink.ShortLink.AbsoluteUri);
                    // The preview link is the short link with d=1 appended.
                    Assert.Equal(shortLink.ShortLink.AbsoluteUri + "?d=1", shortLink.PreviewLink.AbsoluteUri);

                    // Opening the short link through the manager resolves it back to the original
                    // deep link.
                    var received = Receive(() => FirebaseDynamicLinksManager.Instance.OpenURL(shortLink.ShortLink));
                    Assert.Equal("https://game.example/invite?code=A%20B", Assert.Single(received).link);
                }
            }
        }

        [Fact]
        public void LinkNeedsDomainAndDeepLink_LastValueWins_UntouchedPlatformsStayOut()
        {
            using (var noDomain = NewBuilder(domain: null))
            {
                // Without a domain neither form is built. The long link's Uri is null, and the
                // short-link task completes with a null result rather than faulting.
                using (var link = noDomain.BuildLink())
                    Assert.Null(link.Uri);
                var task = noDomain.BuildShortLink();
                Assert.True(task.Wait(5000));
                Assert.Null(task.Result);
            }

            using (var builder = NewBuilder())
            {
                builder.Link = null;
                using (var link = builder.BuildLink())
                    Assert.Null(link.Uri);
            }

            using (var builder = NewBuilder())
            {
                using (var link = builder.BuildLink())
                    Assert.Equal(new[] { "link" }, HttpUtility.ParseQueryString(link.Uri.Query).AllKeys);

                builder.AndroidParameters.MinimumVersion = 3;
                // Only the value at build time counts, so 7 replaces 3 in the next build.
                builder.BuildLink().Dispose();
                builder.AndroidParameters.MinimumVersion = 7;
                using (var link = builder.BuildLink())
                    Assert.Equal("7", HttpUtility.ParseQueryString(link.Uri.Query)["amv"]);

                // A property set back to null is not sent: the value built before stays.
                builder.AndroidParameters.MinimumVersion = null;
                using (var link = builder.BuildLink())
                    Assert.Equal("7", HttpUtility.ParseQueryString(link.Uri.Query)["amv"]);
            }
        }

        [Fact]
        public void PendingLinksWaitUntilForwardedThenComeAsTheyArrive()
        {
            Uri opened;
            using (var builder = NewBuilder())
            {
                builder.AndroidParameters.MinimumVersion = 3;
                using (var link = builder.BuildLink())
                    opened = link.Uri;
            }

            var received = new List<PendingDynamicLinkData>();
            FirebaseDynamicLinksManager.OnNewDynamicLinkDelegate handler = received.Add;
            // With forwarding off, recognized links are queued instead of raised, so the handler
            // sees nothing until forwarding is switched back on.
            FirebaseDynamicLinksManager.Instance.ForwardPendingDynamicLinks(false);
            FirebaseDynamicLinksManager.Instance.OnNewDynamicLink += handler;
            try
            {
                Assert.True(FirebaseDynamicLinksManager.Instance.OpenURL(opened));
                // A plain web URL and null are not recognized: both return false and nothing is
                // queued.
                Assert.False(FirebaseDynamicLinksManager.Instance.OpenURL(new Uri("https://game.example/page?x=1")));
                Assert.False(FirebaseDynamicLinksManager.Instance.OpenURL(null));
                Assert.Empty(received);

                // Switching forwarding on delivers the one queued link to the already subscribed
                // handler before the call returns.
                FirebaseDynamicLinksManager.Instance.ForwardPendingDynamicLinks(true);
                var pending = Assert.Single(received);
                Assert.Equal("https://game.example/invite?code=A%20B", pending.link);
                Assert.Equal("3", pending.minimumAppVersion);
                Assert.Equal(LinkMatchType.Unique, pending.matchType);
                Assert.Null(pending.exceptionMessage);
                // clickTimestamp is in Unix milliseconds, so it must fall within the last minute.
                Assert.InRange((long)pending.clickTimestamp, DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeMilliseconds(), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

                // With forwarding on, a new open is delivered at once, making two.
                Assert.True(FirebaseDynamicLinksManager.Instance.OpenURL(opened));
                Assert.Equal(2, received.Count);
            }
            finally
            {
                // Removing the handler stops it from collecting links in later tests. Forwarding
                // is left on.
                FirebaseDynamicLinksManager.Instance.OnNewDynamicLink -= handler;
            }
        }

        // The links the manager hands on while fn runs, with forwarding on.
        static List<PendingDynamicLinkData> Receive(Func<bool> fn)
        {
            var received = new List<PendingDynamicLinkData>();
            FirebaseDynamicLinksManager.OnNewDynamicLinkDelegate handler = received.Add;
            // Forwarding is turned on before the handler is attached, so links already pending at
            // that moment are not collected here. The assert requires fn to report its URL as
            // recognized.
            FirebaseDynamicLinksManager.Instance.ForwardPendingDynamicLinks(true);
            FirebaseDynamicLinksManager.Instance.OnNewDynamicLink += handler;
            try
            {
                Assert.True(fn());
            }
            finally
            {
                FirebaseDynamicLinksManager.Instance.OnNewDynamicLink -= handler;
            }
            return received;
        }
    }
}
