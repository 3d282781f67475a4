/*
 * Defines the protobuf messages that carry any call over a transport. WrappedRequest names the
 * method and holds its serialized request and string metadata; WrappedResponse returns a
 * StatusCode, a detail text and the serialized reply. Both follow the proto3 rules of
 * Google.Protobuf: fields at their default value are skipped when writing and sizing, unknown
 * fields read from input are kept and written back, and MergeFrom overwrites only with non-default
 * values. A tag is the field number shifted left three bits plus the wire type, so 10, 18 and 26
 * are fields 1, 2 and 3 as length-delimited data, and 8 is field 1 as a varint.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Ixtarex.Rpc.Core {

  #region Enums
  /// <summary>
  /// Status of a call; the numbers are those of the gRPC status codes.
  /// </summary>
  public enum StatusCode {
    /// <summary>
    /// Ok is 0, the proto3 default, so a response with status Ok writes no status field and reads
    /// back as Ok when the field is absent.
    /// </summary>
    [pbr::OriginalName("OK")] Ok = 0,
    [pbr::OriginalName("DEADLINE_EXCEEDED")] DeadlineExceeded = 4,
    [pbr::OriginalName("INTERNAL")] Internal = 13,
    [pbr::OriginalName("UNAVAILABLE")] Unavailable = 14,
    [pbr::OriginalName("UNAUTHENTICATED")] Unauthenticated = 16,
  }

  #endregion

  #region Messages
  /// <summary>
  /// One call as sent by a transport: the full name of the method, the serialized request and
  /// the call's metadata.
  /// </summary>
  public sealed class WrappedRequest : pb::IMessage<WrappedRequest> {
    /// <summary>
    /// The parser builds each message with the parameterless constructor and then merges the input
    /// into it.
    /// </summary>
    private static readonly pb::MessageParser<WrappedRequest> _parser = new pb::MessageParser<WrappedRequest>(() => new WrappedRequest());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<WrappedRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // The index is this message's position in the file descriptor held by RpcReflection;
      // WrappedResponse uses the next one.
      get { return global::Ixtarex.Rpc.Core.RpcReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public WrappedRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public WrappedRequest(WrappedRequest other) : this() {
      // Strings and ByteString are immutable and can be shared, but the metadata map is cloned, so
      // changing the copy's map leaves the source's map alone.
      method_ = other.method_;
      payload_ = other.payload_;
      metadata_ = other.metadata_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public WrappedRequest Clone() {
      return new WrappedRequest(this);
    }

    /// <summary>Field number for the "method" field.</summary>
    public const int MethodFieldNumber = 1;
    private string method_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Method {
      get { return method_; }
      set {
        // A null value throws ArgumentNullException; the empty string is the field's default and
        // is not written.
        method_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "payload" field.</summary>
    public const int PayloadFieldNumber = 2;
    private pb::ByteString payload_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public pb::ByteString Payload {
      get { return payload_; }
      set {
        payload_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "metadata" field.</summary>
    public const int MetadataFieldNumber = 3;
    /// <summary>
    /// Each map entry is written as a nested message under tag 26, with the key as its field 1 and
    /// the value as its field 2, both defaulting to an empty string.
    /// </summary>
    private static readonly pbc::MapField<string, string>.Codec _map_metadata_codec
        = new pbc::MapField<string, string>.Codec(pb::FieldCodec.ForString(10, ""), pb::FieldCodec.ForString(18, ""), 26);
    private readonly pbc::MapField<string, string> metadata_ = new pbc::MapField<string, string>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public pbc::MapField<string, string> Metadata {
      get { return metadata_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as WrappedRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(WrappedRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Method != other.Method) return false;
      // ByteString's == compares contents, so two payloads with the same bytes are equal.
      if (Payload != other.Payload) return false;
      if (!Metadata.Equals(other.Metadata)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      // Only non-default fields are mixed in, matching what Equals compares, so equal messages
      // hash alike.
      int hash = 1;
      if (Method.Length != 0) hash ^= Method.GetHashCode();
      if (Payload.Length != 0) hash ^= Payload.GetHashCode();
      hash ^= Metadata.GetHashCode();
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
      // Fields are written in field-number order and only when non-empty, so a default message
      // with no metadata writes zero bytes.
      if (Method.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Method);
      }
      if (Payload.Length != 0) {
        output.WriteRawTag(18);
        output.WriteBytes(Payload);
      }
      metadata_.WriteTo(output, _map_metadata_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Method.Length != 0) {
        // The 1 counts the one-byte tag; ComputeStringSize adds the length prefix and the UTF-8
        // bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Method);
      }
      if (Payload.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(Payload);
      }
      size += metadata_.CalculateSize(_map_metadata_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(WrappedRequest other) {
      // A null source leaves this message unchanged.
      if (other == null) {
        return;
      }
      // An empty source field can't reset a field that is already set; only non-empty values
      // replace.
      if (other.Method.Length != 0) {
        Method = other.Method;
      }
      if (other.Payload.Length != 0) {
        Payload = other.Payload;
      }
      // Map entries from the source are added, and they replace any entries with the same key.
      metadata_.MergeFrom(other.metadata_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. A repeated scalar field
      // overwrites its earlier value, while each tag-26 entry adds to the map.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Unrecognised tags are read into the unknown-field set, so fields this message
            // doesn't define are kept when it is written again.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            Method = input.ReadString();
            break;
          }
          case 18: {
            Payload = input.ReadBytes();
            break;
          }
          case 26: {
            metadata_.AddEntriesFrom(input, _map_metadata_codec);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// The answer to a WrappedRequest: a status other than Ok comes with its detail and no payload.
  /// </summary>
  public sealed class WrappedResponse : pb::IMessage<WrappedResponse> {
    private static readonly pb::MessageParser<WrappedResponse> _parser = new pb::MessageParser<WrappedResponse>(() => new WrappedResponse());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<WrappedResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::Ixtarex.Rpc.Core.RpcReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public WrappedResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public WrappedResponse(WrappedResponse other) : this() {
      // The status is copied as an enum value; the strings and the payload are immutable and
      // shared.
      status_ = other.status_;
      statusDetail_ = other.statusDetail_;
      payload_ = other.payload_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public WrappedResponse Clone() {
      return new WrappedResponse(this);
    }

    /// <summary>Field number for the "status" field.</summary>
    public const int StatusFieldNumber = 1;
    private global::Ixtarex.Rpc.Core.StatusCode status_ = global::Ixtarex.Rpc.Core.StatusCode.Ok;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Ixtarex.Rpc.Core.StatusCode Status {
      get { return status_; }
      set {
        // There is no null check because an enum can't be null; any int can be stored, including
        // numbers with no named member.
        status_ = value;
      }
    }

    /// <summary>Field number for the "status_detail" field.</summary>
    public const int StatusDetailFieldNumber = 2;
    private string statusDetail_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string StatusDetail {
      get { return statusDetail_; }
      set {
        statusDetail_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "payload" field.</summary>
    public const int PayloadFieldNumber = 3;
    private pb::ByteString payload_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public pb::ByteString Payload {
      get { return payload_; }
      set {
        payload_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as WrappedResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(WrappedResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Status != other.Status) return false;
      if (StatusDetail != other.StatusDetail) return false;
      if (Payload != other.Payload) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (Status != global::Ixtarex.Rpc.Core.StatusCode.Ok) hash ^= Status.GetHashCode();
      if (StatusDetail.Length != 0) hash ^= StatusDetail.GetHashCode();
      if (Payload.Length != 0) hash ^= Payload.GetHashCode();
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
      // An Ok status is never written, so a success with no detail and no payload serialises to
      // nothing.
      if (Status != global::Ixtarex.Rpc.Core.StatusCode.Ok) {
        output.WriteRawTag(8);
        output.WriteEnum((int) Status);
      }
      if (StatusDetail.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(StatusDetail);
      }
      if (Payload.Length != 0) {
        output.WriteRawTag(26);
        output.WriteBytes(Payload);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Status != global::Ixtarex.Rpc.Core.StatusCode.Ok) {
        // ComputeEnumSize sizes the value as a varint, so each of the five codes shown takes one
        // byte after the tag.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Status);
      }
      if (StatusDetail.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(StatusDetail);
      }
      if (Payload.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(Payload);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(WrappedResponse other) {
      if (other == null) {
        return;
      }
      // A source with status Ok doesn't overwrite a failure status already held here, because Ok
      // is the default and counts as unset.
      if (other.Status != global::Ixtarex.Rpc.Core.StatusCode.Ok) {
        Status = other.Status;
      }
      if (other.StatusDetail.Length != 0) {
        StatusDetail = other.StatusDetail;
      }
      if (other.Payload.Length != 0) {
        Payload = other.Payload;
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
            // The number read is cast directly to StatusCode, so a code with no member shown here
            // still round-trips as its number.
            status_ = (global::Ixtarex.Rpc.Core.StatusCode) input.ReadEnum();
            break;
          }
          case 18: {
            StatusDetail = input.ReadString();
            break;
          }
          case 26: {
            Payload = input.ReadBytes();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
