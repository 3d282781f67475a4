/*
 * Plain data classes that describe named animations and named groups of them. An AnimationEntry
 * pairs an id, a kind and a frame rate with a BaseData payload: StillData holds one image path,
 * and SequenceData holds a directory and a list of frames, each with image names, an offset and a
 * length. AnimationSetEntry groups entries under one id.
 */
#region Using directives

using Ixtarex.Util;
using Ixtarex.Engine;

using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.Serialization.Formatters.Binary;

using Ixtarex.Sequences;



using Game.Data;
using Game.Utils;

#endregion

namespace Game.Components.Graphics._2D
{
	public class AnimationEntry
	{
		public enum EnumType
		{
			Still,
			Sequence
		}

		public class BaseData
		{
		}

		public class StillData : BaseData
		{
			public string	Path { get; set; }

		}

		public class SequenceData : BaseData
		{
			public class FrameEntry
			{
				
				public List<string>	ImageList { get; set; } = null;
				public Vector2		Offset { get; set; } = new Vector2( 0, 0 );
				public UInt32		Length { get; set; } = 0;
			}
			public List<FrameEntry>	FrameEntryList { get; set; } = null;
			public string	DirectoryPath { get; set; } = null;
		}

		public string	Id { get; set; }
		public EnumType	Type { get; set; }
		/// <summary>
		/// Nothing ties the runtime class of Data to Type, so readers must cast and check it
		/// themselves.
		/// </summary>
		public BaseData	Data { get; set; }
		public UInt32	FrameRate { get; set; } = 0;

	}	// End class AnimationEntry

	public class AnimationSetEntry
	{

		public string				Id { get; set; }
		public List<AnimationEntry>	AnimationEntryList { get; set; } = null;

	}	// AnimationSetEntry
}	// End namespace Game.Components.Graphics._2D
