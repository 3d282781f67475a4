/*
 * Keeps a process-wide registry of these production buildings so callers can walk their work and
 * pickup items across every map. Each instance joins the registry in OnPostStart and leaves it in
 * OnStop. Entries are weak references, so a building that is dropped without OnStop is pruned the
 * next time the registry is read. Each read takes a snapshot of the live entries under a lock and,
 * if anything was added since the last read, re-sorts the registry by each area's lowest z and
 * then x. The fast-access members pass token reads and writes for this class on to the base class
 * by level.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Sequences;
using Ixtarex.Aspects;

using Game.Data;
using Game.Templates;
using Game.Utils.Extensions;
using Game.Components.Gameplay.Utils;
using Game.Components.Map;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings.Productions
{
  [Component("Buildings/Productions/")]
  [Scriptable]
  public class CommonComponent : ParallelItemsComponent, IFastAccess
  {
    /// <summary>
    /// Weak references mean the registry never keeps a stopped or unloaded building alive;
    /// additions, removals and pruning of this list all happen under lock (s_commonPool).
    /// </summary>
    private static LinkedList<Game.Utils.WeakRef<CommonComponent>> s_commonPool = new LinkedList<Game.Utils.WeakRef<CommonComponent>>();
    /// <summary>
    /// Every addition sets this flag and the next read clears it after re-sorting, so the sort runs
    /// only after new entries have arrived.
    /// </summary>
    private static bool s_needSorting = false;

    private static IEnumerable<CommonComponent> _IterOnPool()
    {
      var list = new List<Game.Utils.WeakRef<CommonComponent>>(s_commonPool.Count);

      lock (s_commonPool)
      {
        // The walk reads Next before calling Remove, so removing a dead entry does not lose the
        // current position.
        var next = s_commonPool.First;
        LinkedListNode<Game.Utils.WeakRef<CommonComponent>> remove;
        while (next != null)
        {
          if (next.Value.Target == null)
          {
            remove = next;
            next = next.Next;
            s_commonPool.Remove(remove);
          }
          else
          {
            list.Add(next.Value);
            next = next.Next;
          }
        }

        // sort by z,x, because previous buildings should have higher priority
        if (s_needSorting)
        {
          // Example: areas with MinBounds (x=5, z=1) and (x=0, z=2) sort with the z=1 area first;
          // equal z falls back to the smaller x. The list is rebuilt from the sorted snapshot, so
          // later reads keep this order without sorting again.
          list = list.OrderBy(r => r.Target.Area.MinBounds.z).ThenBy(r => r.Target.Area.MinBounds.x).ToList();
          s_commonPool.Clear();
          s_commonPool.AddRangeLast(list);
          s_needSorting = false;
        }
      }
      // Targets are read again after the lock is released. An entry collected in that gap is
      // skipped.
      return list.Select(r => r.Target).Where(c => c != null);
    }

    private static IEnumerable<CommonComponent> _IterOnMap(MapComponent map) => map?.GetBuildings().OfType<CommonComponent>() ?? Enumerable.Empty<CommonComponent>();

    private static void _AddToPool(CommonComponent cmp)
    {
      if (cmp != null)
      {
        lock (s_commonPool)
        {
          s_commonPool.AddLast(new Game.Utils.WeakRef<CommonComponent>(cmp));
          s_needSorting = true;
        }
      }
    }

    private static void _RemoveFromPool(CommonComponent cmp)
    {
      if (cmp != null)
      {
        lock (s_commonPool)
        {
          s_commonPool.RemoveIf(r => r.Target == null || r.Target == cmp);
        }
      }
    }

    /// <summary>
    /// Pruning and sorting run at call time, but the IsUnlocked and Active filter is applied lazily
    /// during enumeration, so it sees state as of the loop rather than the call.
    /// </summary>
    public static IEnumerable<CommonComponent> _GetComponents(MapComponent map = null)
    {
      // iterate all commons, including these on shared maps
      var iter = _IterOnPool();

      // filter out the rest
      return iter.Where(c => c.IsUnlocked && c.Active);
    }

    /// <summary>
    /// Nothing runs until the result is enumerated. It then yields one pair per work item, visiting
    /// components in registry order; a component with no work items adds no pairs.
    /// </summary>
    public static IEnumerable<(CommonComponent, ItemsComponent.IItem)> GetPooledWorkItems(MapComponent map = null)
    {
      var components = _GetComponents(map);
      foreach (var c in components)
      {
        foreach (var i in c.WorkItems)
        {
          yield return ValueTuple.Create(c, (ItemsComponent.IItem)i);
        }
      }
    }

    public static IEnumerable<(CommonComponent, ItemsComponent.IItem)> GetPooledPickupItems(MapComponent map = null)
    {
      var components = _GetComponents(map);
      foreach (var c in components)
      {
        foreach (var i in c.PickupItems)
        {
          yield return ValueTuple.Create(c, (ItemsComponent.IItem)i);
        }
      }
    }

    public CommonComponent() : this(Building.EType.Common) { }

    protected CommonComponent(Building.EType type) : base(type) { }

    public override IEnumerable<Token> GetRelatedTokens() => CanvasComponent.GetAssignableTokens();

    public override IEnumerable<InteractableComponent.IAction> GetActions(int categoryId = -1) => base.GetTokenActions(1);

    public override void OnPostStart()
    {
      base.OnPostStart();

      // The instance registers only after base start has finished, and OnStop unregisters it
      // before base stop, so the registry holds it only between those two points.
      _AddToPool(this);
    }

    public override void OnStop()
    {
      _RemoveFromPool(this);
      base.OnStop();
    }

    /// <summary>
    /// Level 0 means this class, which has no fast-access members, so a level-0 write is dropped
    /// and a level-0 read returns null; other levels go to the base with the level lowered by one.
    /// </summary>
    void IFastAccess.SetFastValue(int token, int level, object value) {
      if (level != 0) base.SetFastValue(token, level - 1, value);
    }

    object IFastAccess.GetFastValue(int token, int level) {
      if (level != 0) return base.GetFastValue(token, level - 1);
      return null;
    }

    static Dictionary<FastTokenKey, int> __FastAccessMap;
    /// <summary>
    /// The map is created empty and nothing adds to it, so every key resolves through
    /// ParallelItemsComponent at level + 1.
    /// </summary>
    protected static new int FastAccess(FastTokenKey fastTokenKey, int level) {
      lock (typeof(CommonComponent)) {
        if (__FastAccessMap == null)
          __FastAccessMap = new Dictionary<FastTokenKey, int>();
        if (!__FastAccessMap.TryGetValue(fastTokenKey, out int fastAccessToken))
          fastAccessToken = ParallelItemsComponent.GetFastAccessToken(fastTokenKey, level + 1);
        else fastAccessToken |= (level << 24);
        return fastAccessToken;
      }
    }
	}
}
