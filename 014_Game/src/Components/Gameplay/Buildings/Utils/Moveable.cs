/*
 * Lets a player drag a building around the isometric map and shows which cells of its footprint
 * can take it. Incoming 2D coordinates get the snapError offset added, are converted to isometric
 * space and snapped to the map grid. MoveTo applies the result, while CanMoveTo only asks the
 * BuildingComponent. Highlight tiles live under one shared root object in the world, split into
 * available and unavailable parents, and are reused by disabling them rather than destroying them.
 * gridHighlights tracks the tiles this instance is showing, and the root is destroyed when the
 * component stops unless KeepRoot was called.
 */
using Ixtarex.Aspects;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Map;
using Game.Extensions;
using Game.Online;
using Game.Templates;
using Game.Tutorial;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.Gameplay.Buildings.Utils
{
  [Component("Buildings/Utils/")]
  public class Moveable : Component, IFastAccess
  {
    /// <summary>
    /// Set by KeepRoot; when true, OnStop leaves the shared highlight root in the world.
    /// </summary>
    private bool keepRoot;
    /// <summary>
    /// Names of the shared root and its two child parents; every instance finds the same objects
    /// through these names.
    /// </summary>
    private const string ROOT = "grid_highlight";
    private const string AVAILABLE = "available";
    private const string UNAVAILABLE = "unavailable";
    /// <summary>
    /// Parents of the reusable tiles; GetAvailable and GetUnavailable call FindHighlightRoots again
    /// once available_ref has been destroyed.
    /// </summary>
    private GameObject available_ref;
    private GameObject unavailable_ref;

    public string AvailableGrid { get; set; } = "Sprites/Buildings/Special/available_grid/tycoon_building_available_grid.tx";

    public string UnavailableGrid { get; set; } = "Sprites/Buildings/Special/unavailable_grid/tycoon_building_unavailable_grid.tx";

    /// <summary>
    /// False while disabled or when the world's client component reports VisitedPlayer; if there is
    /// no client component, it counts as not visiting.
    /// </summary>
    public bool CanBeMoved => Enabled && !((EngineOnline.Engine.ClientModeExtension.GetClient(World) as GameClientComponent)?.VisitedPlayer ?? false);

    /// <summary>
    /// An offset added to every raw coordinate before conversion in MoveTo and CanMoveTo; Reset
    /// sets it back to zero.
    /// </summary>
    public Vector2 snapError = new Vector2();

    /// <summary>
    /// Tiles this instance is currently showing; any child not in this set is free for reuse.
    /// </summary>
    private HashSet<GameObject> gridHighlights = new HashSet<GameObject>();
    private bool isHighlight = false;

    /// <summary>
    /// The component itself is not saved with its object.
    /// </summary>
    public Moveable() => CanSave = false;

    public override void OnPostStart()
    {
      base.OnPostStart();
      FindHighlightRoots();
    }

    private void FindHighlightRoots()
    {
      // Reuses an existing root if one is found, otherwise creates an empty root with both
      // parents; in both cases the root is marked as not savable.
      GameObject root = World.Root.FindObject(ROOT);
      if (root != null)
      {
        root.CanSave = false;
        available_ref = root.FindObject(AVAILABLE);
        unavailable_ref = root.FindObject(UNAVAILABLE);
      }
      else
      {
        root = World.Root.AddGameObject((TObject) null, ROOT, new Vector3?(), new Quaternion?(), CreateOptions.None, (IProgress<float>) null);
        root.CanSave = false;
        available_ref = root.AddGameObject((TObject) null, AVAILABLE, new Vector3?(), new Quaternion?(), CreateOptions.None, (IProgress<float>) null);
        unavailable_ref = root.AddGameObject((TObject) null, UNAVAILABLE, new Vector3?(), new Quaternion?(), CreateOptions.None, (IProgress<float>) null);
      }
    }

    /// <summary>
    /// Destroys the root and all its tiles, including tiles shown by other Moveable instances.
    /// </summary>
    public static void FlushHighlight(World w)
    {
      GameObject gameObject = w.Root.FindObject(ROOT);
      gameObject?.Destroy();
    }

    public void KeepRoot()
    {
      keepRoot = true;
    }

    public override void OnStop()
    {
      if (!keepRoot)
        FlushHighlight(World);

      base.OnStop();
    }

    public void Reset()
    {
      snapError = Vector2.Zero;
      GridHighlight(false);
    }

    /// <summary>
    /// Ignored unless CanBeMoved is true. The object is first placed at the exact converted
    /// position and then snapped from that stored position. After that, the BuildingComponent is
    /// told it is moving and the tiles are redrawn at the new cell.
    /// </summary>
    public void MoveTo(float x, float y)
    {
      if (!CanBeMoved) return;
      Vector2 coord = new Vector2(x, y) + snapError;
      Vector3 worldPosition = coord.ToIsometricPos();
      GameObject.WorldPosition = worldPosition;
      Vector3 pos = GameObject.WorldPosition;
      GameObject.WorldPosition = MapComponent.Snap(GameObject.WorldPosition);
      GameObject.GetComponent<BuildingComponent>()?.InvokeMoving();
      UpdateHighlight();
    }

    /// <summary>
    /// Uses the same conversion and snap as MoveTo but leaves the object alone; returns false when
    /// disabled or when there is no BuildingComponent.
    /// </summary>
    public bool CanMoveTo(float x, float y)
    {
      if (!Enabled) return false;
      Vector2 coord = new Vector2(x, y) + snapError;
      Vector3 worldPosition = coord.ToIsometricPos();
      worldPosition = MapComponent.Snap(worldPosition);
      var cmp = GameObject.GetComponent<BuildingComponent>();
      return cmp?.CanMoveTo(worldPosition) ?? false;
    }

    [Verb]
    public void DebugToggleHighlight()
    {
      // Toggles this object's tutorial highlight through the tutorial utils component; isHighlight
      // records the last state requested.
      ITutorialUtils tutu = (GameObject.FindComponent(TutorialComponent.UtilsPath) as ITutorialUtils);
      tutu.Highlight(GameObject, !isHighlight);
      isHighlight = !isHighlight;
    }

    [Verb]
    public void DebugToggleGridHighlight()
    {
      // Any shown tile counts as on, so the toggle switches highlighting off.
      if (gridHighlights.Count <= 0)
        GridHighlight(true);
      else
        GridHighlight(false);
    }

    public void UpdateHighlight()
    {
      // Redraws only when tiles are already shown, so moving never turns highlighting on by
      // itself.
      if (gridHighlights.Count == 0) return;
      GridHighlight(false);
      GridHighlight(true);
    }

    /// <summary>
    /// Turning highlighting on does not release the old tiles first; UpdateHighlight is the path
    /// that releases before redrawing.
    /// </summary>
    public void GridHighlight(bool on)
    {
      if (!on)
      {
        ReleaseAll();
      }
      else
      {
        Vector3 coord = GameObject.WorldPosition;
        BuildingComponent cmp = GameObject.GetComponent<BuildingComponent>();
        // Each cell is tested on its own as a 1×1×1 footprint, so a single blocked cell marks only
        // that cell as unavailable.
        MapComponent.Dimensions dummy = new MapComponent.Dimensions(1, 1, 1);
        if (cmp != null)
        {
          int width = cmp.Width;
          int depth = cmp.Depth;
          // Example: Width 2 and Depth 3 give 6 tiles, at X offsets 0 and −0.5 and Z offsets 0,
          // −0.5 and −1 from the building's position. Nothing is shown if there is no
          // BuildingComponent.
          for (int w = 0; w < width; w++)
          {
            for (int d = 0; d < depth; d++)
            {
              Vector3 pos = coord;
              pos.X -= (w * 0.5f);
              pos.Z -= (d * 0.5f);

              GameObject g = null;

              if (cmp.SafeMap.CanMoveBuildingTo(cmp, pos, dummy))
              {
                g = GetAvailable();
              }
              else
              {
                g = GetUnavailable();
              }

              g.WorldPosition = pos;
              gridHighlights.Add(g);
            }
          }
        }
      }
    }

    protected GameObject GetAvailable()
    {
      if (available_ref.Destroyed)
      {
        FindHighlightRoots();
      }

      // Takes the first child that this instance is not already showing.
      GameObject go = available_ref.Children.FirstOrDefault(x => !gridHighlights.Contains(x));

      // An untemplated tile is destroyed and replaced with a fresh one loaded from the grid file.
      if (go != null && go.Untemplated)
      {
        go.Destroy();
        go = null;
      }

      if (go == null)
      {
        go = available_ref.AddGameObjectFromFile(AvailableGrid);
        // A newly created tile is recorded here; GridHighlight adds every returned tile, which
        // also covers reused ones.
        gridHighlights.Add(go);
      }
      else
      {
        go.Enabled = true;
      }
      return go;
    }

    protected GameObject GetUnavailable()
    {
      if (available_ref.Destroyed)
      {
        FindHighlightRoots();
      }

      GameObject go = unavailable_ref.Children.FirstOrDefault(x => !gridHighlights.Contains(x));

      if (go != null && go.Untemplated)
      {
        go.Destroy();
        go = null;
      }

      if (go == null)
      {
        go = unavailable_ref.AddGameObjectFromFile(UnavailableGrid);
        gridHighlights.Add(go);
      }
      else
      {
        go.Enabled = true;
      }
      return go;
    }

    /// <summary>
    /// Hides one tile and frees it for reuse.
    /// </summary>
    protected void Release(GameObject go)
    {
      go.Enabled = false;
      gridHighlights.Remove(go);
    }

    protected void ReleaseAll()
    {
      // The set is copied before clearing; the tiles stay under their parent, hidden, so they can
      // be reused later.
      List<GameObject> tmp = new List<GameObject>(gridHighlights);
      gridHighlights.Clear();
      for (int i = 0, count = tmp.Count; i < count; i++)
      {
        tmp[i].Enabled = false;
      }
    }

    void IFastAccess.SetFastValue(int token, int level, object value) {
		// Level 0 means this class; higher levels go to the base with the level lowered by one.
		// Token 9 is the read-only CanBeMoved, so writes to it are ignored.
		if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
		switch (token) {
			case 9:
				break;
			case 1:
				this.snapError = (Vector2)value;
				break;
			case 2:
				this.gridHighlights = (HashSet<GameObject>)value;
				break;
			case 3:
				this.keepRoot = (bool)value;
				break;
			case 4:
				this.available_ref = (GameObject)value;
				break;
			case 5:
				this.unavailable_ref = (GameObject)value;
				break;
			case 6:
				this.isHighlight = (bool)value;
				break;
			case 7:
				this.AvailableGrid = (string)value;
				break;
			case 8:
				this.UnavailableGrid = (string)value;
				break;
			default:
				throw new FastAccessException(token);
		}
		return;
	}

	object IFastAccess.GetFastValue(int token, int level) {
		if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
		switch (token) {
			case 1:
				return this.snapError;
			case 2:
				return this.gridHighlights;
			case 3:
				return this.keepRoot;
			case 4:
				return this.available_ref;
			case 5:
				return this.unavailable_ref;
			case 6:
				return this.isHighlight;
			case 7:
				return this.AvailableGrid;
			case 8:
				return this.UnavailableGrid;
			case 9:
				return this.CanBeMoved;
			default:
				throw new FastAccessException(token);
		}
	}

	static Dictionary<FastTokenKey, int> __FastAccessMap;
	protected static new int FastAccess(FastTokenKey fastTokenKey, int level) {
		// Returns a token based on the requested member & level
		lock (typeof(Moveable)) {
			if (__FastAccessMap == null)
				__FastAccessMap = new Dictionary<FastTokenKey, int> {
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Utils.Moveable", "snapError")] = 1,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Utils.Moveable", "gridHighlights")] = 2,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Utils.Moveable", "keepRoot")] = 3,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Utils.Moveable", "available_ref")] = 4,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Utils.Moveable", "unavailable_ref")] = 5,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Utils.Moveable", "isHighlight")] = 6,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Utils.Moveable", "AvailableGrid")] = 7,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Utils.Moveable", "UnavailableGrid")] = 8,
					[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Utils.Moveable", "CanBeMoved")] = 9
				};
			// Keys found here get the level in bits 24 and up, so member 4 at level 1 gives 4 | (1
			// << 24) = 16777220; other keys go to Component one level deeper.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out int fastAccessToken))
				fastAccessToken = Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else fastAccessToken |= (level << 24);
			return fastAccessToken;
		}
	}
	}
}
