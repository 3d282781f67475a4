using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks a field or property that the synchronization sends to the peers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
	public class SyncAttribute : Attribute
	{
		/// <summary>
		/// How a change of the member is found.
		/// </summary>
		public enum DirtyAttributeMode
		{
			/// <summary>
			/// By comparing the serialized value with the one sent last.
			/// </summary>
			StreamCompare,
			/// <summary>
			/// By the owner's PropertyChanged event.
			/// </summary>
			PropertyChanged,
			/// <summary>
			/// By the setter's NotifySet.
			/// </summary>
			NotifySet,
			/// <summary>
			/// By the code marking it dirty itself.
			/// </summary>
			Manual,
		}

		/// <summary>
		/// Sent on the reliable stream (otherwise on the unreliable one).
		/// </summary>
		public bool Reliable { get; private set; }

		/// <summary>
		/// The bit count to serialize with; null for the type's own size.
		/// </summary>
		public int? Bits { get; private set; }

		public DirtyAttributeMode DirtyMode { get; private set; }

		/// <summary>
		/// The same as DirtyMode, settable as a named argument.
		/// </summary>
		public DirtyAttributeMode Dirty
		{
			get { return DirtyMode; }
			set { DirtyMode = value; }
		}

		public bool UseStreamCompare => DirtyMode == DirtyAttributeMode.StreamCompare;

		/// <summary>
		/// A negative bits means the type's own size. The first argument is accepted for the
		/// callers that pass it; the synchronization does not use it.
		/// </summary>
		public SyncAttribute(bool initialOnly, bool reliable, int bits, DirtyAttributeMode dirtyMode)
		{
			Reliable = reliable;
			Bits = bits < 0 ? (int?)null : bits;
			DirtyMode = dirtyMode;
		}
	}

	/// <summary>
	/// A member synchronized on the reliable stream, by default found dirty by stream compare.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
	public class SyncReliableAttribute : SyncAttribute
	{
		public SyncReliableAttribute()
			: this(DirtyAttributeMode.StreamCompare)
		{
		}

		public SyncReliableAttribute(DirtyAttributeMode dirtyMode)
			: this(false, -1, dirtyMode)
		{
		}

		public SyncReliableAttribute(bool initialOnly, int bits, DirtyAttributeMode dirtyMode)
			: base(initialOnly, true, bits, dirtyMode)
		{
		}
	}
}
