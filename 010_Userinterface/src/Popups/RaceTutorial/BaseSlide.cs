/*
 * Base for tutorial slides: it defers setup until the slide is added to the stage and gives
 * subclasses empty StartAnim and StopAnim hooks to override. It declares no fields, so its
 * fast-access members only forward nonzero levels to the base container.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UserInterface.Popups.RaceTutorial
{
  public class BaseSlide : ContainerControl, IFastAccess
  {
    private static Dictionary<FastTokenKey, int> __FastAccessMap;

    /// <summary>
    /// Init unsubscribes itself, so the handler fires only on the first stage add, provided
    /// overrides call base.Init.
    /// </summary>
    public BaseSlide() => this.AddedToStage += new EventHandler(this.Init);

    protected virtual void Init(object sender, EventArgs e) => this.AddedToStage -= new EventHandler(this.Init);

    public virtual void StartAnim()
    {
    }

    public virtual void StopAnim()
    {
    }

    void IFastAccess.SetFastValue(int token, int level, object value)
    {
      if (level != 0)
        this.SetFastValueAtLevel(token, level - 1, value);
    }

    /// <summary>
    /// Level zero has no fields here, so it yields null instead of throwing.
    /// </summary>
    object IFastAccess.GetFastValue(int token, int level) => level == 0 ? (object) null : this.GetFastValueAtLevel(token, level - 1);

    [MethodImpl(MethodImplOptions.Synchronized)]
    protected static int GetBaseSlideFastToken(FastTokenKey fastTokenKey, int level)
    {
      if (BaseSlide.__FastAccessMap == null)
        BaseSlide.__FastAccessMap = new Dictionary<FastTokenKey, int>(0);
      int token;
      // The map is always empty, so every key is resolved one level up in the base container.
      if (!BaseSlide.__FastAccessMap.TryGetValue(fastTokenKey, out token))
        token = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
      else
        token |= level << 24;
      return token;
    }
  }
}
