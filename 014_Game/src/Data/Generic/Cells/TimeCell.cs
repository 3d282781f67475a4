/*
 * A table cell holding a duration as a whole number of one time unit, chosen at construction and
 * stored in a ScrambledInt. SetValue accepts anything Convert.ToInt32 accepts. FromTimeSpan rounds
 * a TimeSpan into that unit, and ToTimeSpan turns the count back into a TimeSpan. Every derived
 * property, comparison and addition operator reads through ToTimeSpan. Operators let a cell be
 * added to a DateTime or TimeSpan and compared with a TimeSpan. A null cell adds nothing and fails
 * every comparison except !=.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using static Game.Utils.SmartTableLoader;



namespace Game.Data.Generic.Cells
{
    public class TimeCell : ISmartCell
    {
        public enum ESpanType
        {
            Milliseconds,
            Seconds,
            Minutes,
            Hours,
            Days
        };

        #region Attributes

        private Utils.ScrambledInt _value = new Utils.ScrambledInt();

        #endregion

        #region Properties

        /// <summary>
        /// Set only by the constructors, so a cell keeps its unit for life, and Value is always
        /// counted in that unit.
        /// </summary>
        public ESpanType SpanType { get; }

        public TimeSpan TimeSpan
        { get { return ToTimeSpan(); } }

        /// <summary>
        /// These round up. For example, 90 stored as Minutes gives Hours 2 and Days 1.
        /// </summary>
        public int Days
        { get { return (int)Math.Ceiling(TimeSpan.TotalDays); } }

        public int Hours
        { get { return (int)Math.Ceiling(TimeSpan.TotalHours); } }

        public int Minutes
        { get { return (int)Math.Ceiling(TimeSpan.TotalMinutes); } }

        public int Seconds
        { get { return (int)Math.Ceiling(TimeSpan.TotalSeconds); } }

        public int MilliSeconds
        { get { return (int)Math.Ceiling(TimeSpan.TotalMilliseconds); } }

        public int Value
        { get { return _value.Value; } set { _value.Value = value; } }

        #endregion

        #region Constructors

        public TimeCell() : this(ESpanType.Seconds) { }
        public TimeCell(ESpanType type) : this(0, type) { }
        /// <summary>
        /// If no unit is given, the count is in seconds.
        /// </summary>
        public TimeCell(int value, ESpanType type = ESpanType.Seconds)
        {
            SpanType = type;
            SetValue(value);
        }

        /// <summary>
        /// Rounds the span into the chosen unit, so any part smaller than the unit is lost.
        /// </summary>
        public TimeCell(TimeSpan value, ESpanType type = ESpanType.Seconds)
        {
            SpanType = type;
            FromTimeSpan(value);
        }

        /// <summary>
        /// Copies the count and the unit, so the copy gives the same TimeSpan.
        /// </summary>
        public TimeCell(TimeCell other)
        {
            Value = other.Value;
            SpanType = other.SpanType;
        }

        #endregion

        #region operators

        public DateTime AddTo(DateTime dt)
        {
            return dt.Add(TimeSpan);
        }

        public TimeSpan AddTo(TimeSpan ts)
        {
            return ts.Add(TimeSpan);
        }

        /// <summary>
        /// A null cell returns the input unchanged.
        /// </summary>
        public static DateTime operator +(TimeCell self, DateTime dt) => self?.AddTo(dt) ?? dt;

        public static DateTime operator +(DateTime dt, TimeCell self) => self?.AddTo(dt) ?? dt;

        public static TimeSpan operator +(TimeCell self, TimeSpan ts) => self?.AddTo(ts) ?? ts;

        public static TimeSpan operator +(TimeSpan ts, TimeCell self) => self?.AddTo(ts) ?? ts;

        /// <summary>
        /// A null cell is never less than, greater than or equal to any span.
        /// </summary>
        public static bool operator <(TimeCell self, TimeSpan ts) => self != null && self.TimeSpan < ts;

        public static bool operator >(TimeCell self, TimeSpan ts) => self != null && self.TimeSpan > ts;

        public static bool operator ==(TimeCell self, TimeSpan ts) => self != null && self.TimeSpan == ts;

        /// <summary>
        /// True for a null cell, even though the implicit conversion turns a null cell into
        /// TimeSpan.Zero.
        /// </summary>
        public static bool operator !=(TimeCell self, TimeSpan ts) => self == null || self.TimeSpan != ts;

        public static implicit operator TimeSpan(TimeCell self) => self?.TimeSpan ?? TimeSpan.Zero;

        #endregion

        #region Functions

        public void FromTimeSpan(TimeSpan ts)
        {
            switch (SpanType)
            {
                // Math.Round rounds halves to even. For example, 2.5 seconds becomes 2 and 3.5
                // becomes 4.
                case ESpanType.Milliseconds: { SetValue((int)Math.Round(ts.TotalMilliseconds)); } break;
                case ESpanType.Seconds: { SetValue((int)Math.Round(ts.TotalSeconds)); } break;
                case ESpanType.Minutes: { SetValue((int)Math.Round(ts.TotalMinutes)); } break;
                case ESpanType.Hours: { SetValue((int)Math.Round(ts.TotalHours)); } break;
                case ESpanType.Days: { SetValue((int)Math.Round(ts.TotalDays)); } break;
            }
        }

        public TimeSpan ToTimeSpan()
        {
            switch (SpanType)
            {
                case ESpanType.Milliseconds: { return TimeSpan.FromMilliseconds(Value); }
                case ESpanType.Seconds: { return TimeSpan.FromSeconds(Value); }
                case ESpanType.Minutes: { return TimeSpan.FromMinutes(Value); }
                case ESpanType.Hours: { return TimeSpan.FromHours(Value); }
                case ESpanType.Days: { return TimeSpan.FromDays(Value); }
                // Every defined unit returns above, so this branch is reached only for an
                // out-of-range enum value.
                default: { return TimeSpan.Zero; }
            }
        }

        #endregion

        #region SwitchableCell Functions

        public void SetValue(object v)
        {
            try
            {
                // If the conversion fails, the previous count stays. A null value becomes 0, and a
                // double is rounded to the nearest integer, with halves going to even.
                Value = Convert.ToInt32(v);
            }
            catch { }
        }

        #endregion

        #region Object Functions

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override string ToString() { return string.Format("{0} : '{1}'", GetType().Name, TimeSpan); }

        /// <summary>
        /// Hashes the duration rather than the count, which matches Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return TimeSpan.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Compares durations across units. For example, 60 in Seconds equals 1 in Minutes. Any
            // object that is not a TimeCell falls back to reference equality.
            return obj is TimeCell dc ? TimeSpan == dc.TimeSpan : base.Equals(obj);
        }
        #endregion
    }

    public static class TimeCellExtensions
    {
        /// <summary>
        /// These extension forms forward to the operators, so a null cell leaves the value
        /// unchanged.
        /// </summary>
        public static DateTime Add(this DateTime dt, TimeCell self) => dt + self;
        public static TimeSpan Add(this TimeSpan ts, TimeCell self) => ts + self;
    }
}
