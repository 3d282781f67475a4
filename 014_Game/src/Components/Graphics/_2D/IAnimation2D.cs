/*
 * Base animation type, the factories that build concrete animations, and the frame record that
 * animations return. The base behaves as an empty animation: length 0, no frame, index -1, and a
 * FrameRate fixed at 10 whose setter stores nothing. Both factories read an id, a frame rate and a
 * type, then build a StillAnimation2D or a SequenceAnimation2D. Any other type gives null.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components.Graphics._2D
{
    // Describe an object animation
    public class IAnimation2D
    {
        public string Id { get; set; }

        public virtual int GetLength()
        {
            return 0;
        }
        public virtual Animation2DFrame GetFrame(float normalizedTime)
        {
            return null;
        }
        public virtual int GetFrameIndex(float normalizedTime)
        {
            return -1;
        }
        public virtual float GetNormalizedForSpecificFrame(int frameIndex)
        {
            return 0;
        }

        public virtual int FrameRate
        {
            get
            {
                return 10;
            }
            set
            {

            }
        }

        /// <summary>
        /// Expects Id, FrameRate, Type and Data keys; a missing one makes SelectToken return null
        /// and the next call throw. E.g.
        /// {"Id":"walk","FrameRate":0,"Type":"Sequence","Data":{"DirectoryPath":"hero","FrameEntryList":[...]}}
        /// yields a sequence at rate 10, since zero and negative rates fall back to 10.
        /// </summary>
        public static IAnimation2D CreateFromStaticData(JToken jsonData)
        {
            IAnimation2D animation = null;

            var id = jsonData.SelectToken("Id").ToString();

            int frame_rate = jsonData.SelectToken("FrameRate").ToObject<int>();
            frame_rate = (frame_rate > 0) ? frame_rate : 10;

            var dataJson = jsonData.SelectToken("Data");
            var type = jsonData.SelectToken("Type").ToString();
            if (type == "Still")
            {
                var path = dataJson.SelectToken("Path").ToString();
                // A still animation takes no frame rate, so the one read above is dropped.
                animation = new StillAnimation2D(id, path);
            }
            else if (type == "Sequence")
            {
                var directoryPath = dataJson.SelectToken("DirectoryPath").ToString();

                var temp = new SequenceAnimation2D(id, frame_rate);
                temp.InitFromStaticData(dataJson.SelectToken("FrameEntryList"), directoryPath);
                animation = temp;
            }

            return animation;
        }

        public static IAnimation2D CreateAnimation2D(AnimationEntry animEntry)
        {
            IAnimation2D animation = null;
            string id = animEntry.Id;
            int frame_rate = (animEntry.FrameRate > 0) ? (int)animEntry.FrameRate : 10;

            if (animEntry.Type == AnimationEntry.EnumType.Sequence)
            {
                // The as cast gives null when Data isn't the matching data class, and the next
                // member access then throws.
                var sData = animEntry.Data as AnimationEntry.SequenceData;
                SequenceAnimation2D temp = new SequenceAnimation2D(id, frame_rate);
                temp.InitFromFrameEntryList(sData.FrameEntryList, sData.DirectoryPath);
                animation = temp;
            }
            else if (animEntry.Type == AnimationEntry.EnumType.Still)
            {
                var sData = animEntry.Data as AnimationEntry.StillData;
                string path = sData.Path;
                animation = new StillAnimation2D(id, path);
            }
            return animation;
        }
    }

    public class Animation2DFrame
    {
        /// <summary>
        /// Offset stays zero and BonePositions null.
        /// </summary>
        public Animation2DFrame()
        {
            FrameTextureIndices = new System.Collections.Generic.List<int>(1);
        }
        public Animation2DFrame(System.Collections.Generic.List<int> frameTextureIndices, Vector2 offset, System.Collections.Generic.List<Vector2> bonePositions)
        {
            FrameTextureIndices = frameTextureIndices;
            // GetFrameTextureSize returns -1 on both branches, so the stored Offset is the given
            // offset divided by -1: (3, -2) becomes (-3, 2).
            Offset = (offset / (float)GetFrameTextureSize());
            BonePositions = bonePositions;
        }
        public Animation2DFrame(int frameTextureIndex)
        {
            FrameTextureIndices = new System.Collections.Generic.List<int>(1) { frameTextureIndex };
        }

        public System.Collections.Generic.List<int> FrameTextureIndices { get; set; }
        public Vector2 Offset { get; set; }
        public System.Collections.Generic.List<Vector2> BonePositions { get; set; }

        public int GetFrameTextureSize()
        {
            if (FrameTextureIndices.Any())
            {
                return (-1);
            }
            return (-1);
        }
    }
}
