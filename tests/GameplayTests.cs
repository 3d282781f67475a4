using System;
using System.Collections.Generic;
using Game.Motion;
using Ixtarex.Engine.UI.Animation.Easing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The gameplay area of the game (014 Components/Gameplay, Camera, Motion, BezierSolution,
    /// Inputs): the clip sequences that move cameras and menu cars, with the eased tweens they play.
    /// </summary>
    public class GameplayTests
    {
        private static readonly TimeSpan Half = TimeSpan.FromMilliseconds(500);

        [Fact]
        public void ACameraMoveSequencePlaysItsTweensInTurnToTheEnd()
        {
            var values = new List<float>();
            var there = new Tween<float>(TimeSpan.FromSeconds(1), 0f, 10f, Interpolation.Lerp, Linear.EaseNone);
            var back = new Tween<float>(TimeSpan.FromSeconds(1), 10f, 20f, Interpolation.Lerp, Linear.EaseNone);
            there.OnUpdate += (v, p) => values.Add(v);
            back.OnUpdate += (v, p) => values.Add(v);
            var sequence = new ClipSequence();
            sequence.Append(there);
            sequence.Append(new Silence(Half));
            sequence.Append(back);
            int finished = 0;
            sequence.OnFinish += () => finished++;

            Assert.Equal(TimeSpan.FromSeconds(2.5), sequence.duration);
            int steps = 0;
            while (sequence.Play(Half) && steps < 10)
                steps++;

            // Each clip ends on the step that reaches its end; the next one starts on the step after.
            Assert.Equal(4, steps);
            Assert.Equal(new[] { 5f, 10f, 15f, 20f }, values);
            Assert.Equal(1, finished);
            Assert.False(sequence.Play(Half));
            Assert.Equal(1, finished);
        }

        [Fact]
        public void SeekAndReversePlayFollowTheSequenceOrder()
        {
            var values = new List<float>();
            var tween = new Tween<float>(TimeSpan.FromSeconds(1), 0f, 10f, Interpolation.Lerp, Linear.EaseNone);
            tween.OnUpdate += (v, p) => values.Add(v);
            var pause = new Silence(TimeSpan.FromSeconds(4));
            var sequence = new ClipSequence();
            sequence.Append(tween);
            sequence.Append(pause);

            // 60% of 5 s is 3 s: past the tween, 2 s into the pause, so 2 s of pause are left.
            sequence.Seek(0.6f);
            Assert.True(sequence.Play(TimeSpan.FromSeconds(1)));
            Assert.False(sequence.Play(TimeSpan.FromSeconds(1)));

            // Reverse play runs the clips last to first, and the tween from its end value back.
            sequence.Seek(0f);
            values.Clear();
            Assert.True(sequence.Play(TimeSpan.FromSeconds(4), reverse: true));
            Assert.Empty(values);
            for (int i = 0; i < 10 && sequence.Play(Half, reverse: true); i++) { }
            Assert.Equal(new[] { 5f, 0f }, values);
        }
    }
}
