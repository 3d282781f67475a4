using System;
using System.Globalization;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Devuelve todos los valores de un tipo enum.
        /// </summary>
        /// <typeparam name="T">Tipo enum a devolver.</typeparam>
        /// <param name="value">enum value</param>
        public static IEnumerable<T> GetAllItems<T>(this Enum value)
        {
            foreach (object item in Enum.GetValues(typeof(T)))
            {
                yield return (T)item;
            }
        }

        /// <summary>
        /// Devuelve el número de elementos de un tipo enum.
        /// </summary>
        public static int Count(this Enum value)
        {
            return Enum.GetValues(value.GetType()).Length;
        }

        /// <summary>
        /// Devuelve el valor entero de un enum.
        /// </summary>
        public static int ToInt(this Enum value)
        {
            // Throws OverflowException when the underlying value does not fit in an int.
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Devuelve el string del enum.
        /// </summary>
        /// <param name="value">Enum original.</param>
        /// <returns>String del enum.</returns>
        public static string Name(this Enum value)
        {
            return Enum.GetName(value.GetType(), value);
        }
    }
}
