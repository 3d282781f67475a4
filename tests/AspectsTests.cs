/*
 * Checks the fast-access scheme, in which a field is named by an integer token and read or written
 * through a switch over tokens instead of by reflection. A hand-written class in the generated
 * shape supplies a token lookup and the two switches, and the tests ask FastAccess for tokens and
 * then use them. The tests also check that a popup's lookup hands PopupBase fields up a level, and
 * that a type with no lookup gives token 0.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Xunit;

namespace Tests
{
    public class AspectsTests
    {
        // The shape the build's generated code gives a fast-access class: a static token lookup
        // and the two switches over the tokens.
        private class Part : IFastAccess
        {
            public int Speed;
            public string Name;

            protected static int GetFastToken(FastTokenKey key, int level)
            {
                var map = new Dictionary<FastTokenKey, int>
                {
                    [new FastTokenKey("[Tests.dll]Tests.AspectsTests/Part", "Speed")] = 1,
                    [new FastTokenKey("[Tests.dll]Tests.AspectsTests/Part", "Name")] = 2,
                };
                // Shift binds tighter than or, so the level sits in the bits from 24 up: Speed at
                // level 1 gives 1 | 1 << 24 = 0x01000001. An unknown key gives 0.
                return map.TryGetValue(key, out int token) ? token | level << 24 : 0;
            }

            void IFastAccess.SetFastValue(int token, int level, object value)
            {
                switch (token)
                {
                    case 1: Speed = (int)value; break;
                    case 2: Name = (string)value; break;
                    default: throw new FastAccessException(token);
                }
            }

            object IFastAccess.GetFastValue(int token, int level)
            {
                // Token 1 is boxed as an int, and any other token besides 2 throws, just as the
                // setter does.
                return token == 1 ? Speed : token == 2 ? (object)Name : throw new FastAccessException(token);
            }
        }

        [Fact]
        public void FieldsAreReadAndWrittenThroughTheirTokens()
        {
            IFastAccess part = new Part();
            // Asked for at level 0, both the static form and the instance form give the bare
            // tokens 1 and 2.
            int speed = FastAccess.GetFastToken(typeof(Part), typeof(Part).GetField("Speed"));
            int name = part.GetFastToken(typeof(Part).GetField("Name"));
            Assert.Equal(1, speed);
            Assert.Equal(2, name);

            part.SetFastValue(speed, 120);
            part.SetFastValue(name, "coupe");
            Assert.Equal(120, ((Part)part).Speed);
            Assert.Equal("coupe", part.GetFastValue(name));
            // Token 9 matches no field, so the getter throws.
            Assert.Throws<FastAccessException>(() => part.GetFastValue(9));
        }

        // A popup's lookup hands a PopupBase field on to PopupBase's own lookup, one level up.
        [Theory]
        [InlineData(typeof(UserInterface.Popups.RaceTutorial.RaceSlidesPopup), "GetRaceSlidesPopupFastToken")]
        [InlineData(typeof(UserInterface.Popups.TLERewardsPopup), "GetTLERewardsPopupFastToken")]
        public void APopupsBaseFieldsTakePopupBaseTokens(System.Type popup, string lookup)
        {
            var root = new FastTokenKey("[UserInterface.dll]UserInterface.Popups.PopupBase", "Root");
            var method = popup.GetMethod(lookup, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // The expected value is Root's token 2 at level 1, that is 0x01000002, even though the
            // call passes level 0.
            Assert.Equal(2 | 1 << 24, (int)method.Invoke(null, new object[] { root, 0 }));
        }

        [Fact]
        public void TypesWithoutATokenLookupGiveTokenZero()
        {
            // The lookup here is given a method rather than a field, on a test class that has no
            // lookup at all.
            Assert.Equal(0, FastAccess.GetFastToken(typeof(CollectionsTests), typeof(CollectionsTests).GetMethod("ObservableHashSetRaisesOnlyForRealChanges")));
        }
    }
}
