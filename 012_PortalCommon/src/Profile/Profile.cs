#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Portal.Common {

  #region Messages
  /// <summary>
  /// Asks for the caller's profile as the portal stores it.
  /// </summary>
  public sealed class GetProfileRequest : pb::IMessage<GetProfileRequest> {
    /// <summary>
    /// The factory lambda gives each parse a fresh empty instance, so messages parsed through this
    /// shared static never share state with one another.
    /// </summary>
    private static readonly pb::MessageParser<GetProfileRequest> _parser = new pb::MessageParser<GetProfileRequest>(() => new GetProfileRequest());
    /// <summary>
    /// Holds wire fields whose tags this class does not recognize. It stays null until the first
    /// such field arrives, and every method null-checks it, so an ordinary instance carries no
    /// extra object.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<GetProfileRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 ties this class to the first message type in the file descriptor. The classes
      // below use 1 to 9 in declaration order, so these indices must move together with any
      // reordering of the message definitions, or reflection and JSON formatting will describe the
      // wrong type.
      get { return global::Portal.Common.ProfileReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Forwards the interface property to the static one, so code that reaches the descriptor
      // through IMessage gets the same object as code that names the class.
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetProfileRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetProfileRequest(GetProfileRequest other) : this() {
      // This message declares no fields, so a copy consists only of the unknown fields carried
      // over from the source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetProfileRequest Clone() {
      // Cloning goes through the copy constructor, so Clone and new GetProfileRequest(x) always
      // produce the same result.
      return new GetProfileRequest(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      // The as cast yields null for any other type, and the typed overload turns null into false,
      // so comparing against an unrelated object never throws.
      return Equals(other as GetProfileRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(GetProfileRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Equality rests only on the preserved unknown fields. Two instances parsed from empty input
      // are equal, and one that picked up an unrecognized field differs from a fresh instance.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      // The hash starts at 1 and XORs in each present part, so an instance with nothing set always
      // hashes to 1, matching every other empty instance as Equals requires.
      int hash = 1;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override string ToString() {
      // Renders the message as JSON meant for logs and debugging, not as the wire format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void WriteTo(pb::CodedOutputStream output) {
      // An instance with no unknown fields writes zero bytes, which is the whole encoding of this
      // request.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      // Must agree byte for byte with WriteTo, because the size is used to write length prefixes
      // when this message is nested or framed.
      int size = 0;
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(GetProfileRequest other) {
      // A null source is treated as nothing to merge rather than as an error.
      if (other == null) {
        return;
      }
      // Merging combines the unknown fields of both instances instead of replacing this instance's
      // set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, or at the end of the current length-limited
      // nested message, and that ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Every tag lands here, so fields sent by a peer with a newer schema are stored rather
            // than dropped, and WriteTo sends them out again.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
        }
      }
    }

  }

  /// <summary>
  /// The caller's stored profile and the server's time.
  /// </summary>
  public sealed class GetProfileResponse : pb::IMessage<GetProfileResponse> {
    private static readonly pb::MessageParser<GetProfileResponse> _parser = new pb::MessageParser<GetProfileResponse>(() => new GetProfileResponse());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<GetProfileResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 in the file descriptor; see the note on GetProfileRequest about keeping these
      // indices in declaration order.
      get { return global::Portal.Common.ProfileReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetProfileResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetProfileResponse(GetProfileResponse other) : this() {
      // Each nested message is copied through its own Clone, so editing the copy's profile or time
      // leaves the source untouched, and a null field stays null in the copy.
      onlineProfile_ = other.onlineProfile_ != null ? other.onlineProfile_.Clone() : null;
      serverTime_ = other.serverTime_ != null ? other.serverTime_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetProfileResponse Clone() {
      return new GetProfileResponse(this);
    }

    /// <summary>Field number for the "online_profile" field.</summary>
    public const int OnlineProfileFieldNumber = 1;
    /// <summary>
    /// Null means the field is absent: nothing is written for it and the receiver sees no profile.
    /// </summary>
    private global::Portal.Common.OnlineProfile onlineProfile_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.OnlineProfile OnlineProfile {
      get { return onlineProfile_; }
      set {
        // Unlike the string setters in this file, message setters accept null, which is how a
        // field is cleared.
        onlineProfile_ = value;
      }
    }

    /// <summary>Field number for the "server_time" field.</summary>
    public const int ServerTimeFieldNumber = 2;
    /// <summary>
    /// Uses the standard Timestamp type, so the server time travels as seconds plus nanoseconds
    /// since the Unix epoch.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp serverTime_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Google.Protobuf.WellKnownTypes.Timestamp ServerTime {
      get { return serverTime_; }
      set {
        serverTime_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as GetProfileResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(GetProfileResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two nulls as equal and one null as unequal; otherwise it defers to
      // the nested message's own value equality, so two responses with equal but separate profile
      // objects compare equal.
      if (!object.Equals(OnlineProfile, other.OnlineProfile)) return false;
      if (!object.Equals(ServerTime, other.ServerTime)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // Tests the backing field for presence and hashes through the property; both refer to the
      // same object, so absent fields contribute nothing.
      if (onlineProfile_ != null) hash ^= OnlineProfile.GetHashCode();
      if (serverTime_ != null) hash ^= ServerTime.GetHashCode();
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
      if (onlineProfile_ != null) {
        // Raw tag 10 is (field 1 << 3) | wire type 2, the length-delimited type; WriteMessage then
        // writes the nested size as a varint followed by the nested bytes.
        output.WriteRawTag(10);
        output.WriteMessage(OnlineProfile);
      }
      if (serverTime_ != null) {
        // Tag 18 is (field 2 << 3) | 2, the length-delimited server time.
        output.WriteRawTag(18);
        output.WriteMessage(ServerTime);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (onlineProfile_ != null) {
        // One byte for the tag (any field number below 16 fits in one tag byte) plus
        // ComputeMessageSize, which already counts the length prefix. A nested profile of 5 bytes
        // costs 1 + 1 + 5 = 7 bytes.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(OnlineProfile);
      }
      if (serverTime_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ServerTime);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(GetProfileResponse other) {
      if (other == null) {
        return;
      }
      // A present source profile is merged recursively rather than assigned, so fields set here
      // but absent from the source survive the merge.
      if (other.onlineProfile_ != null) {
        if (onlineProfile_ == null) {
          // Creates an empty target first so the merge has an object to write into; the source
          // object itself is never shared.
          OnlineProfile = new global::Portal.Common.OnlineProfile();
        }
        OnlineProfile.MergeFrom(other.OnlineProfile);
      }
      if (other.serverTime_ != null) {
        if (serverTime_ == null) {
          ServerTime = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        ServerTime.MergeFrom(other.ServerTime);
      }
      // Unknown fields from both sides are combined, the same way as for known fields.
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
          // A second occurrence of field 1 merges into the existing profile instead of replacing
          // it, following the protobuf rule that a repeated singular message field is merged.
          case 10: {
            if (onlineProfile_ == null) {
              OnlineProfile = new global::Portal.Common.OnlineProfile();
            }
            // ReadMessage reads the length prefix and limits the nested parse to that many bytes,
            // so the inner loop stops at the nested end rather than the outer one.
            input.ReadMessage(OnlineProfile);
            break;
          }
          case 18: {
            if (serverTime_ == null) {
              ServerTime = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            // The same reuse-or-create step as above, applied to the server time.
            input.ReadMessage(ServerTime);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Stores the caller's profile, with the etag it was read with.
  /// </summary>
  public sealed class SetProfileRequest : pb::IMessage<SetProfileRequest> {
    private static readonly pb::MessageParser<SetProfileRequest> _parser = new pb::MessageParser<SetProfileRequest>(() => new SetProfileRequest());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<SetProfileRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 2 in the file descriptor.
      get { return global::Portal.Common.ProfileReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public SetProfileRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public SetProfileRequest(SetProfileRequest other) : this() {
      // The profile to store is copied through its own Clone, so later changes to the request
      // being copied do not reach the copy.
      localProfile_ = other.localProfile_ != null ? other.localProfile_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public SetProfileRequest Clone() {
      return new SetProfileRequest(this);
    }

    /// <summary>Field number for the "local_profile" field.</summary>
    public const int LocalProfileFieldNumber = 1;
    /// <summary>
    /// Null means no profile is sent and the request encodes to zero bytes apart from any unknown
    /// fields.
    /// </summary>
    private global::Portal.Common.LocalProfile localProfile_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.LocalProfile LocalProfile {
      get { return localProfile_; }
      set {
        localProfile_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as SetProfileRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(SetProfileRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Equality compares the nested profiles by value, with null equal only to null.
      if (!object.Equals(LocalProfile, other.LocalProfile)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // An absent profile adds nothing to the hash, so a request without a profile hashes like a
      // fresh instance.
      if (localProfile_ != null) hash ^= LocalProfile.GetHashCode();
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
      if (localProfile_ != null) {
        // Tag 10 marks field 1 as length-delimited, followed by the profile's length and bytes.
        output.WriteRawTag(10);
        output.WriteMessage(LocalProfile);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (localProfile_ != null) {
        // Tag byte plus the nested message size, which includes its own length prefix.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LocalProfile);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(SetProfileRequest other) {
      if (other == null) {
        return;
      }
      // Merging builds on this instance's existing profile rather than swapping in the other one.
      if (other.localProfile_ != null) {
        if (localProfile_ == null) {
          LocalProfile = new global::Portal.Common.LocalProfile();
        }
        LocalProfile.MergeFrom(other.LocalProfile);
      }
      // Keeps unknown fields from both instances.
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
          // Tag 10 is the only known tag here; a repeated occurrence merges into the profile
          // already read.
          case 10: {
            if (localProfile_ == null) {
              LocalProfile = new global::Portal.Common.LocalProfile();
            }
            // The nested read is bounded by the length prefix, so the profile cannot consume bytes
            // that belong to later fields.
            input.ReadMessage(LocalProfile);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// The outcome of a profile save: the new etag when it was stored, the server's time, the
  /// outcome of the market operations sent with it and the anti-cheat verdicts.
  /// </summary>
  public sealed class SetProfileResponse : pb::IMessage<SetProfileResponse> {
    private static readonly pb::MessageParser<SetProfileResponse> _parser = new pb::MessageParser<SetProfileResponse>(() => new SetProfileResponse());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<SetProfileResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 3 in the file descriptor.
      get { return global::Portal.Common.ProfileReflection.Descriptor.MessageTypes[3]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public SetProfileResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public SetProfileResponse(SetProfileResponse other) : this() {
      // The enum is a value type and the string is immutable, so plain assignment cannot let edits
      // pass between copies; only the three nested messages need Clone.
      result_ = other.result_;
      etag_ = other.etag_;
      // Each nested message is cloned only when present, so null fields stay null in the copy.
      serverTime_ = other.serverTime_ != null ? other.serverTime_.Clone() : null;
      marketResponse_ = other.marketResponse_ != null ? other.marketResponse_.Clone() : null;
      antiCheatResponseList_ = other.antiCheatResponseList_ != null ? other.antiCheatResponseList_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public SetProfileResponse Clone() {
      return new SetProfileResponse(this);
    }

    /// <summary>Field number for the "result" field.</summary>
    public const int ResultFieldNumber = 1;
    /// <summary>
    /// Valid is treated as the default: it is never written and never overwrites on merge, so a
    /// response that says Valid is indistinguishable on the wire from one that omits the result.
    /// </summary>
    private global::Portal.Common.SetProfileResult result_ = global::Portal.Common.SetProfileResult.Valid;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.SetProfileResult Result {
      get { return result_; }
      set {
        result_ = value;
      }
    }

    /// <summary>Field number for the "etag" field.</summary>
    public const int EtagFieldNumber = 2;
    /// <summary>
    /// The empty string is the default and is not written, so a receiver cannot tell an empty etag
    /// from a missing one.
    /// </summary>
    private string etag_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Etag {
      get { return etag_; }
      set {
        // CheckNotNull throws ArgumentNullException on null; assign the empty string to clear the
        // etag.
        etag_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "server_time" field.</summary>
    public const int ServerTimeFieldNumber = 3;
    /// <summary>
    /// Null means no server time was sent.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp serverTime_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Google.Protobuf.WellKnownTypes.Timestamp ServerTime {
      get { return serverTime_; }
      set {
        serverTime_ = value;
      }
    }

    /// <summary>Field number for the "market_response" field.</summary>
    public const int MarketResponseFieldNumber = 4;
    /// <summary>
    /// Null means no market outcome was included in this response.
    /// </summary>
    private global::Portal.Common.ProcessMarketResponse marketResponse_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.ProcessMarketResponse MarketResponse {
      get { return marketResponse_; }
      set {
        marketResponse_ = value;
      }
    }

    /// <summary>Field number for the "anti_cheat_response_list" field.</summary>
    public const int AntiCheatResponseListFieldNumber = 5;
    /// <summary>
    /// Null means no anti-cheat verdicts were included; an empty list object, by contrast, is still
    /// written as a zero-length field.
    /// </summary>
    private global::Portal.Common.AntiCheatResponseList antiCheatResponseList_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.AntiCheatResponseList AntiCheatResponseList {
      get { return antiCheatResponseList_; }
      set {
        antiCheatResponseList_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as SetProfileResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(SetProfileResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Enum values are compared numerically, so two unnamed values read from the wire match only
      // when their numbers match.
      if (Result != other.Result) return false;
      // String != is an ordinal comparison, so etags that differ only in case are unequal.
      if (Etag != other.Etag) return false;
      if (!object.Equals(ServerTime, other.ServerTime)) return false;
      if (!object.Equals(MarketResponse, other.MarketResponse)) return false;
      // Every nested message must match by value, with null matching only null.
      if (!object.Equals(AntiCheatResponseList, other.AntiCheatResponseList)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // Defaults are skipped, so a field holding its default hashes exactly like an unset one,
      // consistent with Equals treating them alike.
      if (Result != global::Portal.Common.SetProfileResult.Valid) hash ^= Result.GetHashCode();
      if (Etag.Length != 0) hash ^= Etag.GetHashCode();
      if (serverTime_ != null) hash ^= ServerTime.GetHashCode();
      if (marketResponse_ != null) hash ^= MarketResponse.GetHashCode();
      if (antiCheatResponseList_ != null) hash ^= AntiCheatResponseList.GetHashCode();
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
      // Tag 8 is (field 1 << 3) | wire type 0, the varint type used for enums.
      if (Result != global::Portal.Common.SetProfileResult.Valid) {
        output.WriteRawTag(8);
        output.WriteEnum((int) Result);
      }
      if (Etag.Length != 0) {
        // Tag 18 is field 2 length-delimited; WriteString writes the UTF-8 byte count and then the
        // bytes.
        output.WriteRawTag(18);
        output.WriteString(Etag);
      }
      if (serverTime_ != null) {
        // Tag 26 is (field 3 << 3) | 2.
        output.WriteRawTag(26);
        output.WriteMessage(ServerTime);
      }
      if (marketResponse_ != null) {
        // Tag 34 is (field 4 << 3) | 2.
        output.WriteRawTag(34);
        output.WriteMessage(MarketResponse);
      }
      if (antiCheatResponseList_ != null) {
        // Tag 42 is (field 5 << 3) | 2; fields go out in ascending number, before any unknown
        // fields.
        output.WriteRawTag(42);
        output.WriteMessage(AntiCheatResponseList);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Result != global::Portal.Common.SetProfileResult.Valid) {
        // A result with numeric value 2 costs 1 tag byte plus 1 varint byte, 2 bytes in all.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Result);
      }
      if (Etag.Length != 0) {
        // An etag of "abc" costs 1 tag byte, 1 length byte and 3 UTF-8 bytes, 5 bytes in all.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Etag);
      }
      if (serverTime_ != null) {
        // Each nested field costs its tag byte plus its size including the length prefix, matching
        // what WriteTo emits.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ServerTime);
      }
      if (marketResponse_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(MarketResponse);
      }
      if (antiCheatResponseList_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AntiCheatResponseList);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(SetProfileResponse other) {
      if (other == null) {
        return;
      }
      // Only a non-default result is copied, so a merge can never reset Result back to Valid;
      // assign the property directly for that.
      if (other.Result != global::Portal.Common.SetProfileResult.Valid) {
        Result = other.Result;
      }
      // Likewise an empty source etag leaves this one unchanged, so merging cannot clear the etag.
      if (other.Etag.Length != 0) {
        Etag = other.Etag;
      }
      // Nested messages merge recursively into existing ones, creating an empty target when this
      // side has none.
      if (other.serverTime_ != null) {
        if (serverTime_ == null) {
          ServerTime = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        ServerTime.MergeFrom(other.ServerTime);
      }
      if (other.marketResponse_ != null) {
        if (marketResponse_ == null) {
          MarketResponse = new global::Portal.Common.ProcessMarketResponse();
        }
        MarketResponse.MergeFrom(other.MarketResponse);
      }
      if (other.antiCheatResponseList_ != null) {
        if (antiCheatResponseList_ == null) {
          AntiCheatResponseList = new global::Portal.Common.AntiCheatResponseList();
        }
        AntiCheatResponseList.MergeFrom(other.AntiCheatResponseList);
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
            // Writes the field directly and casts whatever int was read; a number with no name in
            // the enum is still kept and written back unchanged.
            result_ = (global::Portal.Common.SetProfileResult) input.ReadEnum();
            break;
          }
          case 18: {
            // ReadString decodes the length-delimited UTF-8 bytes; a later occurrence of tag 18
            // overwrites an earlier one.
            Etag = input.ReadString();
            break;
          }
          case 26: {
            if (serverTime_ == null) {
              ServerTime = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            // The nested read stays within the length prefix and merges into any time already
            // read.
            input.ReadMessage(ServerTime);
            break;
          }
          case 34: {
            if (marketResponse_ == null) {
              MarketResponse = new global::Portal.Common.ProcessMarketResponse();
            }
            // The market outcome is read into the existing instance when one is present.
            input.ReadMessage(MarketResponse);
            break;
          }
          case 42: {
            if (antiCheatResponseList_ == null) {
              AntiCheatResponseList = new global::Portal.Common.AntiCheatResponseList();
            }
            // The same reuse-or-create step for the verdict list.
            input.ReadMessage(AntiCheatResponseList);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Asks for another player's profile, by account id.
  /// </summary>
  public sealed class VisitProfileRequest : pb::IMessage<VisitProfileRequest> {
    private static readonly pb::MessageParser<VisitProfileRequest> _parser = new pb::MessageParser<VisitProfileRequest>(() => new VisitProfileRequest());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<VisitProfileRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 4 in the file descriptor.
      get { return global::Portal.Common.ProfileReflection.Descriptor.MessageTypes[4]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public VisitProfileRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public VisitProfileRequest(VisitProfileRequest other) : this() {
      // Strings are immutable, so the copy can share the account id reference.
      accountId_ = other.accountId_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public VisitProfileRequest Clone() {
      return new VisitProfileRequest(this);
    }

    /// <summary>Field number for the "account_id" field.</summary>
    public const int AccountIdFieldNumber = 1;
    /// <summary>
    /// An empty id is the default and is not written, so a request with no account id encodes to
    /// nothing.
    /// </summary>
    private string accountId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string AccountId {
      get { return accountId_; }
      set {
        // Null is rejected with ArgumentNullException; the empty string is the way to clear.
        accountId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as VisitProfileRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(VisitProfileRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Account ids are compared ordinally, including case.
      if (AccountId != other.AccountId) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // An empty id adds nothing to the hash.
      if (AccountId.Length != 0) hash ^= AccountId.GetHashCode();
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
      if (AccountId.Length != 0) {
        // Tag 10 is field 1 length-delimited; the id goes out as a UTF-8 length and bytes.
        output.WriteRawTag(10);
        output.WriteString(AccountId);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (AccountId.Length != 0) {
        // An id of 10 ASCII characters costs 1 + 1 + 10 = 12 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AccountId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(VisitProfileRequest other) {
      if (other == null) {
        return;
      }
      // A non-empty source id replaces this one; an empty one leaves it as it is.
      if (other.AccountId.Length != 0) {
        AccountId = other.AccountId;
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
            // A repeated tag 10 overwrites, so the last id on the wire wins.
            AccountId = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// The visited player's profile data, compressed as stored.
  /// </summary>
  public sealed class VisitProfileResponse : pb::IMessage<VisitProfileResponse> {
    private static readonly pb::MessageParser<VisitProfileResponse> _parser = new pb::MessageParser<VisitProfileResponse>(() => new VisitProfileResponse());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<VisitProfileResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 5 in the file descriptor.
      get { return global::Portal.Common.ProfileReflection.Descriptor.MessageTypes[5]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public VisitProfileResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public VisitProfileResponse(VisitProfileResponse other) : this() {
      result_ = other.result_;
      // ByteString is immutable, so sharing the reference between copies cannot let changes leak.
      data_ = other.data_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public VisitProfileResponse Clone() {
      return new VisitProfileResponse(this);
    }

    /// <summary>Field number for the "result" field.</summary>
    public const int ResultFieldNumber = 1;
    /// <summary>
    /// Valid is the default and is never written, so a response that only says Valid can encode to
    /// zero bytes.
    /// </summary>
    private global::Portal.Common.VisitProfileResult result_ = global::Portal.Common.VisitProfileResult.Valid;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.VisitProfileResult Result {
      get { return result_; }
      set {
        result_ = value;
      }
    }

    /// <summary>Field number for the "data" field.</summary>
    public const int DataFieldNumber = 2;
    /// <summary>
    /// The bytes are kept as they arrive; this class never decompresses or inspects them.
    /// </summary>
    private pb::ByteString data_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public pb::ByteString Data {
      get { return data_; }
      set {
        // Null is rejected; ByteString.Empty is the value for no data.
        data_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as VisitProfileResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(VisitProfileResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Result != other.Result) return false;
      // ByteString overloads != to compare contents, so two separate buffers with the same bytes
      // are equal.
      if (Data != other.Data) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (Result != global::Portal.Common.VisitProfileResult.Valid) hash ^= Result.GetHashCode();
      // Empty data adds nothing to the hash, matching an unset field.
      if (Data.Length != 0) hash ^= Data.GetHashCode();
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
      if (Result != global::Portal.Common.VisitProfileResult.Valid) {
        output.WriteRawTag(8);
        // Tag 8 is field 1 as a varint, carrying the enum's numeric value.
        output.WriteEnum((int) Result);
      }
      if (Data.Length != 0) {
        output.WriteRawTag(18);
        // Tag 18 is field 2 length-delimited; WriteBytes writes the byte count and then the raw
        // bytes.
        output.WriteBytes(Data);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Result != global::Portal.Common.VisitProfileResult.Valid) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Result);
      }
      if (Data.Length != 0) {
        // 300 bytes of data cost 1 tag byte, 2 bytes for the varint length 300, and 300 bytes, 303
        // in all.
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(Data);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(VisitProfileResponse other) {
      if (other == null) {
        return;
      }
      if (other.Result != global::Portal.Common.VisitProfileResult.Valid) {
        Result = other.Result;
      }
      if (other.Data.Length != 0) {
        // A non-empty source replaces Data as a whole; the byte arrays are never concatenated.
        Data = other.Data;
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
            // The cast keeps any number read, including ones the enum does not name.
            result_ = (global::Portal.Common.VisitProfileResult) input.ReadEnum();
            break;
          }
          case 18: {
            // ReadBytes takes exactly the length-prefixed run; a later tag 18 replaces the earlier
            // bytes.
            Data = input.ReadBytes();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Deletes the caller's stored profile.
  /// </summary>
  public sealed class ResetProfileRequest : pb::IMessage<ResetProfileRequest> {
    private static readonly pb::MessageParser<ResetProfileRequest> _parser = new pb::MessageParser<ResetProfileRequest>(() => new ResetProfileRequest());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<ResetProfileRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 6 in the file descriptor.
      get { return global::Portal.Common.ProfileReflection.Descriptor.MessageTypes[6]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ResetProfileRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ResetProfileRequest(ResetProfileRequest other) : this() {
      // With no fields declared, only unknown fields are copied.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ResetProfileRequest Clone() {
      return new ResetProfileRequest(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as ResetProfileRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(ResetProfileRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Two reset requests are equal unless they carry different unknown fields.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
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
      // A plain reset request writes zero bytes, so its presence as a call is all it says.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      // Zero unless unknown fields were carried through.
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(ResetProfileRequest other) {
      if (other == null) {
        return;
      }
      // Null is ignored; otherwise only the unknown sets are combined.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Every tag is kept as unknown, since this request defines none.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
        }
      }
    }

  }

  /// <summary>
  /// Answer to a profile reset.
  /// </summary>
  public sealed class ResetProfileResponse : pb::IMessage<ResetProfileResponse> {
    private static readonly pb::MessageParser<ResetProfileResponse> _parser = new pb::MessageParser<ResetProfileResponse>(() => new ResetProfileResponse());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<ResetProfileResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 7 in the file descriptor.
      get { return global::Portal.Common.ProfileReflection.Descriptor.MessageTypes[7]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ResetProfileResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ResetProfileResponse(ResetProfileResponse other) : this() {
      // The reply has no fields of its own, so only unknown fields are copied.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ResetProfileResponse Clone() {
      return new ResetProfileResponse(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as ResetProfileResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(ResetProfileResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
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
      // An ordinary reply writes zero bytes; success or failure has to travel outside this
      // message.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(ResetProfileResponse other) {
      if (other == null) {
        return;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any field sent by a newer peer is kept here and written back on reserialization.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
        }
      }
    }

  }

  /// <summary>
  /// Asks for the account behind a credential.
  /// </summary>
  public sealed class GetAccountInfoRequest : pb::IMessage<GetAccountInfoRequest> {
    private static readonly pb::MessageParser<GetAccountInfoRequest> _parser = new pb::MessageParser<GetAccountInfoRequest>(() => new GetAccountInfoRequest());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<GetAccountInfoRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 8 in the file descriptor.
      get { return global::Portal.Common.ProfileReflection.Descriptor.MessageTypes[8]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetAccountInfoRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetAccountInfoRequest(GetAccountInfoRequest other) : this() {
      // The credential string is shared by reference, which strings' immutability allows.
      credential_ = other.credential_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetAccountInfoRequest Clone() {
      return new GetAccountInfoRequest(this);
    }

    /// <summary>Field number for the "credential" field.</summary>
    public const int CredentialFieldNumber = 1;
    /// <summary>
    /// An empty credential is the default and is not written, so an empty request sends no
    /// credential at all.
    /// </summary>
    private string credential_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Credential {
      get { return credential_; }
      set {
        // Null is rejected with ArgumentNullException.
        credential_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as GetAccountInfoRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(GetAccountInfoRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Credentials are compared ordinally, byte-exact in case.
      if (Credential != other.Credential) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // An empty credential leaves the hash at its starting value unless unknown fields exist.
      if (Credential.Length != 0) hash ^= Credential.GetHashCode();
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
      if (Credential.Length != 0) {
        // Tag 10 is field 1 length-delimited, sent as UTF-8.
        output.WriteRawTag(10);
        output.WriteString(Credential);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Credential.Length != 0) {
        // Tag byte plus length prefix plus UTF-8 bytes; a 20-character ASCII credential costs 22
        // bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Credential);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(GetAccountInfoRequest other) {
      if (other == null) {
        return;
      }
      // An empty source credential never clears this one.
      if (other.Credential.Length != 0) {
        Credential = other.Credential;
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
            // The last tag 10 on the wire wins.
            Credential = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// The account's fed id and all its credentials; an empty fed id when there is none.
  /// </summary>
  public sealed class GetAccountInfoResponse : pb::IMessage<GetAccountInfoResponse> {
    private static readonly pb::MessageParser<GetAccountInfoResponse> _parser = new pb::MessageParser<GetAccountInfoResponse>(() => new GetAccountInfoResponse());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<GetAccountInfoResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 9, the last message in the file descriptor.
      get { return global::Portal.Common.ProfileReflection.Descriptor.MessageTypes[9]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetAccountInfoResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetAccountInfoResponse(GetAccountInfoResponse other) : this() {
      fedId_ = other.fedId_;
      // The list field is initialized once and never null, so it is cloned without a null check;
      // the copy is a separate list, so adding to it leaves the source unchanged.
      credentials_ = other.credentials_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetAccountInfoResponse Clone() {
      return new GetAccountInfoResponse(this);
    }

    /// <summary>Field number for the "fed_id" field.</summary>
    public const int FedIDFieldNumber = 1;
    /// <summary>
    /// An empty fed id is the default and is not written, so a receiver reads an absent fed id as
    /// empty.
    /// </summary>
    private string fedId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string FedID {
      get { return fedId_; }
      set {
        // Null is rejected; assign the empty string to mark no fed id.
        fedId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "credentials" field.</summary>
    public const int CredentialsFieldNumber = 2;
    /// <summary>
    /// The codec carries tag 18, (field 2 &lt;&lt; 3) | 2, so each credential goes out as its own
    /// tag, length and UTF-8 bytes, in list order.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_credentials_codec
        = pb::FieldCodec.ForString(18);
    /// <summary>
    /// Readonly and exposed without a setter, so callers change the contents through Credentials
    /// but can never swap or null out the list.
    /// </summary>
    private readonly pbc::RepeatedField<string> credentials_ = new pbc::RepeatedField<string>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public pbc::RepeatedField<string> Credentials {
      get { return credentials_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as GetAccountInfoResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(GetAccountInfoResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (FedID != other.FedID) return false;
      // List equality is element by element in order, so the same credentials in a different order
      // make the responses unequal.
      if(!credentials_.Equals(other.credentials_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (FedID.Length != 0) hash ^= FedID.GetHashCode();
      // The list always contributes to the hash, even when empty, consistently for every instance.
      hash ^= credentials_.GetHashCode();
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
      if (FedID.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(FedID);
      }
      // An empty list writes nothing; otherwise one tagged entry per credential.
      credentials_.WriteTo(output, _repeated_credentials_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (FedID.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(FedID);
      }
      // Credentials "ab" and "c" cost (1 + 1 + 2) + (1 + 1 + 1) = 7 bytes.
      size += credentials_.CalculateSize(_repeated_credentials_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(GetAccountInfoResponse other) {
      if (other == null) {
        return;
      }
      if (other.FedID.Length != 0) {
        // A non-empty source fed id replaces this one; an empty one leaves it.
        FedID = other.FedID;
      }
      // Add appends rather than replaces, and duplicates are kept: merging ["a","b"] into ["a"]
      // gives ["a","a","b"].
      credentials_.Add(other.credentials_);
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
            // The last fed id on the wire wins.
            FedID = input.ReadString();
            break;
          }
          case 18: {
            // Each tag-18 entry appends one credential, so entries build up in wire order across
            // repeated tags.
            credentials_.AddEntriesFrom(input, _repeated_credentials_codec);
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
