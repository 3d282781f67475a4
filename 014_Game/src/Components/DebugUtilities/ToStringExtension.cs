/*
 * Formats a List<> or Dictionary<,> as lines between braces, one line per element or per key:value
 * pair.
 */
using System.Collections;
using System.Collections.Generic;

namespace Game.Components.DebugUtilities
{
    public static class ToStringExtension
    {
        public static string ToString(object o)
        {
            string text = "\n { \n";
            // object is a generic list
            if (o.GetType().IsGenericType)
            {
                // case of IList
                if (o.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    IList list = o as IList;
                    foreach (object obj in list)
                    {
                        text += obj.ToString() + "\n";
                    }
                }
                // object is a dictionary
                else if (o.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    IDictionary list = o as IDictionary;
                    foreach (object obj in list.Keys)
                    {
                        text += obj.ToString() + ":" + list[obj].ToString() + "\n";
                    }
                }
            }
           
            text += "\n } \n";
            return text;
        }
    }
}
