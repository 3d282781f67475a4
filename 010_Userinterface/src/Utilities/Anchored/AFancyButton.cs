/*
 * Gives a FancyButton anchoring by delegating every anchoring member to a private Anchoring
 * instance created for this button. The same members are reachable by integer token through
 * IFastAccess. GetAFancyButtonFastToken maps a type-qualified member name to a token, and
 * GetFastValue or SetFastValue then dispatches on that token. At level 0 they handle members
 * declared here. At any other level they defer to FancyButton with the level lowered by one, so a
 * deeper level reaches further up the inheritance chain.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Widgets;

namespace UserInterface.Utilities.Anchored
{
  public class AFancyButton : FancyButton, IAnchored, IAnchoredSlim, IFastAccess
  {
    /// <summary>
    /// Single holder of this button's anchoring state. Setting token 1 swaps the whole instance,
    /// and all anchoring properties then act on the new one.
    /// </summary>
    private Anchoring a;
    /// <summary>
    /// Static and lazily filled on the first token request, so all buttons share one name-to-token
    /// table.
    /// </summary>
    private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

    /// <summary>
    /// Forwards every button argument unchanged; hitOvershoot defaults to 0 and tapAnimation to
    /// null.
    /// </summary>
    public AFancyButton(float width, float height, DisplayObject released, DisplayObject pressed, DisplayObject disabled, float hitOvershoot = 0.0f, FancyButton.TapAnimationParams tapAnimation = null) : base(width, height, released, pressed, disabled, hitOvershoot, tapAnimation)
    {
      // Built only after the FancyButton base constructor has finished, so it wraps a button that
      // already exists.
      this.a = new Anchoring(this);
    }

    public DisplayObject AnchoredObject
    {
      get { return ((IAnchoredSlim)a).AnchoredObject; }
    }

    public DisplayObject AnchoredParent
    {
      get { return ((IAnchoredSlim)a).AnchoredParent; }
      set { ((IAnchoredSlim)a).AnchoredParent = value; }
    }

    public EAnchorPoint AnchorPoint
    {
      get { return ((IAnchoredSlim)a).AnchorPoint; }
      set { ((IAnchoredSlim)a).AnchorPoint = value; }
    }

    public EAnchorPoint ParentAnchorPoint
    {
      get { return ((IAnchoredSlim)a).ParentAnchorPoint; }
      set { ((IAnchoredSlim)a).ParentAnchorPoint = value; }
    }

    public Vector2 AnchorOffset
    {
      get { return ((IAnchoredSlim)a).AnchorOffset; }
      set { ((IAnchoredSlim)a).AnchorOffset = value; }
    }

    public float AnchorOffsetX
    {
      get { return ((IAnchoredSlim)a).AnchorOffsetX; }
      set { ((IAnchoredSlim)a).AnchorOffsetX = value; }
    }

    public float AnchorOffsetY
    {
      get { return ((IAnchoredSlim)a).AnchorOffsetY; }
      set { ((IAnchoredSlim)a).AnchorOffsetY = value; }
    }

    public void UpdateAnchoring()
    {
      ((IAnchored)a).UpdateAnchoring();
    }

    public void BeginAnchoring()
    {
      ((IAnchored)a).BeginAnchoring();
    }

    public void EndAnchoring()
    {
      ((IAnchored)a).EndAnchoring();
    }

    void IFastAccess.SetFastValue(int token, int level, object value)
    {
      if (level == 0)
      {
        // Each case unboxes or casts the incoming object, so a mismatched type raises
        // InvalidCastException and leaves the state unchanged.
        switch (token)
        {
          // AnchoredObject, token 2, is read-only, so setting it is a no-op rather than an error.
          case 2:
            break;
          case 1:
            a = (Anchoring)value;
            break;
          case 3:
            AnchoredParent = (DisplayObject)value;
            break;
          case 4:
            AnchorPoint = (EAnchorPoint)value;
            break;
          case 5:
            ParentAnchorPoint = (EAnchorPoint)value;
            break;
          case 6:
            AnchorOffset = (Vector2)value;
            break;
          case 7:
            AnchorOffsetX = (float)value;
            break;
          case 8:
            AnchorOffsetY = (float)value;
            break;
          default:
            throw new FastAccessException(token);
        }
      }
      else
        base.SetFastValueAtLevel(token, level - 1, value);
    }

    object IFastAccess.GetFastValue(int token, int level)
    {
      object value;
      if (level == 0)
      {
        // Level 0 with a token outside 1 to 8 throws FastAccessException; the base class is not
        // consulted in that case.
        switch (token)
        {
          case 1:
            value = a;
            break;
          case 2:
            value = AnchoredObject;
            break;
          case 3:
            value = AnchoredParent;
            break;
          case 4:
            value = AnchorPoint;
            break;
          case 5:
            value = ParentAnchorPoint;
            break;
          case 6:
            value = AnchorOffset;
            break;
          case 7:
            value = AnchorOffsetX;
            break;
          case 8:
            value = AnchorOffsetY;
            break;
          default:
            throw new FastAccessException(token);
        }
      }
      else
        value = base.GetFastValueAtLevel(token, level - 1);
      return value;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    protected static int GetAFancyButtonFastToken(FastTokenKey fastTokenKey, int level)
    {
      // Because the method is Synchronized and static, only one thread at a time can be inside it,
      // so the dictionary is created once.
      if (AFancyButton.__FastAccessMap == null)
        AFancyButton.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(8)
        {
          {
            new FastTokenKey("[UserInterface.dll]UserInterface.Utilities.Anchored.AFancyButton", "a"),
            1
          },
          {
            new FastTokenKey("[UserInterface.dll]UserInterface.Utilities.Anchored.AFancyButton", "AnchoredObject"),
            2
          },
          {
            new FastTokenKey("[UserInterface.dll]UserInterface.Utilities.Anchored.AFancyButton", "AnchoredParent"),
            3
          },
          {
            new FastTokenKey("[UserInterface.dll]UserInterface.Utilities.Anchored.AFancyButton", "AnchorPoint"),
            4
          },
          {
            new FastTokenKey("[UserInterface.dll]UserInterface.Utilities.Anchored.AFancyButton", "ParentAnchorPoint"),
            5
          },
          {
            new FastTokenKey("[UserInterface.dll]UserInterface.Utilities.Anchored.AFancyButton", "AnchorOffset"),
            6
          },
          {
            new FastTokenKey("[UserInterface.dll]UserInterface.Utilities.Anchored.AFancyButton", "AnchorOffsetX"),
            7
          },
          {
            new FastTokenKey("[UserInterface.dll]UserInterface.Utilities.Anchored.AFancyButton", "AnchorOffsetY"),
            8
          }
        };
      int token;
      // A miss falls through to FancyButton's lookup one level further up. A hit keeps the level
      // in the high bits: AnchorOffsetX at level 1 becomes 7 | (1 << 24) = 16777223.
      if (!AFancyButton.__FastAccessMap.TryGetValue(fastTokenKey, out token))
        token = FancyButton.GetFancyButtonFastToken(fastTokenKey, level + 1);
      else
        token |= level << 24;
      return token;
    }
  }
}
