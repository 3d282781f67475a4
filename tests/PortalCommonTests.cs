/*
 * Exercises MarketOperations on a JObject market whose slots are keyed by the slot index written
 * as a string, with a Validator whose answer can be switched and which records every operation it
 * is asked about. Each market operation returns a bool and passes the touched slot through an out
 * parameter, and the tests show which slot rules return false and which throw. The rest covers
 * MatcherSection.GenerateMatchers on a profile's "$default" section and a CompressionUtils round
 * trip.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Portal.Common;
using Portal.Common.Matcher;
using Portal.Common.SharedProfile;
using Xunit;

namespace Tests
{
    public class PortalCommonTests
    {
        /// <summary>
        /// Accept decides every answer. Asked lets a test count how many operations actually
        /// reached the validator.
        /// </summary>
        private class Validator : IMarketOperationValidator
        {
            public bool Accept = true;
            public readonly List<MarketOperation> Asked = new List<MarketOperation>();

            public bool IsValid(MarketOperation operation)
            {
                Asked.Add(operation);
                return Accept;
            }
        }

        /// <summary>
        /// Every offer made here is 3 "wood" at a price of 40; only the slot, the id and the
        /// advertise flag change.
        /// </summary>
        private static MarketOperation Add(int slot, string id, bool advertise = false)
        {
            return new MarketOperation
            {
                SlotIndex = slot,
                AddOffer = new AddOffer { Id = id, TokenId = "wood", Quantity = 3, Price = 40, Advertise = advertise },
            };
        }

        [Fact]
        public void OfferIsAddedBoughtAndCollectedOnTheMarket()
        {
            var validator = new Validator();
            // The TimeSpan sets how long an advertisement lasts: with 24 hours, the "ad" time is
            // later than now plus 23 hours.
            var operations = new MarketOperations(validator, TimeSpan.FromHours(24));
            var market = new JObject();

            Assert.True(operations.AddOffer(market, Add(2, "offer-1", advertise: true), out var offer));
            // The out value is the very token stored under "2", not a copy.
            Assert.Same(market["2"], offer);
            Assert.Equal("offer-1", offer["id"].Value<string>());
            Assert.Equal("wood", offer["tokenId"].Value<string>());
            Assert.Equal(3, offer["quantity"].Value<int>());
            Assert.Equal(40, offer["price"].Value<int>());
            Assert.False(offer["sold"].Value<bool>());
            Assert.True(offer["ad"].Value<DateTime>() > DateTime.UtcNow.AddHours(23));

            var buyer = new PlayerInfo { Credential = "fed:9", EmpireName = "Rivals", Level = 7, Avatar = "a1" };
            // Buying marks the slot sold and copies the buyer's credential and level into it.
            Assert.True(operations.BuyOffer(market, new MarketOperation { SlotIndex = 2 }, buyer, out offer));
            Assert.True(market["2"]["sold"].Value<bool>());
            Assert.Equal("fed:9", market["2"]["fedId"].Value<string>());
            Assert.Equal(7, market["2"]["level"].Value<int>());

            Assert.True(operations.CollectOffer(market, new MarketOperation { SlotIndex = 2 }, out offer));
            Assert.Null(market["2"]);
            // Three validator calls: one each for the add, the buy and the collect.
            Assert.Equal(3, validator.Asked.Count);
        }

        [Fact]
        public void OperationRefusedByValidatorLeavesMarketUnchanged()
        {
            var validator = new Validator();
            var operations = new MarketOperations(validator, TimeSpan.FromHours(1));
            var market = new JObject();
            operations.AddOffer(market, Add(0, "kept"), out _);
            // A deep snapshot taken before the refusals, compared with DeepEquals, shows that no
            // refused call left a partial write.
            var before = market.DeepClone();
            validator.Accept = false;

            Assert.False(operations.AddOffer(market, Add(1, "new"), out _));
            Assert.False(operations.AdvertiseOffer(market, new MarketOperation { SlotIndex = 0 }, out _));
            Assert.False(operations.BuyOffer(market, new MarketOperation { SlotIndex = 0 }, new PlayerInfo(), out _));
            Assert.False(operations.RemoveOffer(market, new MarketOperation { SlotIndex = 0 }, out _));
            Assert.True(JToken.DeepEquals(before, market));
        }

        [Fact]
        public void SlotRulesRefuseOrThrow()
        {
            var validator = new Validator();
            var operations = new MarketOperations(validator, TimeSpan.FromHours(1));
            var market = new JObject();
            operations.AddOffer(market, Add(0, "first"), out _);

            // Another offer on a taken slot is a conflict.
            var taken = Assert.Throws<InvalidMarketOperationException>(() => operations.AddOffer(market, Add(0, "second"), out _));
            // The exception's Result is InvalidOperation, and the slot keeps the first offer.
            Assert.Equal(MarketResult.InvalidOperation, taken.Result);
            Assert.Equal("first", market["0"]["id"].Value<string>());

            // A repeated request for the same offer succeeds without asking the validator.
            validator.Accept = false;
            validator.Asked.Clear();
            Assert.True(operations.AddOffer(market, Add(0, "first"), out _));
            Assert.Empty(validator.Asked);
            validator.Accept = true;

            // An unsold offer cannot be collected, a sold one cannot be bought again.
            Assert.Throws<InvalidMarketOperationException>(() => operations.CollectOffer(market, new MarketOperation { SlotIndex = 0 }, out _));
            Assert.True(operations.BuyOffer(market, new MarketOperation { SlotIndex = 0 }, new PlayerInfo(), out _));
            // A second purchase of a sold offer returns false rather than throwing.
            Assert.False(operations.BuyOffer(market, new MarketOperation { SlotIndex = 0 }, new PlayerInfo(), out _));

            // Empty slots: advertise throws, the others return false.
            Assert.Throws<InvalidMarketOperationException>(() => operations.AdvertiseOffer(market, new MarketOperation { SlotIndex = 5 }, out _));
            Assert.False(operations.RemoveOffer(market, new MarketOperation { SlotIndex = 5 }, out _));
            Assert.False(operations.CollectOffer(market, new MarketOperation { SlotIndex = 5 }, out _));
            Assert.False(operations.BuyOffer(market, new MarketOperation { SlotIndex = 5 }, new PlayerInfo(), out _));
        }

        [Fact]
        public void MatchersAreGeneratedFromTheDefaultProfileSection()
        {
            var profile = JObject.Parse(@"{ ""$default"": {
                ""/Profile"": { ""EmpireName"": ""Harbour"", ""Level"": 12, ""XP"": 340, ""OpenedSurvey"": true },
                ""/RacingProgression"": { ""CareerTrophies"": 5 } } }");

            // GenerateMatchers reads the "$default" section. The "/Profile" and
            // "/RacingProgression" keys become "Profile" and "RacingProgression", and the trophy
            // count comes from the argument (77), not from the profile.
            MatcherSection.GenerateMatchers(profile, 77, out var matchers);

            Assert.Equal("Harbour", matchers[MatcherSection.EmpireName].Value<string>());
            Assert.Equal(12, matchers[MatcherSection.PlayerLevel].Value<int>());
            Assert.Equal(340, matchers[MatcherSection.PlayerXP].Value<int>());
            // The boolean OpenedSurvey is stored as the number 1.
            Assert.Equal(1, matchers[MatcherSection.OpenedSurvey].Value<int>());
            Assert.Equal(77, matchers[MatcherSection.PlayerThrophies].Value<int>());
            Assert.Equal(5, matchers["RacingProgression"]["CareerTrophies"].Value<int>());
            // Absent fields take their defaults.
            Assert.Equal(-1, matchers["Profile"]["GameRating"].Value<int>());
            // A missing LastRacePosition defaults to 1, while a missing GameRating defaults to -1.
            Assert.Equal(1, matchers["RacingProgression"]["LastRacePosition"].Value<int>());

            // A profile with no "$default" section still produces every matcher, with an empty
            // name and level 0.
            MatcherSection.GenerateMatchers(new JObject(), 0, out var empty);
            Assert.Equal(string.Empty, empty[MatcherSection.EmpireName].Value<string>());
            Assert.Equal(0, empty[MatcherSection.PlayerLevel].Value<int>());
        }

        [Fact]
        public void CompressedProfileDataRoundTrips()
        {
            var text = "{\"Profile\":{\"EmpireName\":\"Ünïcode ✓\"}}";

            // The text has non-ASCII characters, so the round trip shows that the encoding
            // survives compression.
            Assert.Equal(text, CompressionUtils.Decompress(CompressionUtils.Compress(text)));
            // Four arbitrary bytes are not valid compressed data. ThrowsAny accepts any exception
            // type.
            Assert.ThrowsAny<Exception>(() => CompressionUtils.Decompress(new byte[] { 1, 2, 3, 4 }));
        }
    }
}
