/*
 * Parses enum values from loosely formatted text. When parsing fails it falls back first to a
 * member marked with EnumDefaultAttribute and then to a caller-supplied default. It also offers a
 * comma-list variant and a reflection helper that clears all handlers of a static event.
 */
using System;
using System.Linq;
using Game.Attributes;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace Game.Utils
{
  public static class Helpers
  {
    public static bool EnsureEnum<EnumType>(bool throwException = true)
    {
      if (typeof(EnumType).IsEnum)
        return true;
      
      if (throwException)
        throw new ArgumentException("Type is not an enum.");
      
      return false;
    }
    
    static bool _ParseEnumValue(Type enumType, string value, out object result)
    {
      result = null;
      
      if (string.IsNullOrWhiteSpace(value))
        return false;
      
      // ' ' => removed, '/' => '_'
      value = value.Replace(" ", "").Replace('/', '_');
      
      try
      {
        // Matching ignores case, so "main menu" becomes "mainmenu" and matches a member MainMenu,
        // and "A/B" becomes "A_B". Enum.Parse also accepts numeric text and comma-joined flag
        // names, and any exception it throws becomes a false return.
        result = Enum.Parse(enumType, value, true);
      }
      catch (Exception)
      {
        return false;
      }
      
      return true;
    }
    
    public static object ParseEnum(Type enumType, string value, object defaultValue = null)
    {
      if (_ParseEnumValue(enumType, value, out var result))
        return result;
      
      // If the text fails to parse, the first member carrying EnumDefaultAttribute wins over
      // defaultValue; only when no member has it is defaultValue returned, which may be null.
      var members = enumType.GetMembers();
      for (int i = 0, n = members.Length; i < n; ++i)
      {
        var member = members[i];
        var attrib = member.GetCustomAttribute<EnumDefaultAttribute>(true);
        if (attrib != null)
          return Enum.Parse(enumType, member.Name);
      }
      
      return defaultValue;
    }
    
    public static EnumType ParseEnum<EnumType>(this string value)
        where EnumType : struct, IConvertible
    {
      // default(EnumType) is the zero value; it is used only when the enum has no member marked
      // with EnumDefaultAttribute.
      return (EnumType) ParseEnum(typeof(EnumType), value, default(EnumType));
    }
    
    public static EnumType ParseEnum<EnumType>(this string value, EnumType defaultValue)
        where EnumType : struct, IConvertible
    {
      return (EnumType) ParseEnum(typeof(EnumType), value, defaultValue);
    }
    
    public static IEnumerable<EnumType> ParseEnumList<EnumType>(this string value, EnumType defaultValue, char sep = ',')
        where EnumType: struct, IConvertible
    {
      // The query is lazy, so parsing reruns each time the result is enumerated. Duplicates
      // collapse: "A, a, junk" with default B gives A then B, since unparseable entries become the
      // default. Null input gives an empty sequence.
      IEnumerable<EnumType> list = value?
          .Split(sep)
          .Select(s => ParseEnum<EnumType>(s.Trim(), defaultValue))
          .Distinct();
      
      return list ?? Enumerable.Empty<EnumType>();
    }
    
    public static void DropHandlers(object owner, Type ownerType,  string eventName)
    {
      var evt = ownerType?.GetEvent(eventName);
      if (evt != null)
      {
        // Only static events are handled: the backing field must be a non-public static field with
        // the event's name. Setting that field to null detaches every subscriber at once. Without
        // such a field nothing changes.
        var field = ownerType.GetField(evt.Name, BindingFlags.NonPublic | BindingFlags.Static);
        var handler = field?.GetValue(null);
        field?.SetValue(null, null);
      }
    }
  }
}
