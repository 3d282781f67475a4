/*
 * Describes a movie clip character: per-frame tag lists, frame labels indexed in both directions,
 * and filters. When ClassType is set, SuperActivator creates the instance; otherwise it is a plain
 * MovieClip built from this definition.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Flash {
    public class MovieClipDefinition : CharacterDefinition {
        public PlaylistData[][] Tags { get; private set; }
        public int FrameCount { get { return Tags.Length; } }
        public FrameLabel[] Labels { get; private set; }
        public Dictionary<int, string> FrameToLabel { get; private set; }
        public Dictionary<string, int> LabelToFrame { get; private set; }
        public Filter[] Filters { get; internal set; }
        public Type ClassType { get; set; }

        public MovieClipDefinition(SWFFile swfFile, int charID, PlaylistData[][] tags, FrameLabel[] labels, Filter[] filters) : base(swfFile, charID) {
            Tags = tags;
            Labels = labels;
            FrameToLabel = new Dictionary<int, string>();
            LabelToFrame = new Dictionary<string, int>();
            // Add throws on a repeated key, so every label name and every labeled frame must be
            // unique.
            foreach (FrameLabel label in labels) {
                FrameToLabel.Add(label.frame, label.name);
                LabelToFrame.Add(label.name, label.frame);
            }
            Filters = filters;
        }

        public override DisplayObject CreateInstance() {
            if (ClassType != null)
            {
                // A ClassType that is not a DisplayObject yields null here.
                return SuperActivator.CreateInstance(ClassType) as DisplayObject;
            }

            return new MovieClip(this);
            
        }
	}
}
