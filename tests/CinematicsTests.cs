using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Cinematic.Player;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Xunit;

namespace Tests
{
    public class CinematicsTests
    {
        /// <summary>
        /// The object a track animates; tracks write through a property reference.
        /// </summary>
        public class Door
        {
            public float Angle { get; set; } = -1;
            public string State { get; set; }
        }

        static string Key(string type, float time, string value, string mode = null, string tangents = "")
        {
            string interpolable = mode == null ? "" : ", \"InterpolationMode\": " + mode + tangents;
            return "{ \"@type\": \"" + type + "\", \"TimeBegin\": " + time.ToString("0.0###", System.Globalization.CultureInfo.InvariantCulture)
                + ", \"Value\": " + value + ", \"IsClip\": false" + interpolable + " }";
        }

        static string Tangents(string inTangent, string outTangent)
        {
            return ", \"InTangent\": [" + inTangent + "], \"OutTangent\": [" + outTangent + "]";
        }

        static CinematicsTests()
        {
            // The cinematics system registers the cinematic converter, as the application does on start.
            new CinematicsSystem().OnCreate();
        }

        static Cinematic Load(string cinematicJson)
        {
            TObject template = TemplateReader.FromString("{ \"$default\": " + cinematicJson + " }", "cinematic.tx").ReadDefaultTemplate();
            return (Cinematic)TemplateActivator.CreateInstance(template, typeof(Cinematic), null);
        }

        static string CinematicJson(string clips, params string[] keyframes)
        {
            return "{ \"TimeBegin\": 0.0, \"TimeEnd\": 10.0, \"Clips\": [" + clips + "], \"ActorGroups\": [ { \"GameObject\": \"__self__\", \"Tracks\": [ "
                + "{ \"Property\": \"Door.Angle\", \"SubProperty\": \"\", \"Keyframes\": [" + string.Join(",", keyframes) + "] } ] } ] }";
        }

        /// <summary>
        /// A component made without an owner object, which the engine needs only to create it in a
        /// scene; playing and seeking use its cinematic alone.
        /// </summary>
        static CinematicComponent Player(Cinematic cinematic)
        {
            var player = (CinematicComponent)RuntimeHelpers.GetUninitializedObject(typeof(CinematicComponent));
            player.Cinematic = cinematic;
            return player;
        }

        // Keys: 0 -> 0 linear, 3 -> 30 on a curve easing out and in, 6 -> 0 held, 9 -> 50.
        static readonly string[] DoorKeys =
        {
            Key("KeyframeInterpolable", 9, "50.0", "\"Linear\"", Tangents("0.0, 0.0", "0.0, 0.0")),
            Key("KeyframeInterpolable", 0, "0.0", "\"Linear\"", Tangents("0.0, 0.0", "0.0, 0.0")),
            Key("KeyframeInterpolable", 3, "30.0", "\"AutomaticTangents\"", Tangents("2.0, 30.0", "4.0, 30.0")),
            Key("KeyframeInterpolable", 6, "0.0", "0", Tangents("5.0, 0.0", "7.0, 0.0")),
        };

        [Fact]
        public void CinematicTemplateIsConvertedAndItsKeyframesSampledWhilePlaying()
        {
            Cinematic cinematic = Load(CinematicJson("{ \"Name\": \"open\", \"TimeBegin\": 2.0, \"TimeEnd\": 6.0 }", DoorKeys));

            Assert.Equal((0f, 10f), (cinematic.TimeBegin, cinematic.TimeEnd));
            Clip clip = Assert.Single(cinematic.Clips);
            Assert.Equal(("open", 2f, 6f), (clip.Name, clip.TimeBegin, clip.TimeEnd));
            ActorGroup group = Assert.Single(cinematic.ActorGroups);
            Track track = Assert.Single(group.Tracks);
            Assert.Equal(("__self__", "Door.Angle"), (group.GameObjectPath, track.PropertyPath));
            Assert.Equal(new[] { 0f, 3f, 6f, 9f }, track.Keyframes.Select(k => k.TimeBegin));
            Assert.Equal(new[] { KeyframeInterpolationMode.Linear, KeyframeInterpolationMode.AutomaticTangents, KeyframeInterpolationMode.Constant, KeyframeInterpolationMode.Linear },
                         track.Keyframes.Cast<KeyframeInterpolable>().Select(k => k.InterpolationMode));

            var door = new Door();
            track.Property = new PropertyReference(door, nameof(Door.Angle));
            CinematicComponent player = Player(cinematic);
            player.Play();

            // Seeking plays every track at that time: before the first key, on the linear segment,
            // on the curve (25.3125 a quarter of the way, where a straight line gives 22.5), at its
            // middle, on the held segment and past the last key.
            foreach (var (time, angle) in new[] { (-1f, 0f), (1.5f, 15f), (3.75f, 25.3125f), (4.5f, 15f), (7f, 0f), (9.5f, 50f) })
            {
                player.Time = time;
                Assert.Equal(angle, door.Angle, 3);
            }
        }

        [Fact]
        public void EachInterpolationModeShapesTheSegmentAfterItsKey()
        {
            var track = new Track();
            var from = new KeyframeInterpolable(track, 2, 10f) { OutTangent = new Vector2(2, 30) };
            var to = new KeyframeInterpolable(track, 6, 30f) { InTangent = new Vector2(6, 10) };

            from.InterpolationMode = KeyframeInterpolationMode.Constant;
            Assert.Equal(10f, track.EvaluateKeyframes(from, to, 5.9f));
            from.InterpolationMode = KeyframeInterpolationMode.Linear;
            Assert.Equal(15f, track.EvaluateKeyframes(from, to, 3));

            // The tangent modes follow the curve through the tangent points, solved for the time:
            // here it leaves each key upright, so a quarter of the time is already at 19.58 (the
            // curve's value a quarter along its length is 18.75, a straight line's 15).
            foreach (var mode in new[] { KeyframeInterpolationMode.AutomaticTangents, KeyframeInterpolationMode.FreeTangents, KeyframeInterpolationMode.BrokenTangents })
            {
                from.InterpolationMode = mode;
                Assert.Equal(20f, track.EvaluateKeyframes(from, to, 4), 3);
                Assert.Equal(19.581f, track.EvaluateKeyframes(from, to, 3), 2);
            }

            // Outside the pair each end holds its own value.
            Assert.Equal((10f, 30f), (track.EvaluateKeyframes(from, to, 1), track.EvaluateKeyframes(from, to, 7)));
        }

        [Fact]
        public void NonInterpolableTrackStepsToTheLastKeyStartedAndWritesOnlyOnChange()
        {
            Cinematic cinematic = Load(CinematicJson("",
                Key("Keyframe", 5, "\"open\""), Key("Keyframe", 2, "\"ajar\""), Key("Keyframe", 5, "\"wide\"")));
            Track track = cinematic.AllTracks.Single();
            var door = new Door();
            track.Property = new PropertyReference(door, nameof(Door.State));

            // A key with the time of an earlier one is placed after it.
            Assert.Equal(new object[] { "ajar", "open", "wide" }, track.Keyframes.Select(k => k.Value));

            track.Play(1);
            Assert.Null(door.State);
            Assert.Null(track.CurrentKeyframe);

            track.Play(3);
            Assert.Equal("ajar", door.State);
            door.State = "moved";
            track.Play(4);
            Assert.Equal("moved", door.State);

            track.Play(7);
            Assert.Equal("wide", door.State);
        }

        [Fact]
        public void ClipsLimitTheRangePlayedAndTheTimeRatio()
        {
            Cinematic cinematic = Load(CinematicJson("{ \"Name\": \"open\", \"TimeBegin\": 2.0, \"TimeEnd\": 6.0 }, { \"Name\": \"close\", \"TimeBegin\": 6.0, \"TimeEnd\": 10.0 }", DoorKeys));
            var door = new Door();
            cinematic.AllTracks.Single().Property = new PropertyReference(door, nameof(Door.Angle));
            CinematicComponent player = Player(cinematic);

            player.Play("open");
            Assert.Equal((2f, 0f, "open", true), (player.Time, player.TimeRatio, player.CurrentClip, player.IsPlaying));
            player.Time = 3;
            Assert.Equal(0.25f, player.TimeRatio);
            player.TimeRatio = 2;
            Assert.Equal((6f, 0f), (player.Time, door.Angle));

            // The whole cinematic is the range again once played without a clip.
            player.Play();
            player.Time = 5;
            Assert.Equal((0.5f, (string)null), (player.TimeRatio, player.CurrentClip));

            // Stopping at the end of the clip shows its last frame and leaves no clip current.
            player.Play("close");
            player.Stop(skipToEndOfClip: true);
            Assert.Equal((10f, 50f, false, (string)null), (player.Time, door.Angle, player.IsPlaying, player.CurrentClip));

            // A clip name that is not in the list plays nothing.
            player.Play("missing");
            Assert.Equal((false, (string)null), (player.IsPlaying, player.CurrentClip));
        }

        [Fact]
        public void ConverterReadsOptionalArraysAsEmptyAndRejectsAnUnknownInterpolationMode()
        {
            Cinematic empty = Load("{ \"TimeBegin\": 1.0, \"TimeEnd\": 4.0 }");
            Assert.Equal((1f, 4f, 0, 0), (empty.TimeBegin, empty.TimeEnd, empty.Clips.Count, empty.ActorGroups.Count));

            Assert.Throws<IOException>(() => Load(CinematicJson("",
                Key("KeyframeInterpolable", 0, "0.0", "\"Smooth\"", Tangents("0.0, 0.0", "0.0, 0.0")))));
        }
    }
}
