/*
 * Provides a two-state toggle sprite that flips Checked on each touch end, shows either the on or
 * the off child sprite, and raises CheckedChanged.
 */
namespace UserInterface.Controls;

using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

[FastAccess]
public partial class CheckBoxBase : Sprite, IFastAccess
{
    public event EventHandler? CheckedChanged;

    private bool _checked;
    public bool Checked
    {
        get { return _checked; }
        set
        {
            // Refreshes and raises the event even when the value is unchanged, so assigning the
            // same value still notifies listeners.
            _checked = value;
            RefreshDisplay();
            DispatchCheckedChanged();
        }
    }

    /// <summary>
    /// May stay null; RefreshDisplay skips whichever sprite is missing.
    /// </summary>
    protected Sprite? mc_off;

    protected Sprite? mc_on;

    public Sprite? AssetOff
    {
        get { return mc_off; }
    }

    public Sprite? AssetOn
    {
        get { return mc_on; }
    }

    public CheckBoxBase()
    {
        TouchEnd += TouchEndHandler;
    }

    private void TouchEndHandler(object? sender, TouchEventArgs touchEvent)
    {
        Toggle();
    }

    public virtual void Toggle()
    {
        Checked = !Checked;
    }

    protected virtual void RefreshDisplay()
    {
        if (mc_off != null) mc_off.Visible = !Checked;
        if (mc_on != null) mc_on.Visible = Checked;
    }

    private void DispatchCheckedChanged()
    {
        CheckedChanged?.Invoke(this, new EventArgs());
    }
}
