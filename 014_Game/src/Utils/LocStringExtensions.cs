/*
 * String extensions that turn localization keys into display text through the current world's
 * localization. They return the key itself when no world or localization is available.
 */
using Game.Components.Settings;
using Ixtarex.Engine;
using System;

namespace Game.Utils
{
    public static class LocStringExtensions
    {
        
        public static string LocString(this string stringID, bool dependOnInteractionType = false)
        {
           
            // If the player is using Mouse-Keyboard control, check if there are 'HINT_MOUSE' variants 
            if (dependOnInteractionType)
            {
                if (GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>()?.SavedSettings?.UseMouseKeyboardControl == true)
                {
                    // Switches to the key's mouse variant only when the saved settings say
                    // mouse-keyboard control; a missing settings component keeps the plain key.
                    stringID += "_MOUSE";
                }
            }

            return (GameDll.World?.GetLocalization()?.FormatString(new LocId(stringID))) ?? stringID;

           

        }

        public static string LocString(this string stringID, params object[] args)
        {
            return (GameDll.World?.GetLocalization()?.FormatString(new LocId(stringID), args)) ?? stringID;
        }

        public static string LocNumber(this object str)
        {
            return GameDll.World?.GetLocalization().FormatNumber(str);
        }

        public static string ToLocalUpper(this string str) {
            // Falls back to the current culture when there is no world.
            return str.ToUpper(GameDll.World?.GetLocalization().Culture.CultureInfo ?? System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
