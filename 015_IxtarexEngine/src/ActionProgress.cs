using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Clase que facilita un IProgress del que vemos el resultado en un Action.
    /// </summary>
    public class ActionProgress<T> : IProgress<T>
    {
        private Action<T> action;

        /// <summary>
        /// Construye un ActionProgress con el Action que queremos llamar cuando cambie el progreso.
        /// </summary>
        /// <param name="action">Action que llamar cuando cambie el progreso.</param>
        public ActionProgress(Action<T> action)
        {
            this.action = action;
        }

        /// <summary>
        /// Sobreescribe el Report del IProgress llamand al Action con el valor de progress.
        /// </summary>
        public void Report(T value)
        {
            // The action runs synchronously on the reporting thread, unlike Progress<T>, which
            // posts to a captured context.
            action(value);
        }
    }
}
