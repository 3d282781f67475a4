/*
 * Packs values into a growable bit buffer for network messages and unpacks them in the same order.
 * WriteValue and ReadValue walk the same decision chain: registered Serializer, built-in
 * primitive, Nullable, struct fields, then a reference with a null flag, an optional TypeID and a
 * body. A reader must therefore name the same declared types, in the same order, that the writer
 * used. Game objects, components and RPCs come back as unresolved references, which Read<T> and
 * nested reads resolve when the context allows it. The delta helpers let collections send their
 * changes and compare other values as cached bits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Ixtarex.Util;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The network's serialization: values packed bit by bit, most significant bit first, into a
	/// growing buffer. Positions and lengths are in bits. Values are written by their declared type
	/// (a bool takes 1 bit, an int 32 or the given bit count); a reference that may be null or of
	/// another type carries a flag and, when needed, its TypeID. Game objects and components travel
	/// as their network ids, resolved in the context's world on reading.
	/// </summary>
	public class BitStream
	{
		/// <summary>
		/// Write mode allows appending, and Read mode makes every write throw in EnsureWritable.
		/// Reads check only against length, never against the mode.
		/// </summary>
		public enum AccessMode
		{
			Read,
			Write,
		}

		/// <summary>
		/// What a stream needs from its surroundings: the world whose synchronization names the game
		/// objects, and the serializers of types that do not use the built-in encodings.
		/// </summary>
		public class BitStreamContext
		{
			/// <param name="resolveReferences">When false, read references stay unresolved
			/// (UnresolvedGameObject, UnresolvedComponent).</param>
			public BitStreamContext(World world, IDictionary<Type, Serializer> serializers, bool resolveReferences)
			{
				World = world;
				// A null dictionary becomes an empty one, so lookups never have to test it.
				Serializers = serializers ?? new Dictionary<Type, Serializer>();
				ResolveReferences = resolveReferences;
			}

			public World World { get; }
			public IDictionary<Type, Serializer> Serializers { get; }
			public bool ResolveReferences { get; }
		}

		/// <summary>
		/// Scratch bytes that a serializer reads its bits into.
		/// </summary>
		public class WorkBuffer
		{
			public byte[] Bytes { get; private set; } = new byte[16];

			/// <summary>
			/// Grows to at least double the old size: with 16 bytes, Reserve(20) gives 32 and
			/// Reserve(100) gives 100. The returned array can be longer than asked for. When it is
			/// not replaced, it still holds whatever earlier use left in it.
			/// </summary>
			public byte[] Reserve(int byteCount)
			{
				if (Bytes.Length < byteCount)
					Bytes = new byte[Math.Max(byteCount, Bytes.Length * 2)];
				return Bytes;
			}
		}

		/// <summary>
		/// A run of bits in a byte cache.
		/// </summary>
		public struct BitSegment
		{
			public BitSegment(int offset, int length)
			{
				Offset = offset;
				Length = length;
			}

			public int Offset { get; }
			public int Length { get; }
		}

		/// <summary>
		/// The encoding of one type, registered in a BitStreamContext.
		/// </summary>
		public abstract class Serializer
		{
			protected Serializer(int defaultBits, int maxBits)
			{
				DefaultBits = defaultBits;
				MaxBits = maxBits;
			}

			public int DefaultBits { get; }
			public int MaxBits { get; }

			protected abstract byte[] ToByteArray(object value);
			protected abstract object FromBitSegment(byte[] byteCache, BitSegment segment);
			public abstract object Peek(BitStream stream, Type type, WorkBuffer workBuffer, int bits);
			public abstract void Write(BitStream stream, object value, int bits);
			public abstract object Read(BitStream stream, Type type, WorkBuffer workBuffer, int bits);
		}

		/// <summary>
		/// Remembers the serialized form of a member's last sent value, so that an unchanged value
		/// need not be sent again.
		/// </summary>
		public class SerializationContextBitstreamDeltaCache : ISerializationContext
		{
			public SerializationContextBitstreamDeltaCache(BitStreamContext context)
			{
				Bitstream = new BitStream(context, AccessMode.Write);
			}

			public BitStream Bitstream { get; }

			/// <summary>
			/// The cache always holds exactly one value, because the earlier bits are cleared
			/// first. A BitStream value is copied bit for bit, and anything else is serialized by
			/// the given type.
			/// </summary>
			public void Initialize(object value, Type type)
			{
				Bitstream.Clear();
				var stream = value as BitStream;
				if (stream != null)
					Bitstream.Write(stream);
				else
					Bitstream.Write(value, type);
			}

			/// <summary>
			/// Only BitStream values are compared. Any other value counts as changed, as does a
			/// stream whose length or bits differ from the cached one.
			/// </summary>
			public bool DidValueChange(object value)
			{
				var stream = value as BitStream;
				return stream == null || !Bitstream.SameBits(stream);
			}

			public bool IsFullWriteRequired(object value) => true;
		}

		private byte[] buffer;
		private AccessMode mode;
		/// <summary>
		/// length and position are both in bits. position never exceeds length, because Seek
		/// rejects larger values and WriteBits moves length along with position.
		/// </summary>
		private int length;
		private int position;
		private readonly WorkBuffer workBuffer = new WorkBuffer();

		public BitStream(BitStreamContext context, AccessMode accessMode)
		{
			Context = context;
			mode = accessMode;
			buffer = new byte[64];
		}

		/// <summary>
		/// Opens received bytes for reading.
		/// </summary>
		public BitStream(ArraySegment<byte> data, BitStreamContext context)
		{
			Context = context;
			// ToArray copies the segment, so later changes to the caller's array do not reach the
			// stream. No padding is dropped, so every bit of the copy is readable.
			OpenStream(data.ToArray(), 0, AccessMode.Read);
		}

		public BitStreamContext Context { get; }

		public bool IsWriting => mode == AccessMode.Write;

		public bool IsEmpty => length == 0;

		/// <summary>
		/// The number of bits in the stream.
		/// </summary>
		public int Length => length;

		/// <summary>
		/// Counts the bits written and read while set (network profiling).
		/// </summary>
		public bool EnableProfiling { get; set; }

		public long ProfiledBits { get; private set; }

		public int Tell() => position;

		/// <summary>
		/// Moves to a bit position; while writing, the bits after it are dropped (a write that
		/// failed half way is undone by seeking back to where it began).
		/// </summary>
		public void Seek(int bitPosition)
		{
			// Seeking to length itself is allowed, and an append continues from there. For
			// example, after 40 bits are written, Seek(10) leaves 10 bits; in read mode the length
			// would stay 40.
			if (bitPosition < 0 || bitPosition > length)
				throw new ArgumentOutOfRangeException(nameof(bitPosition), bitPosition, $"The stream holds {length} bits");
			position = bitPosition;
			if (IsWriting)
				length = bitPosition;
		}

		/// <summary>
		/// Empties the stream and makes it writable.
		/// </summary>
		public void Clear()
		{
			length = 0;
			position = 0;
			mode = AccessMode.Write;
			// The old bytes are kept for reuse. This does not spoil later writes, because
			// WriteBits clears as well as sets every bit it covers.
			if (buffer == null)
				buffer = new byte[64];
		}

		/// <summary>
		/// Takes data as the stream's content: its bytes less endPaddingBits unused bits at the end.
		/// </summary>
		public void OpenStream(byte[] data, int endPaddingBits, AccessMode accessMode)
		{
			// The array is taken as it is, without a copy, so a stream opened for writing changes
			// the caller's bytes until it has to grow. Example: 3 bytes with 5 padding bits give a
			// length of 19, and padding larger than the data clamps the length to 0.
			buffer = data ?? new byte[0];
			length = Math.Max(0, buffer.Length * 8 - endPaddingBits);
			position = 0;
			mode = accessMode;
		}

		/// <summary>
		/// The written bytes, the last one padded with zero bits.
		/// </summary>
		public ArraySegment<byte> Pack() => new ArraySegment<byte>(buffer, 0, (length + 7) / 8);

		#region Bits
		private void EnsureWritable(int bits)
		{
			if (!IsWriting)
				throw new InvalidOperationException("The stream is open for reading");
			// Rounds the end bit up to whole bytes. At position 510, writing 10 bits needs 65
			// bytes, so a 64-byte buffer grows to 128.
			int bytes = (position + bits + 7) / 8;
			if (bytes > buffer.Length)
				Array.Resize(ref buffer, Math.Max(bytes, buffer.Length * 2));
		}

		private void WriteBits(ulong value, int bits)
		{
			if (bits < 0 || bits > 64)
				throw new ArgumentOutOfRangeException(nameof(bits), bits, "Between 0 and 64 bits");
			EnsureWritable(bits);
			// Writes the most significant bit first. Writing 0b101 in 3 bits at position 6 sets
			// mask 0x02 and clears 0x01 in byte 0, then sets 0x80 in byte 1. Zero bits are cleared
			// explicitly because the buffer may hold old data after Seek, Clear or OpenStream.
			for (int i = bits - 1; i >= 0; i--)
			{
				int byteIndex = position >> 3;
				int mask = 0x80 >> (position & 7);
				if (((value >> i) & 1) != 0)
					buffer[byteIndex] |= (byte)mask;
				else
					buffer[byteIndex] &= (byte)~mask;
				position++;
			}
			// length only grows here. After OpenStream in write mode, writes near the start
			// overwrite bits inside the existing length without shortening it.
			if (position > length)
				length = position;
			if (EnableProfiling)
				ProfiledBits += bits;
		}

		private ulong ReadBits(int bits)
		{
			if (bits < 0 || bits > 64)
				throw new ArgumentOutOfRangeException(nameof(bits), bits, "Between 0 and 64 bits");
			// The check runs before any bit is consumed, so a failed read leaves position where it
			// was.
			if (position + bits > length)
				throw new System.IO.EndOfStreamException($"Reading {bits} bits at {position} of {length}");
			ulong value = 0;
			for (int i = 0; i < bits; i++)
			{
				// Shifts the accumulated value left and appends the bit at position. Reading bytes
				// 0x80 0x40 as 10 bits gives 0b1000000001 = 513.
				value = (value << 1) | (uint)((buffer[position >> 3] >> (7 - (position & 7))) & 1);
				position++;
			}
			if (EnableProfiling)
				ProfiledBits += bits;
			return value;
		}

		private ulong PeekBits(int bits)
		{
			int start = position;
			try
			{
				return ReadBits(bits);
			}
			finally
			{
				// position is restored in finally, so a peek past the end throws without moving
				// the stream. Peeked bits still count toward ProfiledBits, because ReadBits adds
				// them.
				position = start;
			}
		}

		/// <summary>
		/// True when the bits of both streams are the same.
		/// </summary>
		internal bool SameBits(BitStream other)
		{
			// Streams of different lengths never match, even when one is a prefix of the other.
			if (other.length != length)
				return false;
			int fullBytes = length / 8;
			for (int i = 0; i < fullBytes; i++)
			{
				if (buffer[i] != other.buffer[i])
					return false;
			}
			int rest = length % 8;
			// Keeps only the top rest bits of the last partial byte and ignores the bits after
			// them. For length 13, rest is 5 and the mask is 0xF8.
			int mask = (0xFF00 >> rest) & 0xFF;
			return rest == 0 || (buffer[fullBytes] & mask) == (other.buffer[fullBytes] & mask);
		}
		#endregion

		#region Primitives
		public void WriteBool(bool value) => WriteBits(value ? 1UL : 0UL, 1);
		public bool ReadBool() => ReadBits(1) != 0;
		public bool PeekBool() => PeekBits(1) != 0;

		/// <summary>
		/// With fewer than 32 bits only the low bits are written, and read back as an unsigned value.
		/// </summary>
		public void WriteInt(int value, int bits = 32) => WriteBits((uint)value & Mask(bits), bits);
		/// <summary>
		/// The uint step keeps the bits unchanged, so a 32-bit read returns negatives intact.
		/// WriteInt(-1, 4), however, reads back as 15.
		/// </summary>
		public int ReadInt(int bits = 32) => (int)(uint)ReadBits(bits);
		public int PeekInt(int bits = 32) => (int)(uint)PeekBits(bits);

		public void WriteUInt(uint value, int bits = 32) => WriteBits(value & Mask(bits), bits);
		public uint ReadUInt(int bits = 32) => (uint)ReadBits(bits);

		public void WriteLong(long value, int bits = 64) => WriteBits((ulong)value & Mask(bits), bits);
		/// <summary>
		/// With fewer than 64 bits the value comes back non-negative, just as with ReadInt.
		/// </summary>
		public long ReadLong(int bits = 64) => (long)ReadBits(bits);

		/// <summary>
		/// 64 is a special case because C# masks a ulong shift count to six bits, so 1UL &lt;&lt;
		/// 64 would be 1 and the mask would be 0. Example: Mask(5) is 0x1F.
		/// </summary>
		private static ulong Mask(int bits) => bits >= 64 ? ulong.MaxValue : (1UL << bits) - 1;

		/// <summary>
		/// Appends the bits of another stream.
		/// </summary>
		public void Write(BitStream stream)
		{
			// Copies a byte at a time from the other stream's buffer and leaves that stream's
			// position alone. For a 13-bit source the second chunk is 5 bits: the byte is shifted
			// right by 3, so its top five bits become the low bits that WriteBits sends.
			for (int i = 0; i < stream.length; i += 8)
			{
				int bits = Math.Min(8, stream.length - i);
				WriteBits((ulong)(stream.buffer[i / 8] >> (8 - bits)), bits);
			}
		}

		/// <summary>
		/// True when the stream holds at least the bits of the smallest value of type T.
		/// </summary>
		public bool CanRead<T>() => length - position >= MinimumBits(typeof(T));

		/// <summary>
		/// Type and RPC count as 32 bits because both begin with a 32-bit int, the TypeID value or
		/// the method id.
		/// </summary>
		private static int MinimumBits(Type type)
		{
			if (type == typeof(bool))
				return 1;
			if (type.IsEnum || type == typeof(int) || type == typeof(uint) || type == typeof(float) || type == typeof(Type) || type == typeof(RPC))
				return 32;
			if (type == typeof(long) || type == typeof(ulong) || type == typeof(double))
				return 64;
			if (type == typeof(short) || type == typeof(ushort) || type == typeof(char))
				return 16;
			return 8;
		}
		#endregion

		#region Values
		/// <summary>
		/// Writes a value by its own type.
		/// </summary>
		public void Write(object value) => Write(value, value?.GetType() ?? typeof(object));

		/// <summary>
		/// bits overrides the default width of enums, integer types and a registered serializer,
		/// and other types ignore it. A null passed to Write(object) is declared as object and
		/// costs a single 0 bit.
		/// </summary>
		public void Write(object value, Type type, int? bits = null) => WriteValue(value, type, bits);

		/// <summary>
		/// Only the top-level value is resolved here; fields, elements and entries are resolved as
		/// they are read. Resolve runs before the cast, so T can be GameObject or Component when
		/// resolution is on.
		/// </summary>
		public T Read<T>() => (T)Resolve(ReadValue(typeof(T), null));

		/// <summary>
		/// Reads a value of the given type; game object and component references may come back
		/// unresolved (see UnresolvedReference.ResolveAndSetValue).
		/// </summary>
		public object Read(Type type, int? bits = null) => ReadValue(type, bits);

		/// <summary>
		/// Every other value, including null, is returned as it is.
		/// </summary>
		public static object CreateUnresolvedReference(object value)
		{
			if (value is GameObject)
				return new UnresolvedGameObject((GameObject)value);
			if (value is Component)
				return new UnresolvedComponent((Component)value);
			return value;
		}

		private object Resolve(object value)
		{
			var reference = value as IUnresolvedReference;
			if (reference == null || !Context.ResolveReferences)
				return value;
			// A reference that is not Valid becomes null instead of throwing. With
			// ResolveReferences off, the reference is returned unresolved.
			return reference.Valid ? reference.Resolve() : null;
		}

		private Serializer FindSerializer(Type type)
		{
			Serializer serializer;
			// Matching is by exact type, so a serializer registered for a base class does not
			// apply to derived types. WriteValue and ReadValue ask here first, so a registered
			// serializer overrides every built-in encoding.
			if (Context != null && Context.Serializers.TryGetValue(type, out serializer))
				return serializer;
			return null;
		}

		/// <summary>
		/// Types whose instances may be of a derived type carry their TypeID.
		/// </summary>
		private static bool IsPolymorphic(Type type) => type == typeof(object) || type.IsInterface || type.IsAbstract || (type.IsClass && !type.IsSealed && type != typeof(string) && !type.IsArray);

		private void WriteTypeID(TypeID id)
		{
			// Layout: a 32-bit value, an 8-bit argument count, then each argument in the same
			// form. A type with two generic arguments that have none of their own takes 40 + 2 ×
			// 40 = 120 bits. The count is masked to 8 bits.
			WriteInt(id.Value);
			int count = id.Arguments?.Count ?? 0;
			WriteInt(count, 8);
			for (int i = 0; i < count; i++)
				WriteTypeID(id.Arguments[i]);
		}

		private TypeID ReadTypeID()
		{
			int value = ReadInt();
			int count = ReadInt(8);
			if (count == 0)
				return TypeID.FromValue(value);
			var arguments = new List<TypeID>(count);
			for (int i = 0; i < count; i++)
				arguments.Add(ReadTypeID());
			return TypeID.FromValue(value, arguments);
		}

		private void WriteType(Type type)
		{
			WriteTypeID(type == null ? TypeID.Null : TypeID.FromType(type));
		}

		private Type ReadType()
		{
			var id = ReadTypeID();
			// The null TypeID stands for a null Type, so WriteType(null) reads back as null.
			return id == TypeID.Null ? null : TypeID.GetType(id);
		}

		private void WriteValue(object value, Type type, int? bits)
		{
			// The order of these checks must match ReadValue exactly. Primitives, enums, nullables
			// and structs carry no tags, so reading with another declared type misreads every bit
			// that follows.
			var serializer = FindSerializer(type);
			if (serializer != null)
			{
				serializer.Write(this, value, bits ?? serializer.DefaultBits);
				return;
			}

			if (type == typeof(bool)) { WriteBool((bool)value); return; }
			// Enums go through Int64 with 32 bits by default. Passing bits narrows them, for
			// example to 3 bits for an enum whose values are 0 to 7.
			if (type.IsEnum) { WriteLong(Convert.ToInt64(value), bits ?? 32); return; }
			if (type == typeof(int)) { WriteInt((int)value, bits ?? 32); return; }
			if (type == typeof(uint)) { WriteUInt((uint)value, bits ?? 32); return; }
			if (type == typeof(long)) { WriteLong((long)value, bits ?? 64); return; }
			if (type == typeof(ulong)) { WriteBits((ulong)value & Mask(bits ?? 64), bits ?? 64); return; }
			// These fixed widths ignore bits. short and sbyte are stored as their two's-complement
			// pattern and reinterpreted on reading, so -2 travels as 0xFFFE and comes back as -2.
			if (type == typeof(short)) { WriteBits((ushort)(short)value, 16); return; }
			if (type == typeof(ushort)) { WriteBits((ushort)value, 16); return; }
			if (type == typeof(byte)) { WriteBits((byte)value, 8); return; }
			if (type == typeof(sbyte)) { WriteBits((byte)(sbyte)value, 8); return; }
			if (type == typeof(char)) { WriteBits((char)value, 16); return; }
			// Floats and doubles travel as raw IEEE bits, so NaN, infinities and negative zero
			// come back exactly.
			if (type == typeof(float)) { WriteBits((uint)BitConverter.SingleToInt32Bits((float)value), 32); return; }
			if (type == typeof(double)) { WriteBits((ulong)BitConverter.DoubleToInt64Bits((double)value), 64); return; }
			if (type == typeof(decimal))
			{
				// Four 32-bit parts, 128 bits in all, in the order that decimal.GetBits returns
				// and the decimal(int[]) constructor expects.
				foreach (int part in decimal.GetBits((decimal)value))
					WriteInt(part);
				return;
			}

			if (Nullable.GetUnderlyingType(type) != null)
			{
				// One flag bit comes first, then the underlying value. bits applies to the
				// underlying type, so an int? written with 8 bits costs 9 bits when it has a
				// value.
				WriteBool(value != null);
				if (value != null)
					WriteValue(value, Nullable.GetUnderlyingType(type), bits);
				return;
			}

			if (type.IsValueType && !type.IsPrimitive && type != typeof(ArraySegment<byte>))
			{
				// Structs carry no null flag or type id; each field is written by its declared
				// type, recursively.
				foreach (var field in SerializedFields(type))
					WriteValue(field.GetValue(value), field.FieldType, null);
				return;
			}

			// References: a null flag, then the TypeID when the declared type is open to others.
			WriteBool(value != null);
			if (value == null)
				return;

			if (typeof(Type).IsAssignableFrom(type))
			{
				WriteType((Type)value);
				return;
			}

			if (IsPolymorphic(type))
			{
				// Runtime Type objects belong to an internal subclass of Type, so they are
				// recorded as Type itself, and the body then goes through WriteType.
				var runtimeType = value is Type ? typeof(Type) : value.GetType();
				bool sameType = runtimeType == type;
				// The flag is 1 when the runtime type equals the declared one. Example: "hi"
				// declared as string costs 1 + 32 + 16 = 49 bits, while declared as object it also
				// takes a 0 flag and a 40-bit TypeID, 90 bits in all.
				WriteBool(sameType);
				if (!sameType)
				{
					WriteType(runtimeType);
					// From here on the body follows the runtime type, so that type's own
					// serializer or members are used.
					WriteReferenceBody(value, runtimeType);
					return;
				}
			}
			WriteReferenceBody(value, type);
		}

		private void WriteReferenceBody(object value, Type type)
		{
			var serializer = FindSerializer(type);
			if (serializer != null)
			{
				serializer.Write(this, value, serializer.DefaultBits);
				return;
			}

			if (type.IsValueType)
			{
				WriteValue(value, type, null);
				return;
			}
			if (value is Type)
			{
				WriteType((Type)value);
				return;
			}

			if (value is string)
			{
				var bytes = Encoding.UTF8.GetBytes((string)value);
				WriteInt(bytes.Length);
				WriteBytes(bytes, 0, bytes.Length);
				return;
			}
			if (value is byte[])
			{
				var bytes = (byte[])value;
				WriteInt(bytes.Length);
				WriteBytes(bytes, 0, bytes.Length);
				return;
			}
			if (value is ArraySegment<byte>)
			{
				var segment = (ArraySegment<byte>)value;
				WriteInt(segment.Count);
				WriteBytes(segment.Array, segment.Offset, segment.Count);
				return;
			}
			// A game object travels as a 32-bit id only, and the reader wraps it as an unresolved
			// reference in its own world.
			if (value is GameObject)
			{
				WriteInt(new UnresolvedGameObject((GameObject)value).Id);
				return;
			}
			if (value is UnresolvedGameObject)
			{
				WriteInt(((UnresolvedGameObject)value).Id);
				return;
			}
			if (value is Component || value is UnresolvedComponent)
			{
				var component = value as UnresolvedComponent ?? new UnresolvedComponent((Component)value);
				// A component travels as its game object's id (-1 when there is none), its
				// component type and its index, which ReadReferenceBody reads back in the same
				// order.
				WriteInt(component.GameObject?.Id ?? -1);
				WriteType(component.ComponentType);
				WriteInt(component.Index);
				return;
			}
			if (value is RPC)
			{
				var rpc = (RPC)value;
				WriteInt(rpc.MethodId);
				// The component is written without a null flag or type id. Each argument is
				// written as object, so every argument carries its own type information.
				WriteReferenceBody(rpc.UnresolvedComponent, typeof(UnresolvedComponent));
				WriteInt(rpc.UnresolvedArguments.Count);
				foreach (var argument in rpc.UnresolvedArguments)
					WriteValue(argument, typeof(object), null);
				return;
			}
			if (value is Array)
			{
				var array = (Array)value;
				var elementType = type.GetElementType();
				WriteInt(array.Length);
				foreach (var item in array)
					WriteValue(item, elementType, null);
				return;
			}
			// ISerializableCollection is tested before IDictionary and IList, so a collection that
			// is also a list or dictionary uses its own list form. ReadReferenceBody tests in the
			// same order.
			if (value is ISerializableCollection)
			{
				var items = ((ISerializableCollection)value).SerializeToList();
				WriteInt(items.Count);
				foreach (var item in items)
					WriteValue(item, typeof(object), null);
				return;
			}
			if (value is IDictionary)
			{
				// Keys and values use the IDictionary<,> arguments of the declared type. A
				// non-generic dictionary writes them as object, each with its type information.
				var arguments = DictionaryArguments(type);
				var dictionary = (IDictionary)value;
				WriteInt(dictionary.Count);
				foreach (DictionaryEntry entry in dictionary)
				{
					WriteValue(entry.Key, arguments[0], null);
					WriteValue(entry.Value, arguments[1], null);
				}
				return;
			}
			if (value is IList)
			{
				var list = (IList)value;
				var elementType = ListElementType(type);
				WriteInt(list.Count);
				foreach (var item in list)
					WriteValue(item, elementType, null);
				return;
			}

			// Any other class is written as its members, in the order SerializedMembers fixes,
			// which both ends must share.
			foreach (var member in SerializedMembers(type))
				WriteValue(member.GetValue(value), member.FieldOrPropertyType, null);
		}

		private void WriteBytes(byte[] bytes, int offset, int count)
		{
			// Grows the buffer once for all the bytes instead of once per byte.
			EnsureWritable(count * 8);
			for (int i = 0; i < count; i++)
				WriteBits(bytes[offset + i], 8);
		}

		private byte[] ReadBytes(int count)
		{
			// Checked before the array is allocated, so a length that runs past the data throws
			// instead of reserving memory for it.
			if (count < 0 || position + count * 8 > length)
				throw new System.IO.EndOfStreamException($"Reading {count} bytes at bit {position} of {length}");
			var bytes = new byte[count];
			for (int i = 0; i < count; i++)
				bytes[i] = (byte)ReadBits(8);
			return bytes;
		}

		private object ReadValue(Type type, int? bits)
		{
			var serializer = FindSerializer(type);
			if (serializer != null)
				return serializer.Read(this, type, workBuffer, bits ?? serializer.DefaultBits);

			if (type == typeof(bool)) return ReadBool();
			if (type.IsEnum) return Enum.ToObject(type, ReadLong(bits ?? 32));
			if (type == typeof(int)) return ReadInt(bits ?? 32);
			if (type == typeof(uint)) return ReadUInt(bits ?? 32);
			if (type == typeof(long)) return ReadLong(bits ?? 64);
			if (type == typeof(ulong)) return ReadBits(bits ?? 64);
			if (type == typeof(short)) return (short)(ushort)ReadBits(16);
			if (type == typeof(ushort)) return (ushort)ReadBits(16);
			if (type == typeof(byte)) return (byte)ReadBits(8);
			if (type == typeof(sbyte)) return (sbyte)(byte)ReadBits(8);
			if (type == typeof(char)) return (char)ReadBits(16);
			if (type == typeof(float)) return BitConverter.Int32BitsToSingle((int)(uint)ReadBits(32));
			if (type == typeof(double)) return BitConverter.Int64BitsToDouble((long)ReadBits(64));
			if (type == typeof(decimal)) return new decimal(new[] { ReadInt(), ReadInt(), ReadInt(), ReadInt() });

			if (Nullable.GetUnderlyingType(type) != null)
				return ReadBool() ? ReadValue(Nullable.GetUnderlyingType(type), bits) : null;

			if (type.IsValueType && !type.IsPrimitive && type != typeof(ArraySegment<byte>))
			{
				// SetValue on the boxed struct changes the box itself, and the box is what gets
				// returned.
				object boxed = Activator.CreateInstance(type);
				foreach (var field in SerializedFields(type))
					field.SetValue(boxed, Resolve(ReadValue(field.FieldType, null)));
				return boxed;
			}

			if (!ReadBool())
				return null;

			if (typeof(Type).IsAssignableFrom(type))
				return ReadType();

			// A 0 flag means the writer sent a different runtime type. Its TypeID follows and
			// replaces the declared type for the body.
			if (IsPolymorphic(type) && !ReadBool())
				type = ReadType();
			return ReadReferenceBody(type);
		}

		private object ReadReferenceBody(Type type)
		{
			var serializer = FindSerializer(type);
			if (serializer != null)
				return serializer.Read(this, type, workBuffer, serializer.DefaultBits);

			if (type.IsValueType)
				return ReadValue(type, null);
			if (type == typeof(string))
				return Encoding.UTF8.GetString(ReadBytes(ReadInt()));
			if (type == typeof(byte[]))
				return ReadBytes(ReadInt());
			if (type == typeof(ArraySegment<byte>))
				return new ArraySegment<byte>(ReadBytes(ReadInt()));
			if (typeof(Type).IsAssignableFrom(type))
				return ReadType();
			if (type == typeof(UnresolvedGameObject))
				return new UnresolvedGameObject(Context?.World, ReadInt());
			// Any GameObject type reads as an UnresolvedGameObject rather than the declared type,
			// and Resolve turns it into the object when the context resolves references.
			if (typeof(GameObject).IsAssignableFrom(type))
				return new UnresolvedGameObject(Context?.World, ReadInt());
			if (type == typeof(UnresolvedComponent) || typeof(Component).IsAssignableFrom(type))
			{
				var gameObject = new UnresolvedGameObject(Context?.World, ReadInt());
				var componentType = ReadType();
				return new UnresolvedComponent(gameObject, componentType, ReadInt());
			}
			if (typeof(RPC).IsAssignableFrom(type))
			{
				int methodId = ReadInt();
				var component = (UnresolvedComponent)ReadReferenceBody(typeof(UnresolvedComponent));
				var arguments = new object[ReadInt()];
				for (int i = 0; i < arguments.Length; i++)
					arguments[i] = ReadValue(typeof(object), null);
				return new RPC(methodId, component, arguments);
			}
			if (type.IsArray)
			{
				var elementType = type.GetElementType();
				var array = Array.CreateInstance(elementType, ReadInt());
				for (int i = 0; i < array.Length; i++)
					array.SetValue(Resolve(ReadValue(elementType, null)), i);
				return array;
			}

			// The true argument allows a non-public parameterless constructor; a type that has
			// none throws here.
			object instance = Activator.CreateInstance(type, true);
			if (instance is ISerializableCollection)
			{
				int count = ReadInt();
				var items = new List<object>(count);
				for (int i = 0; i < count; i++)
					items.Add(Resolve(ReadValue(typeof(object), null)));
				((ISerializableCollection)instance).SerializeFromList(items);
				return instance;
			}
			if (instance is IDictionary)
			{
				var arguments = DictionaryArguments(type);
				var dictionary = (IDictionary)instance;
				int count = ReadInt();
				for (int i = 0; i < count; i++)
				{
					var key = Resolve(ReadValue(arguments[0], null));
					dictionary[key] = Resolve(ReadValue(arguments[1], null));
				}
				return instance;
			}
			if (instance is IList)
			{
				var list = (IList)instance;
				var elementType = ListElementType(type);
				int count = ReadInt();
				for (int i = 0; i < count; i++)
					list.Add(Resolve(ReadValue(elementType, null)));
				return instance;
			}

			foreach (var member in SerializedMembers(type))
				member.SetValue(instance, Resolve(ReadValue(member.FieldOrPropertyType, null)));
			return instance;
		}

		private static Type[] DictionaryArguments(Type type)
		{
			// The type itself is included because GetInterfaces on an interface type such as
			// IDictionary<string, int> does not list that interface.
			var dictionary = type.GetInterfaces().Concat(new[] { type }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
			return dictionary?.GetGenericArguments() ?? new[] { typeof(object), typeof(object) };
		}

		private static Type ListElementType(Type type)
		{
			var list = type.GetInterfaces().Concat(new[] { type }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
			return list?.GetGenericArguments()[0] ?? typeof(object);
		}

		private static readonly Dictionary<Type, FieldInfo[]> fieldsCache = new Dictionary<Type, FieldInfo[]>();
		private static readonly Dictionary<Type, FieldOrPropertyInfo[]> membersCache = new Dictionary<Type, FieldOrPropertyInfo[]>();

		/// <summary>
		/// A struct travels as all its instance fields, in declaration order.
		/// </summary>
		private static FieldInfo[] SerializedFields(Type type)
		{
			lock (fieldsCache)
			{
				FieldInfo[] fields;
				if (!fieldsCache.TryGetValue(type, out fields))
				{
					// Ordering by metadata token gives every process the same field order,
					// whatever order reflection returns them in.
					fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(f => f.MetadataToken).ToArray();
					fieldsCache[type] = fields;
				}
				return fields;
			}
		}

		/// <summary>
		/// A class travels as its members marked [Serialize], or, when it marks none, as its public
		/// fields and read-write properties; [SerializeIgnore] leaves a member out.
		/// </summary>
		private static FieldOrPropertyInfo[] SerializedMembers(Type type)
		{
			// The caches are static and shared by all streams, so each lookup takes the lock.
			lock (membersCache)
			{
				FieldOrPropertyInfo[] members;
				if (!membersCache.TryGetValue(type, out members))
				{
					var all = MoreReflection.GetFieldsOrProperties(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
						.Where(m => !m.IsIndexedProperty && m.GetCustomAttribute<SerializeIgnoreAttribute>() == null)
						.OrderBy(m => m.MemberInfo.MetadataToken)
						.ToList();
					var marked = all.Where(m => m.GetCustomAttribute<SerializeAttribute>() != null).ToArray();
					// If any member is marked, only the marked members travel, public or not.
					// Otherwise only public members that can be both read and written are used.
					members = marked.Length > 0 ? marked : all.Where(m => m.IsPublic && m.Gettable && m.Settable).ToArray();
					membersCache[type] = members;
				}
				return members;
			}
		}
		#endregion

		#region Delta
		/// <summary>
		/// Collections can be sent as their changes since the last write (see
		/// ISerializableCollection).
		/// </summary>
		public bool SupportsDeltaSynchronization(Type type) => typeof(ISerializableCollection).IsAssignableFrom(type);

		public ISerializationContext MakeSerializationContext(Type type)
		{
			// Collections get a context that tracks their changes; every other type gets a cache
			// of its last written bits.
			if (SupportsDeltaSynchronization(type))
				return new CollectionSerializationContext(this);
			return new SerializationContextBitstreamDeltaCache(Context);
		}

		public void WriteDelta(object value, Type type, ISerializationContext context)
		{
			var collectionContext = context as CollectionSerializationContext;
			// A collection context writes the changes of value into this stream.
			if (collectionContext != null)
				collectionContext.SynchronizeTo(value, this);
			else
				((ISerializableCollectionContext)context).SynchronizeTo(this);
		}

		public object ReadDelta(Type type, ISerializationContext context, int? bits)
		{
			return ((ISerializableCollectionContext)context).SynchronizeFrom(this);
		}
		#endregion
	}
}
