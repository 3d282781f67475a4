using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Components.CRM;
using Game.Components.CustomerCare;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Graphics;
using Game.Components.Graphics._2D;
using Game.Components.Graphics.VFX;
using Game.Components.Map;
using Game.Components.Market;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Game.Online;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Utils.Extensions
{
    /// <summary>
    /// The game's shortcuts: the world's game components, searches through the object tree, and
    /// small value helpers. Partial, so that an area can add its own piece.
    /// </summary>
    public static partial class GameExt
    {
        #region World components

        public static MapComponent GetMap(this World world) => MapComponent.SafeLoader.GetInst(world);
        public static EventManagerComponent GetEventMgr(this World world) => EventManagerComponent.SafeLoader.GetInst(world);
        public static RacingProgression GetRacingProgression(this World world) => RacingProgression.SafeLoader.GetInst(world);
        public static SkillComponent GetSkillComponent(this World world) => SkillComponent.SafeLoader.GetInst(world);
        public static AdsBuildingComponent GetAdsBuilding(this World world) => AdsBuildingComponent.SafeLoader.GetInst(world);
        public static GameCrmComponent GetGameCRM(this World world) => GameCrmComponent.SafeLoader.GetInst(world);
        public static GameTleComponent GetGameTLE(this World world) => GameTleComponent.SafeLoader.GetInst(world);
        public static GameTleDataComponent GetGameTLEData(this World world) => GameTleDataComponent.SafeLoader.GetInst(world);
        public static GameDlcComponent GetGameDLC(this World world) => GameDlcComponent.SafeLoader.GetInst(world);
        public static ATCarWasher GetCarWasherAT(this World world) => ATCarWasher.SafeLoader.GetInst(world);
        public static InventoryComponent GetInventory(this World world) => InventoryComponent.SafeLoader.GetInst(world);
        public static PlayerProgressionComponent GetPlayerProgression(this World world) => PlayerProgressionComponent.SafeLoader.GetInst(world);
        public static PlayerProfileComponent GetPlayer(this World world) => PlayerProfileComponent.SafeLoader.GetInst(world);
        public static GameAdsComponent GetGameAdsComponent(this World world) => GameAdsComponent.SafeLoader.GetInst(world);
        public static MarketComponent GetMarketComponent(this World world) => MarketComponent.SafeLoader.GetInst(world);

        // Level components: they stand in the level's components, where the world finds them.
        public static LayoutManagement GetLayoutManagement(this World world) => world?.GetGlobalComponent<LayoutManagement>();
        public static VFXManager GetVfxMgr(this World world) => world?.GetGlobalComponent<VFXManager>();
        public static TrafficComponent GetTraffic(this World world) => world?.GetGlobalComponent<TrafficComponent>();
        public static LayoutComponent GetLayout(this World world) => world?.GetGlobalComponent<LayoutComponent>();
        public static Game.Components.Audio.AudioManager GetAudioMgr(this World world) => world?.GetGlobalComponent<Game.Components.Audio.AudioManager>();
        public static SWFComponent GetSWFComponent(this World world) => world?.GetGlobalComponent<SWFComponent>();

        public static GameClientComponent GetGameClient(this World world)
            => world == null ? null : EngineOnline.Engine.ClientModeExtension.GetClient(world) as GameClientComponent;

        /// <summary>
        /// The racing progression of the player the scene shows, which stands on that player's
        /// profile object.
        /// </summary>
        public static RacingProgression GetCurrentPlayerRacingProgression(this World world)
            => world?.GetProfileGameObject(world.SceneCredential())?.GetComponent<RacingProgression>();

        #endregion

        #region Object tree

        /// <summary>
        /// Where a search goes from an object: Leaf is the object and everything below it, Root the
        /// object and its parents up to the root, Down everything below it without the object; the
        /// two combined directions take the first one, then the other without the object again.
        /// </summary>
        public enum FindDirection
        {
            Leaf,
            Root,
            RootThenLeaf,
            LeafThenRoot,
            Down,
        }

        public static IEnumerable<GameObject> Traverse(this GameObject self, FindDirection direction)
        {
            if (self == null)
                yield break;
            switch (direction)
            {
                case FindDirection.Leaf:
                case FindDirection.LeafThenRoot:
                    yield return self;
                    foreach (var go in self.AllChildren)
                        yield return go;
                    if (direction == FindDirection.LeafThenRoot)
                        for (var p = self.Parent; p != null; p = p.Parent)
                            yield return p;
                    break;
                case FindDirection.Root:
                case FindDirection.RootThenLeaf:
                    for (var p = self; p != null; p = p.Parent)
                        yield return p;
                    if (direction == FindDirection.RootThenLeaf)
                        foreach (var go in self.AllChildren)
                            yield return go;
                    break;
                case FindDirection.Down:
                    foreach (var go in self.AllChildren)
                        yield return go;
                    break;
            }
        }

        public static IEnumerable<T> FindComponents<T>(this GameObject self, FindDirection direction = FindDirection.Leaf) where T : Component
            => self.Traverse(direction).SelectMany(go => go.GetComponents<T>());

        public static T FindComponent<T>(this GameObject self, FindDirection direction = FindDirection.Leaf) where T : Component
            => self.FindComponents<T>(direction).FirstOrDefault();

        /// <summary>
        /// FindComponent for an interface that components implement.
        /// </summary>
        public static I FindComponentI<I>(this GameObject self, FindDirection direction = FindDirection.Leaf) where I : class
            => self.Traverse(direction).SelectMany(go => go.AllComponents).OfType<I>().FirstOrDefault();

        public static IEnumerable<T> FindAllDecendantsComponents<T>(this GameObject self) where T : Component
            => self.FindComponents<T>(FindDirection.Leaf);

        public static IEnumerable<GameObject> FindObjectsByName(this GameObject self, string name, FindDirection direction = FindDirection.Leaf)
            => self.Traverse(direction).Where(go => go.Name == name);

        public static VisualStateOwnerComponent GetVisualStateOwner(this GameObject self)
            => self.FindComponent<VisualStateOwnerComponent>(FindDirection.Leaf);

        /// <summary>
        /// Moves the object's sprites to the given distance layer toward the camera.
        /// </summary>
        public static void ChangeCameraLayer(this GameObject self, RootSpriteController.CameraDistanceLayers layer)
        {
            var controller = self.FindComponent<RootSpriteController>(FindDirection.Leaf);
            if (controller != null)
                controller.CameraDistanceLayer = layer;
        }

        public static void SetEnabled(this GameObject self, bool enabled) => self.Enabled = enabled;

        public static void SetEnabled(this Component self, bool enabled) => self.Enabled = enabled;

        public static void SetCanSave(this GameObject self, bool canSave = true) => self.CanSave = canSave;

        public static void DestroyAllChildren(this GameObject self)
        {
            foreach (var child in self.Children.ToList())
                child.Destroy();
        }

        /// <summary>
        /// A new object built from this one's template, in the same world and with the same name; it
        /// has no parent until the caller gives it one.
        /// </summary>
        public static GameObject Clone(this GameObject self)
            => self.World.CreateObject(TObject.FromObject(self), self.Name);

        public static GameObject LoadTemplate(this GameObject self, string path, string name = null)
            => self.AddGameObjectFromFile(path, name);

        public static Task<GameObject> LoadTemplateAsync(this GameObject self, string path, string name = null)
            => self.AddGameObjectFromFileAsync(path, name);

        #endregion

        #region Time

        public static bool IsPast(this DateTime self) => self <= ServerTime.Now;

        public static bool IsFutur(this DateTime self) => self > ServerTime.Now;

        /// <summary>
        /// Dates at or before the epoch mark an unset time.
        /// </summary>
        public static bool IsValid(this DateTime self) => self > ServerTime.Epoch;

        public static bool IsNegOrZero(this TimeSpan self) => self <= TimeSpan.Zero;

        public static bool IsPos(this TimeSpan self) => self > TimeSpan.Zero;

        /// <summary>
        /// Whole seconds, rounded up so that a countdown shows 0 only once it is over; never negative.
        /// </summary>
        public static int SmartSeconds(this TimeSpan self)
            => self <= TimeSpan.Zero ? 0 : (int)Math.Min(int.MaxValue, Math.Ceiling(self.TotalSeconds));

        public static double Div(this TimeSpan self, TimeSpan divisor) => (double)self.Ticks / divisor.Ticks;

        public static double SafeDiv(this TimeSpan self, TimeSpan divisor) => divisor == TimeSpan.Zero ? 0 : self.Div(divisor);

        public static TimeSpan Min(this TimeSpan a, TimeSpan b) => a <= b ? a : b;

        /// <summary>
        /// The time changed by a bonus ratio: -0.25 takes a quarter off.
        /// </summary>
        public static TimeSpan Bonify(this TimeSpan self, float bonus) => TimeSpan.FromTicks((long)(self.Ticks * (1.0 + bonus)));

        public static string ToDebug(this DateTime self, bool withDate = true)
            => self.ToString(withDate ? "yyyy-MM-dd HH:mm:ss" : "HH:mm:ss");

        public static string ToDebug(this TimeSpan self) => self.ToString(@"d\.hh\:mm\:ss");

        public static string ToDebug(this Vector3 self) => $"({self.X:0.###}, {self.Y:0.###}, {self.Z:0.###})";

        #endregion

        #region Numbers

        /// <summary>
        /// The amount changed by a bonus ratio, rounded: 0.1 adds a tenth.
        /// </summary>
        public static int Bonify(this int self, float bonus) => (int)Math.Round(self * (1.0 + bonus));

        public static int Multiply(this int self, double factor)
            => (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Round(self * factor)));

        public static int Multiply(int a, int b) => (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, (long)a * b));

        public static float Limit(this float self, float min, float max) => self < min ? min : (self > max ? max : self);

        /// <summary>
        /// Limit that stays at min when the range is empty (max below min).
        /// </summary>
        public static int SafeLimit(this int self, int min, int max) => max < min || self < min ? min : (self > max ? max : self);

        public static bool IsZero(this float self) => Math.Abs(self) < 1e-5f;

        /// <summary>
        /// True when the value holds at least one of the flags.
        /// </summary>
        public static bool TestAny<T>(this T self, T flags) where T : struct, Enum
            => (Convert.ToInt64(self) & Convert.ToInt64(flags)) != 0;

        #endregion

        #region Collections

        public static bool TryGet<T>(this IList<T> self, int index, out T item)
        {
            if (self != null && index >= 0 && index < self.Count)
            {
                item = self[index];
                return true;
            }
            item = default(T);
            return false;
        }

        public static void RemoveLast<T>(this IList<T> self) => self.RemoveAt(self.Count - 1);

        public static void AddRangeLast<T>(this LinkedList<T> self, IEnumerable<T> items)
        {
            foreach (var item in items)
                self.AddLast(item);
        }

        /// <summary>
        /// Removes every element that matches and returns how many went.
        /// </summary>
        public static int RemoveIf<T>(this ICollection<T> self, Func<T, bool> predicate)
        {
            var removed = self.Where(predicate).ToList();
            foreach (var item in removed)
                self.Remove(item);
            return removed.Count;
        }

        public static TResult MaxOrDefault<T, TResult>(this IEnumerable<T> self, Func<T, TResult> selector)
            => self.Any() ? self.Max(selector) : default(TResult);

        public static IEnumerable<T> YieldIfNonNull<T>(this T self) where T : class
            => self == null ? Enumerable.Empty<T>() : new[] { self };

        public static IEnumerable<T> ToEnumerable<T>(this T item) => new[] { item };

        public static T Last<T>(IEnumerable<T> source) => source.Last();

        #endregion

        #region Rotations

        /// <summary>
        /// The angles in degrees about X, Y and Z that GameExQuat.FromEulerDeg turns back into this
        /// rotation.
        /// </summary>
        public static Vector3 ToEulerDegEx(this Quaternion self) => GameExQuat.ToEulerDeg(self);

        public static Quaternion FromEulerDeg(this Vector3 self) => GameExQuat.FromEulerDeg(self);

        public static Quaternion ToQuatFromEulerDeg(this Vector3 self) => GameExQuat.FromEulerDeg(self);

        #endregion
    }
}
