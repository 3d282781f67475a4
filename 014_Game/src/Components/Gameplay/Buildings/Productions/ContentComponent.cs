/*
 * Models a building that fills one slot of a ContainerComponent. While attached, it takes its
 * area, pickup tool, related tokens and actions from the container and is marked as a slave.
 * SetContainer attaches or detaches it and raises the matching events. Every change to the pending
 * flag recomputes the work state from the work and pickup queues. At start it restores a missing
 * visual from its template before base start runs, and the fast-access members expose its fields
 * and properties by number, passing unknown keys to CanvasComponent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Templates;

using Game.Data;
using Game.Utils.Extensions;
using Game.Components.Map;
using Game.Components.Gameplay.Utils;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Templates;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Attributes;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings.Productions
{
  [Scriptable]
  [Component("Buildings/Productions/")]
  public class ContentComponent : CanvasComponent, IFastAccess
  {
    /// <summary>
    /// Normally set through SetContainer, which keeps the events, IsSlave and the tutorial index in
    /// step. The fast-access write for token 3 assigns it directly and skips all of that.
    /// </summary>
    private ContainerComponent _container;

    [Scriptable]
    public event EventHandler OnAddedToContainer;

    [Scriptable]
    public event EventHandler OnRemovedFromContainer;

    public ContainerComponent Container { get { return _container; } }

    [Scriptable]
    public int ContentIndex { get; private set; } = -1;

    /// <summary>
    /// Only the first work item is checked: false when there are no work items or when the first
    /// one is empty.
    /// </summary>
    public bool HasContent => WorkItems.Count > 0 && !WorkItems[0].IsEmpty;

    [TemplateOverride(true)]
    public bool TokenPending { get; set; } = false;

    public override bool HasPickupTool => Container?.HasPickupTool ?? false;

    public override Tool PickupTool => Container?.PickupTool;

    public override string PickupToolId => Container?.PickupToolId ?? string.Empty;

    public override bool IsInteractive => false;

    /// <summary>
    /// Reads prefer the container's area, but writes always go to base storage, so a value set
    /// while attached only shows once the content is detached.
    /// </summary>
    public override MapComponent.Area Area { get => Container?.Area ?? base.Area; set => base.Area = value; }

    public ContentComponent() : this(Building.EType.Content) { }

    protected ContentComponent(Building.EType type) : base(type) { }

    /// <summary>
    /// Nothing happens if the container is the same one, even with a different index, so a new
    /// index for the same container is not stored.
    /// </summary>
    internal void SetContainer(ContainerComponent container, int index)
    {
      if(container != _container)
      {
        if (_container != null)
        {
          // Raised while _container still points to the old container, so handlers can see which
          // one was left.
          OnRemovedFromContainer?.Invoke(this, EventArgs.Empty);
          TutorialBuildingIndex = 0;
        }
        _container = container;
        ContentIndex = index;
        IsSlave = container != null;
        if (_container != null)
        {
          // Example: a container with WorkQueueMaxCapacity 4 gives index 5. The added event fires
          // after the fields are updated, so handlers see the new Container and ContentIndex.
          TutorialBuildingIndex = container.WorkQueueMaxCapacity + 1;
          OnAddedToContainer?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    internal void Activate()
    {
      ReadyStage();
    }

    internal void SetTokenPending(bool pending)
    {
      TokenPending = pending;
      // The state is recomputed immediately so the idle visual switches between Idle and DoneIdle
      // along with the pending flag.
      UpdateWorkState();
    }

    private void _RestoreVisual()
    {
      // The visual is rebuilt only when Data is set and no child named Visual is found; if the
      // template file gives null, the object is left unchanged.
      if (GameObject.GetChildByName("Visual", false) == null && Data != null)
      {
        var tobj = TObject.FromFile(Data.TemplatePath);
        var context = new TemplateContext(true);
        context["World"] = World;
        if (tobj == null) { }
        else tobj.ApplyTo(GameObject, changeOptions: ApplyOptions.All, context: context);
      }
    }

    protected override void UpdateWorkState()
    {
      // Example: no work and no pickups gives Idle, shown as DoneIdle while TokenPending is set.
      // Work queued with room in the pickup queue gives Working. Work queued with a full pickup
      // queue, or only pickups waiting, gives DoneIdle.
      if (WorkQueueCount == 0 && PickupQueueCount == 0)
      {
        SetWorkState(ProductionComponent.EWorkState.Idle,
          visualWorkState: (TokenPending) ? ProductionComponent.EWorkState.DoneIdle : ProductionComponent.EWorkState.Idle);
      }
      else if (WorkQueueCount > 0 && HasRoomInPickupQueue)
      {
        SetWorkState(ProductionComponent.EWorkState.Working);
      }
      else
      {
        SetWorkState(ProductionComponent.EWorkState.DoneIdle);
      }
    }

    public override IEnumerable<Token> GetRelatedTokens() => Container?.GetRelatedTokens() ?? Enumerable.Empty<Token>();

    public override IEnumerable<InteractableComponent.IAction> GetActions(int categoryId = -1) => Container?.GetActions(categoryId) ?? Enumerable.Empty<InteractableComponent.IAction>();

    public override void OnPostStart()
    {
      // Runs before base start so the template's visual children already exist when the base start
      // logic runs.
      _RestoreVisual();
      base.OnPostStart();

      // NPC instances skip the first work-state update.
      if(!IsNPC)
        UpdateWorkState();
    }

    void IFastAccess.SetFastValue(int token, int level, object value) {
      if (level != 0) { base.SetFastValue(token, level - 1, value); return; }
      // Tokens 4, 5 and 8–11 are computed read-only properties, so writes to them are ignored;
      // unknown tokens throw FastAccessException.
      switch (token) {
        case 4:
        case 5:
        case 8:
        case 9:
        case 10:
        case 11:
          break;
        case 1:
          this.OnAddedToContainer = (EventHandler)value;
          break;
        case 2:
          this.OnRemovedFromContainer = (EventHandler)value;
          break;
        case 3:
          this._container = (ContainerComponent)value;
          break;
        case 6:
          this.ContentIndex = (int)value;
          break;
        case 7:
          this.TokenPending = (bool)value;
          break;
        case 12:
          // This goes through the Area setter, which stores to base even while the content is
          // attached.
          this.Area = (MapComponent.Area)value;
          break;
        default:
          throw new FastAccessException(token);
      }
    }

    object IFastAccess.GetFastValue(int token, int level) {
      if (level != 0) return base.GetFastValue(token, level - 1);
      // Each case returns the member that __FastAccessMap maps to that number.
      switch (token) {
        case 1:
          return this.OnAddedToContainer;
        case 2:
          return this.OnRemovedFromContainer;
        case 3:
          return this._container;
        case 4:
          return this.Container;
        case 5:
          return this.HasContent;
        case 6:
          return this.ContentIndex;
        case 7:
          return this.TokenPending;
        case 8:
          return this.HasPickupTool;
        case 9:
          return this.PickupTool;
        case 10:
          return this.PickupToolId;
        case 11:
          return this.IsInteractive;
        case 12:
          return this.Area;
        default:
          throw new FastAccessException(token);
      }
    }

    static Dictionary<FastTokenKey, int> __FastAccessMap;
    /// <summary>
    /// The map is built once, on the first call, under a lock on the type; the numbers 1–12 must
    /// match both switch statements.
    /// </summary>
    protected static new int FastAccess(FastTokenKey fastTokenKey, int level) {
      lock (typeof(ContentComponent)) {
        if (__FastAccessMap == null)
          __FastAccessMap = new Dictionary<FastTokenKey, int> {
            [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ContentComponent", "OnAddedToContainer")] = 1,
            [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ContentComponent", "OnRemovedFromContainer")] = 2,
            [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ContentComponent", "_container")] = 3,
            [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ContentComponent", "Container")] = 4,
            [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ContentComponent", "HasContent")] = 5,
            [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ContentComponent", "ContentIndex")] = 6,
            [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ContentComponent", "TokenPending")] = 7,
            [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ContentComponent", "HasPickupTool")] = 8,
            [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ContentComponent", "PickupTool")] = 9,
            [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ContentComponent", "PickupToolId")] = 10,
            [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ContentComponent", "IsInteractive")] = 11,
            [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.ContentComponent", "Area")] = 12
          };
        if (!__FastAccessMap.TryGetValue(fastTokenKey, out int fastAccessToken))
          fastAccessToken = CanvasComponent.FastAccess(fastTokenKey, level + 1);
        else fastAccessToken |= (level << 24);
        return fastAccessToken;
      }
    }
  }
}
