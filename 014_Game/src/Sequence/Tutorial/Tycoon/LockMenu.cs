/*
 * Locks or unlocks one configured UI menu through the inherited Utils helper, depending on whether
 * the lock or the unlock input fired, then continues through the inherited output connection. When
 * Utils is null the calls are skipped, but the flow still continues.
 */
using Game.Components.Gameplay.Utils;
using Game.Sequence.Tutorial.Util;
using Game.Tutorial;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System.ComponentModel;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("LockMenu", "Tutorial")]
    public class LockMenu : UtilBlock
    {
        Connection inLockPin, inUnlockPin;

        [Category("002.Config")]
        [DisplayName("01 - Config : UI Menu")]
        [Choice("menu_types")]
        [BlockProperty("UIControl")]
        public Game.Tutorial.MenusTypes MenuControl { get; set; } = Game.Tutorial.MenusTypes.None;

        public LockMenu()
        {
            inLockPin = AddInput("lock");
            inUnlockPin = AddInput("unlock");
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            if (input == inLockPin)
            {
                // The call uses whatever MenuControl holds, including None when the property was
                // never configured.
                Utils?.LockMenu(MenuControl);
            }
            else if (input == inUnlockPin)
            {
                Utils?.UnlockMenu(MenuControl);
            }

            r.Set(outConnection);
        }

        /// <summary>
        /// On stop this unlocks the configured menu. It leaves the shared interaction lock as it is.
        /// </summary>
        public override void OnStop(IScriptContext context)
        {
            Utils?.UnlockMenu(MenuControl);
        }
    }
}
