/*
 * Adds helpers to CRM RedirectData: one maps its PushMenuName to a menu class found by reflection,
 * and the other hands the data to Redirector.
 */
using Game.Components.CRM;
using Ixtarex.Engine.UI.Controls;
using System;
using System.Linq;
using System.Reflection;
using UserInterface.Utilities;

namespace UserInterface.Components.CRM
{
    public static class RedirectDataExt
    {
        /// <summary>
        /// Scans every type in the executing assembly for a class in a namespace starting with
        /// "UserInterface.Menus" whose short name equals PushMenuName. It takes the first match and
        /// returns null if the name is empty, nothing matches or the match is not a Menu subclass.
        /// </summary>
        public static Type GetMenuType(this RedirectData data)
        {
            if (!String.IsNullOrEmpty(data.PushMenuName))
            {
                var type = Assembly.GetExecutingAssembly()
                       .GetTypes()
                       .FirstOrDefault(t => t.IsClass
                        && t.Namespace != null && t.Namespace.StartsWith("UserInterface.Menus")
                        && t.Name == data.PushMenuName);
                if (type != null
                    && type.IsSubclassOf(typeof(Menu)))
                {
                    return type;
                }
            }

            return null;
        }

        public static bool Trigger(this RedirectData data)
        {
            return Redirector.Redirect(data);
        }
    }
}
