using System;

namespace Ixtarex.Engine.utils
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Sets every element of the array to value.
        /// </summary>
        public static void Populate<T>(this T[] array, T value)
        {
            Array.Fill(array, value);
        }
    }
}
