using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Clase derivada de TimeSpanRange que estipula que sólo se dan valores entre 0 y 24 horas.
    /// </summary>
    public class DayTimeSpanRange : TimeSpanRange
    {
        /// <summary>
        /// Construye un DayTimeSpanRange inicializado a 0 horas, 24 horas.
        /// </summary>
        public DayTimeSpanRange() : base()
        {
        }
        /// <summary>
        /// Construye un DayTimeSpanRange con los valores min y max especificados.
        /// </summary>
        /// <param name="min">Valor mínimo del rango. Se limitará a 0-24 horas.</param>
        /// <param name="max">Valor máximo del rango. Se limitará a 0-24 horas.</param>
        public DayTimeSpanRange(TimeSpan min, TimeSpan max) : base(min, max)
        {
        }

        /// <summary>
        /// Comprueba el rango de un valor DateTime. Se ignora el día y sólo se tiene en cuenta la hora.
        /// </summary>
        /// <param name="time">DateTime que comprobar.</param>
        /// <returns>-1 si es menor que Min, 1 si es mayor que Max, 0 si está en el rango.</returns>
        public override int Compare(DateTime time)
        {
            // Only the time of day is used; the date part is dropped, so any day with the same
            // hour compares equal.
            var span = time.TimeOfDay;
            return Compare(span);
        }

        /// <summary>
        /// Comprueba el rango de un valor TimeSpan. Se ignora el día y sólo se tiene en cuenta la hora.
        /// </summary>
        /// <param name="dayTime">TimeSpan que comprobar.</param>
        /// <returns>-1 si es menor que Min, 1 si es mayor que Max, 0 si está en el rango.</returns>
        public override int Compare(TimeSpan dayTime)
        {
            if (Min == Max)
            {
                return dayTime.CompareTo(Min);
            }

            // An ordinary range (Min below Max) is checked like the base class.
            if (Min < Max)
            {
                return base.Compare(dayTime);
            }
            else
            {
                // Min above Max means a range that wraps past midnight: with Min 22h and Max 6h,
                // both 23h and 3h are inside.
                if (dayTime >= Min || dayTime <= Max)
                {
                    return 0;
                }
                else
                {
                    // Outside a wrapped range the answer depends on which side of half of (Min -
                    // Max) the value falls. With Min 22h and Max 6h the half is 8h, so 7h gives +1
                    // and 20h gives -1.
                    var halfTime = (Min - Max).Ticks * 0.5f;

                    return dayTime.Ticks < halfTime ? +1 : -1;
                }
            }
        }

        /// <summary>
        /// Establece un valor dentro de las 24 horas del día.
        /// </summary>
        /// <param name="value">TimeSpan a limitar al día. Si es mayor de 24 horas o menor de 0 horas se reducirá al valor más próximo.</param>
        /// <returns>TimeSpan dentro del día.</returns>
        private TimeSpan SetWithinDay(TimeSpan value)
        {
            // Values are clamped, not wrapped: -1h becomes 0h and 25h becomes 24h.
            return value < TimeSpan.Zero ? TimeSpan.Zero : value > TimeSpan.FromHours(24) ? TimeSpan.FromHours(24) : value;
        }
        /// <summary>
        /// Valor mínimo del rango. Se limitará a 0-24 horas.
        /// </summary>
        public override TimeSpan Min 
        { 
            get
            {
                return base.Min;
            }
            set
            {
                base.Min = SetWithinDay(value);
            }
        }
        /// <summary>
        /// Valor máximo del rango. Se limitará a 0-24 horas.
        /// </summary>
        public override TimeSpan Max 
        { 
            get
            {
                return base.Max;
            }
            set
            {
                base.Max = SetWithinDay(value);
            }
        }
    }
}
