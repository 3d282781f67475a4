/*
 * Keeps numbers and dates in memory only in a transformed form. Each setter adds a constant,
 * rotates the bits and XORs them with a key chosen at random per instance, and each getter undoes
 * those steps in reverse order. The generic base holds the stored form and the two delegates,
 * passing itself so the static transform functions can reach the instance key. The Sync types are
 * plain wrappers carrying a dirty flag and an OnSetDirty event.
 */
using Game.Utils.Extensions;

using System;

namespace Game.Utils
{
    public class ScrambledDateTime : ScrambledValue<DateTime, long>
    {
        /// <summary>
        /// Ticks carry no kind, so the kind of the last stored date is kept here and reapplied when
        /// decoding.
        /// </summary>
        DateTimeKind _k;

        /// <summary>
        /// Field initializers run before the base constructor, so the key is set before the base
        /// stores the first value.
        /// </summary>
        readonly long MAGIC = 0x47E8C93B47E8C93B + (Rng.Next() % 0x17E8C93B17E8C93B);

        public ScrambledDateTime() : base(_Scramble, _Unscramble) { }
        public ScrambledDateTime(DateTime value) : base(value, _Scramble, _Unscramble) { }

        static Int64 _Scramble(ScrambledValue<DateTime, Int64> self, DateTime d)
        {
            // Stores the ticks rather than the DateTime, so the scrambled form is a long.
            Int64 v = d.Ticks;
            (self as ScrambledDateTime)._k = d.Kind;
            v += 0x17E8C93B17E8C93B;
            v = v.Rol(12);
            v ^= (self as ScrambledDateTime).MAGIC;
            return v;
        }

        static DateTime _Unscramble(ScrambledValue<DateTime, Int64> self, Int64 v)
        {
            // The key XOR, the opposite rotation and the subtraction undo the three scramble steps
            // in reverse order.
            v ^= (self as ScrambledDateTime).MAGIC;
            v = v.Ror(12);
            v -= 0x17E8C93B17E8C93B;
            return new DateTime(v, (self as ScrambledDateTime)._k);
        }

        /// <summary>
        /// Arithmetic operators decode first and return a plain DateTime, not a new scrambled one.
        /// </summary>
        public static DateTime operator +(ScrambledDateTime self, TimeSpan ts) => self.Value + ts;
        public static DateTime operator +(TimeSpan ts, ScrambledDateTime self) => self.Value + ts;
        public static DateTime operator -(ScrambledDateTime self, TimeSpan ts) => self.Value - ts;
        /// <summary>
        /// A null left operand makes &lt;, &gt; and == false and != true.
        /// </summary>
        public static bool operator <(ScrambledDateTime self, DateTime dt) => self != null ? self.Value < dt : false;
        public static bool operator >(ScrambledDateTime self, DateTime dt) => self != null ? self.Value > dt : false;

        public static bool operator ==(ScrambledDateTime self, DateTime dt) => self != null ? self.Value == dt : false;
        public static bool operator !=(ScrambledDateTime self, DateTime dt) => self != null ? self.Value != dt : true;
        /// <summary>
        /// Compares decoded values, so a ScrambledDateTime equals another one or a DateTime with
        /// the same ticks even though their keys differ; DateTime equality ignores Kind.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ScrambledDateTime sdt)
                return Value.Equals(sdt.Value);

            if (obj is DateTime dt)
                return Value.Equals(dt);

            return base.Equals(obj);
        }
        
        public override int GetHashCode()
        {
            // Hashes the decoded DateTime, which keeps it consistent with Equals.
            return Value.GetHashCode();
        }
    }

    public class ScrambledDouble : ScrambledValue<double>
    {
        readonly Int64 MAGIC = 0x47E8C93B47E8C93B + (Rng.Next() % 0x17E8C93B17E8C93B);

        public ScrambledDouble() : base(_Scramble, _Unscramble) { }
        public ScrambledDouble(double value) : base(value, _Scramble, _Unscramble) { }

        /// <summary>
        /// Reinterpret the 64 bits of the double as a long and back without numeric conversion, so
        /// the transform acts on the raw bit pattern.
        /// </summary>
        static unsafe Int64 _DoubleToLong(double d) => *((Int64*)&d);
        static unsafe double _LongToDouble(Int64 l) => *((double*)&l);

        static double _Scramble(ScrambledValue<double> self, double d)
        {
            var v = _DoubleToLong(d);
            v += 0x17E8C93B17E8C93B;
            v = v.Rol(12);
            v ^= (self as ScrambledDouble).MAGIC;
            return _LongToDouble(v);
        }

        static double _Unscramble(ScrambledValue<double> self, double d)
        {
            var v = _DoubleToLong(d);
            v ^= (self as ScrambledDouble).MAGIC;
            v = v.Ror(12);
            v -= 0x17E8C93B17E8C93B;
            return _LongToDouble(v);
        }
    }

    public class ScrambledLong : ScrambledValue<long>
    {
        /// <summary>
        /// Each ScrambledLong gets its own key, so two instances holding the same number store
        /// different bits.
        /// </summary>
        readonly Int64 MAGIC = 0x47E8C93B47E8C93B + (Rng.Next() % 0x17E8C93B17E8C93B);

        public ScrambledLong() : base(_Scramble, _Unscramble) { }
        public ScrambledLong(long value) : base(value, _Scramble, _Unscramble) { }

        static Int64 _Scramble(ScrambledValue<Int64> self, Int64 v)
        {
            v += 0x17E8C93B17E8C93B;
            v = v.Rol(12);
            v ^= (self as ScrambledLong).MAGIC;
            return v;
        }

        static Int64 _Unscramble(ScrambledValue<Int64> self, Int64 v)
        {
            v ^= (self as ScrambledLong).MAGIC;
            v = v.Ror(12);
            v -= 0x17E8C93B17E8C93B;
            return v;
        }
    }

    public class ScrambledFloat : ScrambledValue<float>
    {
        readonly int MAGIC = 0x47E8C93B + (Rng.Next() % 0x17E8C93B);
        
        public ScrambledFloat() : base(_Scramble, _Unscramble) { }
        public ScrambledFloat(float value) : base(value, _Scramble, _Unscramble) { }

        static unsafe Int32 _FloatToInt(float f) => *((Int32*)&f);
        static unsafe float _IntToFloat(Int32 i) => *((float*)&i);

        static float _Scramble(ScrambledValue<float> self, float f)
        {
            var v = _FloatToInt(f);
            v += 0x17E8C93B;
            // The 32-bit variants rotate by 4 bits rather than 12, paired with Ror(4) in
            // _Unscramble.
            v = v.Rol(4);
            v ^= (self as ScrambledFloat).MAGIC;
            return _IntToFloat(v);
        }

        static float _Unscramble(ScrambledValue<float> self, float f)
        {
            var v = _FloatToInt(f);
            v ^= (self as ScrambledFloat).MAGIC;
            v = v.Ror(4);
            v -= 0x17E8C93B;
            return _IntToFloat(v);
        }
    }

    public class ScrambledInt : ScrambledValue<int>
    {
        readonly Int32 MAGIC = 0x47E8C93B + (Rng.Next() % 0x17E8C93B);

        public ScrambledInt() : base(_Scramble, _Unscramble) { }
        public ScrambledInt(int value) : base(value, _Scramble, _Unscramble) { }

        static Int32 _Scramble(ScrambledValue<Int32> self, Int32 v)
        {
            v += 0x17E8C93B;
            v = v.Rol(4);
            v ^= (self as ScrambledInt).MAGIC;
            return v;
        }

        static Int32 _Unscramble(ScrambledValue<Int32> self, Int32 v)
        {
            v ^= (self as ScrambledInt).MAGIC;
            v = v.Ror(4);
            v -= 0x17E8C93B;
            return v;
        }
    }

    public abstract class ScrambledValue<TValue, TScrambled>
    {
        /// <summary>
        /// Every read decodes and every write re-encodes, so the plain value is never held in a
        /// field; Scrambled exposes the stored form.
        /// </summary>
        public TValue Value { get => _u(this, _v); set => _v = _s(this, value); }
        public TScrambled Scrambled { get => _v; }
        private TScrambled _v;

        protected delegate TScrambled Scrambler(ScrambledValue<TValue, TScrambled> self, TValue value);
        protected delegate TValue Unscrambler(ScrambledValue<TValue, TScrambled> self, TScrambled value);

        private Scrambler _s;
        private Unscrambler _u;

        protected ScrambledValue(Scrambler scrambler, Unscrambler unscrambler) : this(default(TValue), scrambler, unscrambler) { }
        protected ScrambledValue(TValue value, Scrambler scrambler, Unscrambler unscrambler)
        {
            _s = scrambler;
            _u = unscrambler;
            // Even the default value goes through the scrambler, so a fresh instance holds an
            // encoded form.
            Value = value;
        }

        public override string ToString() => String.Format("{0} : {1}", GetType().Name, Value);

        /// <summary>
        /// A null instance converts to default(TValue), for example 0 or DateTime.MinValue.
        /// </summary>
        public static implicit operator TValue(ScrambledValue<TValue, TScrambled> self) => self != null ? self.Value : default(TValue);

        /// <summary>
        /// Shared by all instances to pick each key.
        /// </summary>
        protected static readonly System.Random Rng = new System.Random();
    }

    public abstract class ScrambledValue<T> : ScrambledValue<T, T>
    {
        protected delegate T SimpleScrambler(ScrambledValue<T> self, T value);
        protected delegate T SimpleUnscrambler(ScrambledValue<T> self, T value);

        /// <summary>
        /// Wraps the one-type delegates in lambdas that cast self back, to fit the two-type base
        /// signatures.
        /// </summary>
        protected ScrambledValue(SimpleScrambler scrambler, SimpleUnscrambler unscrambler) :
            base(
                (t, v) => scrambler((t as ScrambledValue<T>), v),
                (t, v) => unscrambler((t as ScrambledValue<T>), v)) { }
        protected ScrambledValue(T value, SimpleScrambler scrambler, SimpleUnscrambler unscrambler) :
            base(value,
                (t, v) => scrambler((t as ScrambledValue<T>), v),
                (t, v) => unscrambler((t as ScrambledValue<T>), v)) { }
    }

    public static class ISyncTypeExt
    {
        public static bool IsSyncType(this System.Type type)
        {
            // True for any class or interface that implements or extends ISyncType.
            return typeof(ISyncType).IsAssignableFrom(type);
        }
    }

    public class SyncInt : ISyncType
    {
        bool _dirty = false;
        int _value;

        public event SetDirtyDelegate OnSetDirty;
        public bool IsDirty => _dirty;

        public void SetDirty(bool dirty)
        {
            // Raises OnSetDirty only when setting true; clearing the flag is silent.
            _dirty = dirty;
            if (dirty)
                OnSetDirty?.Invoke(dirty);
        }

        public int Value
        {
            get => _value;
            // Marks dirty on every write, even of an equal value, and raises no event; only
            // SetDirty(true) raises it.
            set { _value = value; _dirty = true; }
        }
        
        /// <summary>
        /// The new instance is already dirty, since the conversion writes through Value.
        /// </summary>
        public static implicit operator SyncInt (int value) => new SyncInt() { Value = value };
        public static implicit operator int (SyncInt value) => value.Value;
    }

    public class SyncString : ISyncType
    {
        bool _dirty = false;
        string _value;

        public event SetDirtyDelegate OnSetDirty;
        public bool IsDirty => _dirty;

        public void SetDirty(bool dirty)
        {
            _dirty = dirty;
            if (dirty)
                OnSetDirty?.Invoke(dirty);
        }

        public string Value
        {
            get => _value;
            set
            {
                // Unlike SyncInt, writing an equal string leaves the flag unchanged, and no event
                // is raised.
                if (_value != value)
                {
                    _value = value;
                    _dirty = true;
                }
            }
        }

        /// <summary>
        /// The converted instance starts dirty unless the string is null, since writing null over
        /// the initial null changes nothing.
        /// </summary>
        public static implicit operator SyncString(string value) => new SyncString() { Value = value };
        public static implicit operator string(SyncString value) => value.Value;
    }

    public class SyncDateTime : ISyncType
    {
        bool _dirty = false;
        DateTime _value;

        public event SetDirtyDelegate OnSetDirty;
        public bool IsDirty => _dirty;

        public void SetDirty(bool dirty)
        {
            _dirty = dirty;
            if (dirty)
                OnSetDirty?.Invoke(dirty);
        }

        public DateTime Value
        {
            get => _value;
            set
            {
                // Once dirty, every write raises OnSetDirty again, even of an equal value; a clean
                // instance raises it only when the value changes. The event fires before the new
                // value is stored.
                _dirty = _dirty || _value != value;
                if (_dirty)
                    OnSetDirty?.Invoke(_dirty);
                _value = value;
            }
        }
        
        /// <summary>
        /// The new instance is dirty unless the value equals default(DateTime), the initial field
        /// value.
        /// </summary>
        public static implicit operator SyncDateTime(DateTime value) => new SyncDateTime() { Value = value };
        public static implicit operator DateTime(SyncDateTime value) => value.Value;
    }
}
