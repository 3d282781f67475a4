using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Representa un rango de valores TimeSpan.
    /// </summary>
    public class TimeSpanRange
    {
        private TimeSpan _Min = TimeSpan.FromHours(0);
        private TimeSpan _Max = TimeSpan.FromHours(24);

        /// <summary>
        /// Construye un TimeSpanRange inicializado a 0 horas, 24 horas.
        /// </summary>
        public TimeSpanRange()
        {
        }
        /// <summary>
        /// Construye un TimeSpanRange con los valores min y max especificados.
        /// </summary>
        /// <param name="min">Valor mínimo del rango.</param>
        /// <param name="max">Valor máximo del rango.</param>
        public TimeSpanRange(TimeSpan min, TimeSpan max)
        {
            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// Comprueba el rango de un valor DateTime.
        /// </summary>
        /// <param name="time">DateTime que comprobar.</param>
        /// <returns>-1 si es menor que Min, 1 si es mayor que Max, 0 si está en el rango.</returns>
        public virtual int Compare(DateTime time)
        {
            // The span is measured from the current moment, so the result depends on when this is
            // called: a time one hour ahead gives +1h.
            var span = time - DateTime.Now;
            return Compare(span);
        }
        /// <summary>
        /// Comprueba el rango de un valor TimeSpan.
        /// </summary>
        /// <param name="span">TimeSpan que comprobar.</param>
        /// <returns>-1 si es menor que Min, 1 si es mayor que Max, 0 si está en el rango.</returns>
        public virtual int Compare(TimeSpan span)
        {
            // With Min equal to Max the range is a single instant and the result follows the sign
            // of the comparison with it.
            if (Min == Max)
            {
                return span.CompareTo(Min);
            }
            else if (span < Min)
            {
                return -1;
            }
            else if (span > Max)
            {
                return +1;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Duración del rango.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                // Negative when Max is below Min.
                return Max - Min;
            }
        }
        /// <summary>
        /// Valor mínimo del rango.
        /// </summary>
        public virtual TimeSpan Min 
        { 
            get
            {
                return _Min;
            }
            set
            {
                _Min = value;
            }
        }
        /// <summary>
        /// Valor máximo del rango.
        /// </summary>
        public virtual TimeSpan Max 
        { 
            get
            {
                return _Max;
            }
            set
            {
                _Max = value;
            }
        }
    }
}
