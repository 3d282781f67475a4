/*
 * Tracks whether one decoration is locked, driven by broadcasts from the career layout manager. On
 * activation it looks below the world root for a MenuCareerLoader, takes that object's
 * CareerLayoutManagement and subscribes Lock and Unlock to its events. Deactivation unsubscribes
 * through the same stored reference.
 */
using System;
using Ixtarex.Engine;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Game.Components.Graphics.MenuRoom;

namespace Game.Components.Gameplay
{
    [KeepInHeadlessMode(false), Component("Menus/Buildings/DecorationLock")]
    public class DecorationLockComponent : Component
    {
        CareerLayoutManagement _careerLayout;
        public bool IsDecorationLocked { get; set; } = true;
        public string DecorationID { get; set; }

        public override void OnActivate()
        {
            base.OnActivate();
            // If no loader or manager is found, _careerLayout stays null and the decoration gets
            // no lock broadcasts, so its flag keeps its current value.
            _careerLayout = World.Root.FindComponent<MenuCareerLoader>(GameExt.FindDirection.Leaf)?.GetComponent<CareerLayoutManagement>();
            if(_careerLayout!=null)
            {
                _careerLayout.OnLockAllDecorations += Lock;
                _careerLayout.OnUnlockAllDecorations += Unlock;
            }
        }
        public override void OnDeactivate()
        {
            if(_careerLayout!=null)
            {
                _careerLayout.OnLockAllDecorations -= Lock;
                _careerLayout.OnUnlockAllDecorations -= Unlock;
            }
            base.OnDeactivate();
        }

        private void Lock(string IgnoreFilter)
        {
            // Substring test: with IgnoreFilter "end_gate;shop", a decoration whose ID is
            // "end_gate" keeps its state.
            if(!IgnoreFilter.Contains(DecorationID))
            {
                IsDecorationLocked = true;
            }
        }
        private void Unlock(string IgnoreFilter)
        {
            if (!IgnoreFilter.Contains(DecorationID))
            {
                IsDecorationLocked = false;

                // Only the end gate changes visuals: its InactiveVisual child is hidden and its
                // ActiveVisual child shown, each skipped if that child is absent.
                if (DecorationID == "end_gate")
                {
                    //disable inactive
                    GameObject inactiveObj = GameObject.GetChildByName("InactiveVisual");
                    inactiveObj?.SetEnabled(false);
                    //enable active
                    GameObject activeObj = GameObject.GetChildByName("ActiveVisual");
                    activeObj?.SetEnabled(true);
                }
            }
        }
    }
}
