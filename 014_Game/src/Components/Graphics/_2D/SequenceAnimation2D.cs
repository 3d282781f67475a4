/*
 * Plays frames laid out on a timeline of ticks. Each source entry registers its images through the
 * SpriteAdvancedManager singleton and wraps the returned ids in one Animation2DFrame. That same
 * instance is repeated Length times in Frames, so there is one slot per tick and Frames.Count
 * equals the Length property. GetFrame and GetFrameIndex map a normalized time onto that list, and
 * GetNormalizedForSpecificFrame maps back. Both init methods append, so a second call extends the
 * same timeline.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components.Graphics._2D
{
    // Describe a sequence animation. 
    // Ex: folder that countain [frame_0001.png frame_0002.png and so on]
    public class SequenceAnimation2D : IAnimation2D
    {
        private static Regex LinePattern = new Regex(@"^(.+)\s+(\d+)$", RegexOptions.Compiled);
        private System.Collections.Generic.List<Animation2DFrame> Frames = new System.Collections.Generic.List<Animation2DFrame>();

        public SequenceAnimation2D(string id, int frameRate)
        {
            this.Id = id;
            FrameRate = frameRate;
        }
        public void InitFromStaticData(JToken jsonData, string directoryPath)
        {
            var spriteAdvancedManager = SpriteAdvancedManager.GetInstance();

            foreach (var frameData in jsonData)
            {
                // Offset must be a JSON array of at least two integers, and Length and ImageList
                // are required too.
                var Offset = ((JArray)frameData["Offset"]).Select(jv => (int)jv).ToArray();
                var OffsetV2 = new Vector2(Offset[0], Offset[1]);
                var Length = frameData["Length"].ToObject<int>();
                System.Collections.Generic.List<int> ImageList = new System.Collections.Generic.List<int>();

                foreach (var subFrameName in frameData["ImageList"])
                {
                    var subFrameNameString = subFrameName.ToString();
                    int id = spriteAdvancedManager.CreateFrame2D(directoryPath + "/" + subFrameNameString);

                    ImageList.Add(id);
                }

                var BonePositions = new System.Collections.Generic.List<Vector2>();

                var tempFrame2D = new Animation2DFrame (ImageList, OffsetV2, BonePositions);
                // Length 0 adds no slot, but its images are still registered; a negative Length
                // makes Enumerable.Repeat throw.
                Frames.AddRange(Enumerable.Repeat(tempFrame2D, Length));

                // The local Length hides the property, so this adds the entry's tick count to the
                // running total.
                this.Length += Length;

                // Keeps the largest number of images any single frame needs.
                if (ImageList.Count > RequiredSpritePartCount)
                    RequiredSpritePartCount = ImageList.Count;
            }
        }

        /// <summary>
        /// Same build as InitFromStaticData, but reads typed entries instead of JSON and uses
        /// Offset as given.
        /// </summary>
        public void InitFromFrameEntryList(System.Collections.Generic.List<AnimationEntry.SequenceData.FrameEntry> fel, string directoryPath)
        {
            var spriteAdvancedManager = SpriteAdvancedManager.GetInstance();

            foreach (AnimationEntry.SequenceData.FrameEntry frameData in fel)
            {
                var OffsetV2 = frameData.Offset;
                var Length = (int)frameData.Length;
                System.Collections.Generic.List<int> ImageList = new System.Collections.Generic.List<int>();

                foreach (var subFrameName in frameData.ImageList)
                {
                    int id = spriteAdvancedManager.CreateFrame2D(directoryPath + "/" + subFrameName);
                    ImageList.Add(id);
                }

                var BonePositions = new System.Collections.Generic.List<Vector2>();

                var tempFrame2D = new Animation2DFrame(ImageList, OffsetV2, BonePositions);
                Frames.AddRange(Enumerable.Repeat(tempFrame2D, Length));

                this.Length += Length;

                if (ImageList.Count > RequiredSpritePartCount)
                    RequiredSpritePartCount = ImageList.Count;
            }
        }

        public override string ToString()
        {
            return Id;
        }

        public override int GetLength()
        {
            return this.Length;
        }

        public override Animation2DFrame GetFrame(float normalizedTime)
        {
            if (Frames.Count == 0)
            {
                return null;
            }
            // Without this check, 1.0 would wrap to 0 and show the first frame; the end of a play
            // shows the last one instead.
            if (normalizedTime == 1.0f)
            {
                return Frames.Last();
            }

            // Keeps the fractional part so that times past 1 loop: with Length 12, 0.5 gives i = 6
            // and 1.25 gives 3. Frames.Count equals Length, so the clamp below only guards
            // rounding.
            float local_time = normalizedTime - GameMath.Floor(normalizedTime);
            int i = (int)(local_time * this.Length);


            return ((i < Frames.Count) ? Frames[i] : Frames.Last());
        }

        public override float GetNormalizedForSpecificFrame(int frameIndex)
        {
            // Frame 0 returns 0 without dividing, which also covers Length 0. Otherwise frame 3 of
            // 12 gives 0.25, which GetFrameIndex maps back to 3.
            if (frameIndex == 0)
                return 0.0f;
            return GameMath.Clamp((float)frameIndex / (float)(this.Length), 0f, 1f);
        }

        public override int GetFrameIndex(float normalizedTime)
        {
            if (Frames.Count == 0)
            {
                return -1;
            }

            if (normalizedTime == 1.0f)
            {
                return Frames.Count() - 1;
            }

            float local_time = normalizedTime - GameMath.Floor(normalizedTime);
            int i = (int)(local_time * this.Length) ;

            return (i < Frames.Count) ? i : (Frames.Count - 1);
        }

        /// <summary>
        /// Unlike the base, this stores the rate that the constructor sets.
        /// </summary>
        public override int FrameRate { get; set; }
        public int Length
        {
            get;
            private set;
        }
        public int RequiredSpritePartCount
        {
            get;
            private set;
        }
    }
}
