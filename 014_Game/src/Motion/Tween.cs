using System;

namespace Game.Motion {

    /// <summary>
    /// A clip that eases a value from one end to the other over its duration: each Play step
    /// raises OnUpdate with the value and the progress, and the last one raises OnFinish.
    /// </summary>
    public class Tween<T> : Clip {

        public delegate void UpdateHandler(T value, float progress);
        public delegate void FinishHandler();
        public delegate T InterpolationFunction(T from, T to, float scale);

        public event UpdateHandler OnUpdate;
        public event FinishHandler OnFinish;

        private readonly TimeSpan _duration;
        private readonly T _from;
        private readonly T _to;
        private readonly InterpolationFunction _interpolate;
        private readonly Ixtarex.Engine.UI.Animation.Tween.EaseDelegate _ease;
        private TimeSpan _elapsed;
        private bool _finished;

        public Tween(TimeSpan duration, T from, T to, InterpolationFunction interpolate, Ixtarex.Engine.UI.Animation.Tween.EaseDelegate ease) {
            _duration = duration;
            _from = from;
            _to = to;
            _interpolate = interpolate;
            _ease = ease;
        }

        public TimeSpan duration {
            get {
                return _duration;
            }
        }

        public T Value { get; private set; }

        /// <summary>
        /// Advances by dt and gives false once the end is passed (and on every call after it). A
        /// zero duration ends on the first call.
        /// </summary>
        public bool Play(TimeSpan dt, bool reverse = false) {
            if (_finished) return false;
            _elapsed += dt;
            float progress = _duration <= TimeSpan.Zero ? 1f : (float)Math.Min(1.0, _elapsed.TotalSeconds / _duration.TotalSeconds);
            Apply(reverse ? 1f - progress : progress);
            if (progress >= 1f) {
                _finished = true;
                OnFinish?.Invoke();
                return false;
            }
            return true;
        }

        public void Seek(float progress) {
            progress = Math.Max(0f, Math.Min(1f, progress));
            _elapsed = TimeSpan.FromSeconds(_duration.TotalSeconds * progress);
            _finished = false;
            Apply(progress);
        }

        private void Apply(float progress) {
            float eased = _ease != null ? (float)_ease(progress, 0.0, 1.0, 1.0) : progress;
            Value = _interpolate(_from, _to, eased);
            OnUpdate?.Invoke(Value, progress);
        }
    }
}
