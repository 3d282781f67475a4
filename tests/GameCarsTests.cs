using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Ixtarex.Engine;
using Stubs;
using Xunit;
using static Tests.GameSetUp;
using CarInfo = Game.Components.PlayerProfile.PlayerProgressionComponent.CarInfo;
using SpecialCustomization = Game.Data.Cars.CarCustomization.SpecialCustomization;

namespace Tests
{
    /// <summary>
    /// The player's cars (014_Game/src/Data/Cars and the profile's components): a car of the design
    /// workbooks' Cars table customised through CustomizationComponent and upgraded through
    /// PlayerProgressionComponent, the inventory paying the costs of the car's rank and tier tables.
    /// The player is logged in through the online platform's server stand-in and the profile object
    /// stands where the profile manager puts it (Meta/Profiles/&lt;fed id&gt;).
    /// </summary>
    [Collection("GameApplication")]
    public class GameCarsTests
    {
        /// <summary>
        /// The profile of a logged-in player of level 2 whose saved garage holds car_tuner unlocked, at
        /// its first rank and tier.
        /// </summary>
        private static async Task<PlayerProgressionComponent> StartGarage(OnlinePlatformServer server, string user)
        {
            var profile = await StartProfile(server, user);
            var inventory = profile.AddComponent<InventoryComponent>();
            var progression = profile.AddComponent<PlayerProgressionComponent>();
            progression.__CarInfos = new Dictionary<string, CarInfo> { ["car_tuner"] = new CarInfo { dataId = "car_tuner", rankDelta = 0, tier = 1 } };
            await Give(inventory, Token.PrimaryLevelToken, 2);
            return progression;
        }

        [Fact]
        public void CarIsCustomisedAndUpgraded() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var progression = await StartGarage(server, "player-garage");
                var inventory = progression.Inventory;
                var customization = progression.GameObject.AddComponent<CustomizationComponent>();
                var car = progression.GetCarInfo("car_tuner");
                await Give(inventory, Token.SCToken, 1000);
                await Give(inventory, "plank".ToToken(), 2);
                Assert.Equal((1, 1, 8f, 4f), (car.Rank, car.Tier, car.Stats.Acceleration, car.Stats.Grip));

                // Customised: an official colour of the car's table, then the player's own matte paint
                // over it, red rims and a plate.
                customization.SelectStaticPreset("ixa_red", "car_tuner");
                var red = customization.GetCurrentPreset("car_tuner", null);
                Assert.Equal(new Color(0.8f, 0.05f, 0.05f, 1f), red.MainColorBody);
                var paint = customization.NewCustomPreset();
                paint.MainColor = "0000FF";
                paint.Shader = CustomizationComponent.ShaderType.Matte;
                paint.BasePreset = "ixa_red";
                customization.SaveCustomPreset(paint, "car_tuner");
                customization.SetCustomColor(new Color32(255, 0, 0, 255), "car_tuner", SpecialCustomization.Rims);
                customization.SetPlateName("car_tuner", "IXA 42");

                var painted = customization.GetCurrentPreset("car_tuner", null);
                Assert.Equal(new Color(0f, 0f, 1f, 1f), painted.MainColorBody);
                Assert.Equal(new Vector4(0f, 0f, 1f, 1f), painted.ReflectionWeightBody);
                Assert.Equal(red.MainColorCustom, painted.MainColorCustom);
                Assert.Equal(new Color(0.8f, 0.05f, 0.05f, 1f), customization.GetStaticPreset("ixa_red").MainColorBody);
                var saved = customization.CarCustomizations["car_tuner"];
                Assert.Equal(("custom:0", true, "IXA 42"), (saved.MaterialPreset, saved.HasCustomRimsColor, saved.PlateName));

                // Upgraded: rank 1 to 2 costs 120, then the tier's two parts (2 planks, 150) are bought
                // and the tier validated; the stats follow the rank and tier rows.
                Assert.True(await progression.PayrForCarRankUpAsync(car));
                Assert.Equal((2, 880), (car.Rank, inventory.GetToken(Token.SCToken)));
                Assert.True(await progression.PayForCarTierUpAsync(car, 0));
                Assert.True(await progression.PayForCarTierUpAsync(car, 1));
                progression.ValidateCarTierUp(car);
                Assert.Equal((2, 730, 0), (car.Tier, inventory.GetToken(Token.SCToken), inventory.GetToken("plank")));
                Assert.Equal(8.8f, car.Stats.Acceleration, 3);
                Assert.Equal(126f, car.Stats.TopSpeed, 3);
                Assert.Equal(5f, car.Stats.Grip, 3);
                Assert.Equal(3.6f, car.Stats.MaxForceDrift, 3);
            }
        });

        [Fact]
        public void CarsTakeOnlyTheirOwnColoursWhichEveryProfileReads()
        {
            using (var server = NewServer())
            {
                OnGameThread(async () =>
                {
                    var customization = (await StartGarage(server, "player-painter")).GameObject.AddComponent<CustomizationComponent>();

                    // A colour outside the car's table, or an unknown car, stores nothing.
                    customization.SelectStaticPreset("no_such_colour", "car_tuner");
                    customization.SelectStaticPreset("ixa_red", "no_such_car");
                    Assert.Empty(customization.CarCustomizations);

                    // The player's own paint is dropped with the car's reset, once no other car uses it.
                    var paint = customization.NewCustomPreset();
                    paint.MainColor = "00FF00";
                    customization.SaveCustomPreset(paint, "car_tuner");
                    customization.ResetMaterialPreset("car_tuner");
                    Assert.Empty(customization.CustomMaterialPresets);
                    Assert.Empty(customization.CarCustomizations);
                });

                // The official colours are read once per process and stand in a later player's
                // profile too.
                OnGameThread(async () =>
                {
                    var customization = (await StartGarage(server, "player-next")).GameObject.AddComponent<CustomizationComponent>();
                    customization.SelectStaticPreset("ixa_black", "car_starter");
                    var paint = customization.GetCurrentPreset("car_starter", new CustomizationComponent.MaterialPreset());
                    Assert.Equal(new Color(0.02f, 0.02f, 0.02f, 1f), paint.MainColorBody);
                });
            }
        }

        [Fact]
        public void UpgradesTheInventoryCannotPayAreRefusedAndTheTopRankIsNotPassed() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var progression = await StartGarage(server, "player-short");
                var inventory = progression.Inventory;
                var car = progression.GetCarInfo("car_tuner");
                await Give(inventory, Token.SCToken, 100);

                // 120 due, 100 held: refused, nothing taken.
                Assert.False(await progression.PayrForCarRankUpAsync(car));
                Assert.Equal((1, 100), (car.Rank, inventory.GetToken(Token.SCToken)));

                // A part is paid once and a tier is validated only once all its parts are paid; the
                // planks part is refused while no planks are held.
                await Give(inventory, Token.SCToken, 400);
                Assert.True(await progression.PayForCarTierUpAsync(car, 1));
                Assert.False(await progression.PayForCarTierUpAsync(car, 1));
                Assert.False(await progression.PayForCarTierUpAsync(car, 0));
                progression.ValidateCarTierUp(car);
                Assert.Equal((1, 350), (car.Tier, inventory.GetToken(Token.SCToken)));

                // Ranks 2 and 3 cost 120 and 300; at the top rank (3) the next is refused.
                await Give(inventory, Token.SCToken, 570);
                Assert.True(await progression.PayrForCarRankUpAsync(car));
                Assert.True(await progression.PayrForCarRankUpAsync(car));
                Assert.False(await progression.PayrForCarRankUpAsync(car));
                Assert.Equal((3, 500), (car.Rank, inventory.GetToken(Token.SCToken)));
            }
        });

        [Fact]
        public void ALiveryKeepsItsColourThroughTheSavedProfile() => OnGameThread(async () =>
        {
            using (var server = NewServer())
            {
                var customization = (await StartGarage(server, "player-livery")).GameObject.AddComponent<CustomizationComponent>();
                // The livery image 1 stands in a livery set, as the design data's sets would hold it.
                var sets = typeof(Game.Data.Cars.LiveriesSetList).GetField("_list", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                var set = new Game.Data.Cars.LiverySet();
                typeof(Game.Data.Cars.LiverySet).GetField("_liveries", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(set, new List<Game.Data.Cars.LiveryData> { new Game.Data.Cars.LiveryData { Id = 1 } });
                sets.SetValue(null, new List<Game.Data.Cars.LiverySet> { set });
                try
                {
                    // A green livery (ARGB FF20D840) on the car, saved with the profile as its template text
                    // (GameProfileSection.FromGameObject) and read back from that text.
                    customization.SelectStaticPreset("ixa_red", "car_tuner");
                    customization.SaveCustomLiverySet(new List<CustomizationComponent.Livery> { new CustomizationComponent.Livery { Color = 0xFF20D840, X = 0.5f } }, "car_tuner");
                    var text = Ixtarex.Templates.TObject.FromObject(customization.GameObject).ToString("j");
                    var read = new CustomizationComponent.CarCustomization("car_tuner") { LiveriesData = (string)Newtonsoft.Json.Linq.JObject.Parse(text).SelectToken("..LiveriesData") };
                    var livery = Assert.Single(read.Liveries);
                    Assert.Equal((0xFF20D840u, 0.5f), (livery.Color, livery.X));

                    // A livery saved before as UTF-16 text (version, image, X at 1/500, the rest 0, then
                    // the colour ARGB FF2040A0 in two halves) still reads.
                    read.LiveriesData = "\u0001\u0001\u00FA\0\0\0\0\0\0\0\u40A0\uFF20";
                    livery = Assert.Single(read.Liveries);
                    Assert.Equal((0xFF2040A0u, 0.5f), (livery.Color, livery.X));
                }
                finally
                {
                    sets.SetValue(null, null);
                }
            }
        });
    }
}
