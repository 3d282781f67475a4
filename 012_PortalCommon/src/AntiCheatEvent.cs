/*
 * Serializes three protobuf messages for the anti-cheat exchange in the Google.Protobuf binary
 * format: an event record, a response that holds a list of such events with a checked-operation
 * counter and a cheater flag, and a request carrying a request type. A field is written only when
 * it differs from its proto3 default, so a zero, an empty string, a null timestamp or the first
 * enum value costs no bytes on the wire and reads back as that same default. WriteTo and
 * CalculateSize walk the fields in the same order with the same skip rules, so a buffer sized by
 * CalculateSize fits what WriteTo writes. Parsing goes through the static Parser, which creates an
 * empty instance and fills it through MergeFrom(CodedInputStream). Each class gets its descriptor
 * from AntiCheatReflection by index.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Portal.Common {

  #region Messages
  /// <summary>
  /// Holds one anti-cheat event: a platform enum, an event enum, an optional LastDate timestamp,
  /// the Accuracy float, the Occurency integer and the TrackInfo string.
  /// </summary>
  public sealed class AntiCheatEvent : pb::IMessage<AntiCheatEvent> {
    /// <summary>
    /// Shared parser whose factory returns a fresh empty event; parsing fills that event through
    /// MergeFrom(CodedInputStream), and the response list's field codec uses this parser to read
    /// each list entry.
    /// </summary>
    private static readonly pb::MessageParser<AntiCheatEvent> _parser = new pb::MessageParser<AntiCheatEvent>(() => new AntiCheatEvent());
    /// <summary>
    /// Holds fields read from the wire whose tags this class does not define, so WriteTo can write
    /// them out again and a message passed through this code loses nothing; it stays null until the
    /// first unknown field arrives.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<AntiCheatEvent> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 ties this class to the first message type registered in AntiCheatReflection, so
      // the order of the GeneratedClrTypeInfo entries there must match.
      get { return global::Portal.Common.AntiCheatReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public AntiCheatEvent() {
    }

    /// <summary>
    /// Used by Clone: scalars and the immutable string are copied by value, the timestamp is cloned
    /// so the copy can change without touching the source, and unknown fields are cloned as well.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public AntiCheatEvent(AntiCheatEvent other) : this() {
      platformType_ = other.platformType_;
      eventType_ = other.eventType_;
      lastDate_ = other.lastDate_ != null ? other.lastDate_.Clone() : null;
      accuracy_ = other.accuracy_;
      occurency_ = other.occurency_;
      trackInfo_ = other.trackInfo_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public AntiCheatEvent Clone() {
      return new AntiCheatEvent(this);
    }

    /// <summary>Field number for the "platformType" field.</summary>
    public const int PlatformTypeFieldNumber = 1;
    /// <summary>
    /// ServerEvent is the proto3 zero value, which is why WriteTo, CalculateSize, GetHashCode and
    /// MergeFrom all test against it; an event whose platform is ServerEvent writes no field 1 at
    /// all.
    /// </summary>
    private global::Portal.Common.ATPlatformType platformType_ = global::Portal.Common.ATPlatformType.ServerEvent;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.ATPlatformType PlatformType {
      get { return platformType_; }
      set {
        platformType_ = value;
      }
    }

    /// <summary>Field number for the "eventType" field.</summary>
    public const int EventTypeFieldNumber = 2;
    /// <summary>
    /// SchedulerTimeJump is the zero value for field 2 and works like ServerEvent above: a value
    /// equal to it counts as absent on the wire.
    /// </summary>
    private global::Portal.Common.ATEventType eventType_ = global::Portal.Common.ATEventType.SchedulerTimeJump;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.ATEventType EventType {
      get { return eventType_; }
      set {
        eventType_ = value;
      }
    }

    /// <summary>Field number for the "lastDate" field.</summary>
    public const int LastDateFieldNumber = 3;
    /// <summary>
    /// Null means the timestamp is absent; unlike the scalar fields it can be told apart from a
    /// zero timestamp, because WriteTo emits any non-null value.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp lastDate_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Google.Protobuf.WellKnownTypes.Timestamp LastDate {
      get { return lastDate_; }
      set {
        lastDate_ = value;
      }
    }

    /// <summary>Field number for the "accuracy" field.</summary>
    public const int AccuracyFieldNumber = 4;
    private float accuracy_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public float Accuracy {
      get { return accuracy_; }
      set {
        accuracy_ = value;
      }
    }

    /// <summary>Field number for the "occurency" field.</summary>
    public const int OccurencyFieldNumber = 5;
    private int occurency_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int Occurency {
      get { return occurency_; }
      set {
        occurency_ = value;
      }
    }

    /// <summary>Field number for the "trackInfo" field.</summary>
    public const int TrackInfoFieldNumber = 6;
    private string trackInfo_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string TrackInfo {
      get { return trackInfo_; }
      set {
        // A null value is rejected with ArgumentNullException, which keeps the TrackInfo.Length
        // checks in GetHashCode, WriteTo, CalculateSize and MergeFrom from failing; clear the
        // field with an empty string instead.
        trackInfo_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as AntiCheatEvent);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(AntiCheatEvent other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (PlatformType != other.PlatformType) return false;
      if (EventType != other.EventType) return false;
      if (!object.Equals(LastDate, other.LastDate)) return false;
      // Floats are compared by bit pattern, so two NaN values with the same bits count as equal,
      // while 0.0 and -0.0 do not.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Accuracy, other.Accuracy)) return false;
      if (Occurency != other.Occurency) return false;
      if (TrackInfo != other.TrackInfo) return false;
      // Unknown fields take part in equality, so two events that differ only in fields this class
      // does not define are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only the non-default fields, so an all-default event with no
      // unknown fields hashes to 1, and equal events hash alike.
      int hash = 1;
      if (PlatformType != global::Portal.Common.ATPlatformType.ServerEvent) hash ^= PlatformType.GetHashCode();
      if (EventType != global::Portal.Common.ATEventType.SchedulerTimeJump) hash ^= EventType.GetHashCode();
      if (lastDate_ != null) hash ^= LastDate.GetHashCode();
      if (Accuracy != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Accuracy);
      if (Occurency != 0) hash ^= Occurency.GetHashCode();
      if (TrackInfo.Length != 0) hash ^= TrackInfo.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void WriteTo(pb::CodedOutputStream output) {
      // Each tag is the field number shifted left three bits plus the wire type: 8 is field 1 as a
      // varint, 16 is field 2 as a varint, 26 is field 3 length-delimited, 37 is field 4 as
      // fixed32, 40 is field 5 as a varint and 50 is field 6 length-delimited; these values must
      // match the case labels in MergeFrom(CodedInputStream).
      if (PlatformType != global::Portal.Common.ATPlatformType.ServerEvent) {
        output.WriteRawTag(8);
        output.WriteEnum((int) PlatformType);
      }
      if (EventType != global::Portal.Common.ATEventType.SchedulerTimeJump) {
        output.WriteRawTag(16);
        output.WriteEnum((int) EventType);
      }
      if (lastDate_ != null) {
        // The nested timestamp is written with a length prefix, so a non-null timestamp with all
        // default values still costs two bytes: the tag and a zero length.
        output.WriteRawTag(26);
        output.WriteMessage(LastDate);
      }
      if (Accuracy != 0F) {
        output.WriteRawTag(37);
        output.WriteFloat(Accuracy);
      }
      if (Occurency != 0) {
        output.WriteRawTag(40);
        // A negative Occurency is encoded as a ten-byte varint, because int32 varints are
        // sign-extended to 64 bits.
        output.WriteInt32(Occurency);
      }
      if (TrackInfo.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(TrackInfo);
      }
      // Unknown fields come last, after all known fields, in the order they were read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      // Every known tag fits in one byte because all field numbers are below 16, hence the 1 + in
      // each branch. Example: Occurency 300 needs a two-byte varint and adds 1 + 2 = 3, while any
      // non-zero Accuracy adds 1 + 4 for the fixed 32-bit float.
      int size = 0;
      if (PlatformType != global::Portal.Common.ATPlatformType.ServerEvent) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) PlatformType);
      }
      if (EventType != global::Portal.Common.ATEventType.SchedulerTimeJump) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) EventType);
      }
      if (lastDate_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastDate);
      }
      if (Accuracy != 0F) {
        size += 1 + 4;
      }
      if (Occurency != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Occurency);
      }
      if (TrackInfo.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(TrackInfo);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(AntiCheatEvent other) {
      // A null source is a no-op, not an error.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite this instance, so a merge can never reset a field to its
      // default; merging an event with Occurency 0 into one with Occurency 7 leaves 7.
      if (other.PlatformType != global::Portal.Common.ATPlatformType.ServerEvent) {
        PlatformType = other.PlatformType;
      }
      if (other.EventType != global::Portal.Common.ATEventType.SchedulerTimeJump) {
        EventType = other.EventType;
      }
      // The timestamp is merged field by field into an existing one instead of being replaced, and
      // is created first when this side has none, so the result never shares the source's
      // Timestamp instance.
      if (other.lastDate_ != null) {
        if (lastDate_ == null) {
          lastDate_ = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        LastDate.MergeFrom(other.LastDate);
      }
      if (other.Accuracy != 0F) {
        Accuracy = other.Accuracy;
      }
      if (other.Occurency != 0) {
        Occurency = other.Occurency;
      }
      if (other.TrackInfo.Length != 0) {
        TrackInfo = other.TrackInfo;
      }
      // Unknown fields from the source are added to this instance's set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length-limited message, which
      // ends the loop; when a scalar field appears twice, the last value read wins.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any tag not listed below is stored as an unknown field instead of causing a failure,
            // and that includes a known field number sent with an unexpected wire type.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            // The value is cast and assigned straight to the field, so an integer that
            // ATPlatformType does not name is kept as that number and written back unchanged.
            platformType_ = (global::Portal.Common.ATPlatformType) input.ReadEnum();
            break;
          }
          case 16: {
            eventType_ = (global::Portal.Common.ATEventType) input.ReadEnum();
            break;
          }
          case 26: {
            if (lastDate_ == null) {
              lastDate_ = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            // A repeated field 3 merges into the same Timestamp instead of replacing it, following
            // protobuf rules for embedded messages.
            input.ReadMessage(lastDate_);
            break;
          }
          case 37: {
            Accuracy = input.ReadFloat();
            break;
          }
          case 40: {
            Occurency = input.ReadInt32();
            break;
          }
          case 50: {
            TrackInfo = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Response carrying a list of AntiCheatEvent entries, the LastInvOperationChecked integer and
  /// the IsCheater flag.
  /// </summary>
  public sealed class AntiCheatResponseList : pb::IMessage<AntiCheatResponseList> {
    private static readonly pb::MessageParser<AntiCheatResponseList> _parser = new pb::MessageParser<AntiCheatResponseList>(() => new AntiCheatResponseList());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<AntiCheatResponseList> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::Portal.Common.AntiCheatReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public AntiCheatResponseList() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public AntiCheatResponseList(AntiCheatResponseList other) : this() {
      // The list is cloned, so adding entries to or removing them from the copy does not change
      // the source's list.
      antiCheatEventList_ = other.antiCheatEventList_.Clone();
      lastInvOperationChecked_ = other.lastInvOperationChecked_;
      isCheater_ = other.isCheater_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public AntiCheatResponseList Clone() {
      return new AntiCheatResponseList(this);
    }

    /// <summary>Field number for the "antiCheatEventList" field.</summary>
    public const int AntiCheatEventListFieldNumber = 1;
    /// <summary>
    /// Codec for field 1 with tag 10 (field 1, length-delimited): each entry is written as its own
    /// tagged, length-prefixed AntiCheatEvent and read back with AntiCheatEvent.Parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::Portal.Common.AntiCheatEvent> _repeated_antiCheatEventList_codec
        = pb::FieldCodec.ForMessage(10, global::Portal.Common.AntiCheatEvent.Parser);
    /// <summary>
    /// Readonly and never null; the property has no setter, so callers fill the list with Add or
    /// AddRange on the returned collection.
    /// </summary>
    private readonly pbc::RepeatedField<global::Portal.Common.AntiCheatEvent> antiCheatEventList_ = new pbc::RepeatedField<global::Portal.Common.AntiCheatEvent>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public pbc::RepeatedField<global::Portal.Common.AntiCheatEvent> AntiCheatEventList {
      get { return antiCheatEventList_; }
    }

    /// <summary>Field number for the "lastInvOperationChecked" field.</summary>
    public const int LastInvOperationCheckedFieldNumber = 2;
    private int lastInvOperationChecked_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int LastInvOperationChecked {
      get { return lastInvOperationChecked_; }
      set {
        lastInvOperationChecked_ = value;
      }
    }

    /// <summary>Field number for the "isCheater" field.</summary>
    public const int IsCheaterFieldNumber = 3;
    private bool isCheater_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool IsCheater {
      get { return isCheater_; }
      set {
        isCheater_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as AntiCheatResponseList);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(AntiCheatResponseList other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The lists are equal only if they have the same count and pairwise equal events in the same
      // order.
      if(!antiCheatEventList_.Equals(other.antiCheatEventList_)) return false;
      if (LastInvOperationChecked != other.LastInvOperationChecked) return false;
      if (IsCheater != other.IsCheater) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // The list hash is mixed in every time, even for an empty list, because a list has no
      // default to skip.
      hash ^= antiCheatEventList_.GetHashCode();
      if (LastInvOperationChecked != 0) hash ^= LastInvOperationChecked.GetHashCode();
      if (IsCheater != false) hash ^= IsCheater.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void WriteTo(pb::CodedOutputStream output) {
      // An empty list writes nothing; otherwise one tagged record goes out per event, before
      // fields 2 and 3.
      antiCheatEventList_.WriteTo(output, _repeated_antiCheatEventList_codec);
      if (LastInvOperationChecked != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(LastInvOperationChecked);
      }
      if (IsCheater != false) {
        output.WriteRawTag(24);
        output.WriteBool(IsCheater);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      size += antiCheatEventList_.CalculateSize(_repeated_antiCheatEventList_codec);
      if (LastInvOperationChecked != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(LastInvOperationChecked);
      }
      if (IsCheater != false) {
        // A true flag costs the one-byte tag plus a one-byte varint; false is never written.
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(AntiCheatResponseList other) {
      if (other == null) {
        return;
      }
      // Events from the source are appended after the existing ones, so merging a response with 3
      // events into one with 2 gives 5.
      antiCheatEventList_.Add(other.antiCheatEventList_);
      if (other.LastInvOperationChecked != 0) {
        LastInvOperationChecked = other.LastInvOperationChecked;
      }
      if (other.IsCheater != false) {
        IsCheater = other.IsCheater;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            // Each occurrence of tag 10 adds one more event, so entries spread across the stream
            // build up in the order they arrive.
            antiCheatEventList_.AddEntriesFrom(input, _repeated_antiCheatEventList_codec);
            break;
          }
          case 16: {
            LastInvOperationChecked = input.ReadInt32();
            break;
          }
          case 24: {
            IsCheater = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Request with a single enum field that chooses the kind of request; EventList is its zero
  /// default.
  /// </summary>
  public sealed class AntiCheatRequest : pb::IMessage<AntiCheatRequest> {
    private static readonly pb::MessageParser<AntiCheatRequest> _parser = new pb::MessageParser<AntiCheatRequest>(() => new AntiCheatRequest());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<AntiCheatRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::Portal.Common.AntiCheatReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public AntiCheatRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public AntiCheatRequest(AntiCheatRequest other) : this() {
      antiCheatRequestType_ = other.antiCheatRequestType_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public AntiCheatRequest Clone() {
      return new AntiCheatRequest(this);
    }

    /// <summary>Field number for the "antiCheatRequestType" field.</summary>
    public const int AntiCheatRequestTypeFieldNumber = 1;
    private global::Portal.Common.AntiCheatRequestType antiCheatRequestType_ = global::Portal.Common.AntiCheatRequestType.EventList;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.AntiCheatRequestType AntiCheatRequestType {
      get { return antiCheatRequestType_; }
      set {
        antiCheatRequestType_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as AntiCheatRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(AntiCheatRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (AntiCheatRequestType != other.AntiCheatRequestType) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (AntiCheatRequestType != global::Portal.Common.AntiCheatRequestType.EventList) hash ^= AntiCheatRequestType.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void WriteTo(pb::CodedOutputStream output) {
      // With the default EventList the message serializes to zero bytes, so an empty payload
      // parses back as an EventList request.
      if (AntiCheatRequestType != global::Portal.Common.AntiCheatRequestType.EventList) {
        output.WriteRawTag(8);
        output.WriteEnum((int) AntiCheatRequestType);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (AntiCheatRequestType != global::Portal.Common.AntiCheatRequestType.EventList) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) AntiCheatRequestType);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(AntiCheatRequest other) {
      if (other == null) {
        return;
      }
      // Merging a request whose type is EventList leaves this request's type unchanged, because
      // EventList counts as not set.
      if (other.AntiCheatRequestType != global::Portal.Common.AntiCheatRequestType.EventList) {
        AntiCheatRequestType = other.AntiCheatRequestType;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            antiCheatRequestType_ = (global::Portal.Common.AntiCheatRequestType) input.ReadEnum();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
