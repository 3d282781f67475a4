/*
 * Describes a character with visuals, a car and order settings, and picks characters from the
 * Characters table. PickRandom chooses among enabled entries and falls back to Default when none
 * are enabled. PickSpecific and PickSpecificOrRandom first try to resolve an id through
 * ToCharacter. GetUnfiltered and GetFiltered keep only characters at or below a level, and
 * GetFiltered prefers those whose order token filter matches a requested type.
 */
using Ixtarex.Engine;
using Game.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    public class Character : Generic.BaseData, Ixtarex.Engine.TableLoader.GenericElement<string>
    {
        /// <summary>
        /// Fallback returned when no character is enabled, or by PickSpecific when the id does not
        /// resolve.
        /// </summary>
        public static readonly Character Default = new Character
        {
            NameID = "chars.COOL_DUDE_NAME",
            HeadImagePath = "Menus/assets/png/characters/cool_dude_face.png",
            FullBodyImagePath = "Menus/assets/png/characters/cool_dude_full.png",
            CarID = new Cars.Cells.CarCell("BISHI_ECLIPSE"),
        };

        /// <summary>
        /// Key for the table loader; it forwards to ID.
        /// </summary>
        public string Id => ID; // impl GenericElement<K> = string for Component 

        public string ID { get; set; } = string.Empty;

        public bool IsEnabled { get; set; } = true;

        public int Level { get; set; }

        /// Visuals
        public string NameID { get; set; }
        public string Name => NameID.LocString();

        public string HeadImagePath { get; set; }
        public string FullBodyImagePath { get; set; }

        ///  CarRoom
        public Cars.Cells.CarCell? CarID { get; set; }
        public Cars.Car? Car => CarID?.Data;

        ///  Order
        public string? OrderTokenFilter { get; set; }

        public Cells.TokenCell? OrderTutoTokenID { get; set; }
        public Token? OrderTutoToken => OrderTutoTokenID?.Data;
        public int OrderTutoAmount { get; set; }
        public int OrderTutoSC { get; set; }
        public int OrderTutoXP { get; set; }
        public Cells.PresetCell? OrderPresetID { get; set; }
        public Preset? OrderPreset => OrderPresetID?.Data;

        public Generic.Cells.MultiStringCell? OrderFlavourTextIDs { get; set; }
        public string? OrderFlavourTextID => OrderFlavourTextIDs?.MessageID;
        public string? OrderFlavourText => OrderFlavourTextIDs?.Message;
        public string? OrderHappyEmojiPath { get; set; }
        public string? OrderMadEmojiPath { get; set; }

        public int OrderMapX { get; set; }
        public int OrderMapY { get; set; }

        public string OrderDestinationNameID { get; set; }
        public string OrderDestinationName => OrderDestinationNameID.LocString();

        /// <summary>
        /// The list comes from Characters.Table filtered by IsEnabled, while the level queries use
        /// Characters.EnabledList. A null rng is replaced only when two or more characters qualify;
        /// a single one is returned without drawing.
        /// </summary>
        public static Character PickRandom(Random rng)
        {
            var list = Characters.Table.Where(c => c.IsEnabled).ToList();
            if (list.Count > 1)
            {
                rng = rng ?? new Random();
                return list[rng.Next(list.Count)];
            }
            else if (list.Count == 1)
            {
                return list[0];
            }
            else return Default;
        }

        public static Character PickSpecific(string charId) => Extensions.CharacterExtensions.ToCharacter(charId) ?? Default;

        public static Character PickSpecificOrRandom(string charId, Random rng) => Extensions.CharacterExtensions.ToCharacter(charId) ?? PickRandom(rng);

        public static IEnumerable<Character> GetUnfiltered(int? level = null)
        {
            // A null level counts as 0, so only characters at level 0 or below are returned.
            level ??= 0;
            return Characters.EnabledList.Where(c => c.Level <= level);
        }

        /// <summary>
        /// Characters whose filter parses to a type in validTypes come first. If none match,
        /// characters with no filter are returned. If neither group has entries, the result is
        /// every character at or below the level. An empty validTypes skips matching and goes
        /// straight to GetUnfiltered.
        /// </summary>
        public static IEnumerable<Character> GetFiltered(IEnumerable<Token.EFilterType> validTypes, int? level = null)
        {
            if (!validTypes.Any())
            {
                return GetUnfiltered(level);
            }

            var specList = new List<Character>();
            var unspecList = new List<Character>();
            level ??= 0;
            for (var i = 0; i < Characters.EnabledList.Count; i++)
            {
                Character? c = Characters.EnabledList[i];
                if (c.Level <= level)
                {
                    string orderF = c.OrderTokenFilter;
                    if (string.IsNullOrWhiteSpace(orderF))
                    {
                        unspecList.Add(c);
                    }
                    else
                    {
                        // The filter text is parsed again on every call.
                        IEnumerable<Token.EFilterType>? charFilters = Token.ParseFilterTypes(orderF);
                        if (Enumerable.Intersect(charFilters, validTypes).Any())
                        {
                            specList.Add(c);
                        }
                    }
                }
            }

            // Example: validTypes {A}, X has filter "A", Y has no filter; the result is [X], or
            // [Y] when X is absent.
            return specList.Count > 0 ? specList : unspecList.Count > 0 ? unspecList : GetUnfiltered(level);
        }

        public override string ToString()
            => string.Format("{0} - {1} ({2})", base.ToString(), Id, Car);
    }
}
