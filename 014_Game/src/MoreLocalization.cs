using System;
using Ixtarex.Engine;

namespace Game
{
   /// <summary>
   /// Utility class responsible for localizing percentage values supporting notions
   /// being localized between different cultures. Similar to the regular NumberFormatInfo
   /// support.
   /// </summary>
   public static class MoreLocalization
   {
      /// <summary>
      /// The localized format receives the already formatted number as its single argument.
      /// </summary>
      const string PercentageStringId = "menu.percentage_format";

      /// <summary>
      /// Format the value using percentage format based on the passed localization component's
      /// culture.
      /// </summary>
      /// <param name="localization"></param>
      /// <param name="value">The value to format
      /// If the value is int or long then the percentage is assumed to be absolute, i.e. 100%.
      /// If the value is float or double it is convered to int using int(100*value) before being appended into the text.
      /// In case of a non-compatible type, including string, it is converted to string and directly set as argument
      /// to the localized string. 
      /// </param>
      /// <returns></returns>
      public static string FormatPercentage(this LocalizationComponent localization, object value)
      {
         // Boxed int and long take the absolute path: 50 gives "50%". A long beyond int range
         // makes Convert.ToInt32 throw OverflowException. A null value throws at ToString.
         if (value is int || value is long)
            return FormatPercentage(localization, Convert.ToInt32(value));
         else if (value is float || value is double)
            return FormatPercentage(localization, Convert.ToSingle(value));
         else
            return localization.FormatString(PercentageStringId, value.ToString());
      }

      /// <summary>
      /// Given the float value 'value' the output is int(100 * value) + FORMATTED 
      /// </summary>
      /// <param name="localization">The localizationcomponent used, usually from Game side 'World.Localization'</param>
      /// <param name="value">The value we wish to format</param>
      /// <returns></returns>
      public static string FormatPercentage(this LocalizationComponent localization, float value)
      {
         // 0.456f gives 100f*0.456f ≈ 45.6, and Convert.ToInt32 rounds to nearest-even, giving 46
         // rather than truncating. NaN or values past int range throw.
         return localization.FormatString(PercentageStringId, localization.FormatNumber((long)(Convert.ToInt32(100f * value))));
      }


      /// <summary>
      /// Formats the integer value as it is into the percentage format
      /// </summary>
      /// <param name="localization"></param>
      /// <param name="value">The value to format</param>
      /// <returns></returns>
      public static string FormatPercentage(this LocalizationComponent localization, int value)
      {
         // The value is used as given, so 1 means 1%, not 100%.
         return localization.FormatString(PercentageStringId, localization.FormatNumber((long)value));
      }

   }
}
