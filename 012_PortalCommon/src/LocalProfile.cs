/*
 * Protobuf messages for a stored profile. LocalProfile bundles an OnlineProfile (a byte payload
 * plus an etag string), a client version string and a ProcessMarketRequest of pending market
 * operations. The two nested messages start differently: onlineProfile_ starts null and is written
 * only once set, while marketOperations_ starts as an empty request, so a fresh LocalProfile
 * already writes field 3. Parsing and MergeFrom merge nested messages into existing instances and
 * overwrite scalars only with non-default values, so neither can clear a field back to empty.
 * Descriptors come from PortalReflection at indexes 0 and 1.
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
  /// The player's profile as kept on the device and sent with profile requests: the online
  /// copy, the client version that wrote it and the market operations not yet confirmed.
  /// </summary>
  public sealed class LocalProfile : pb::IMessage<LocalProfile> {
    private static readonly pb::MessageParser<LocalProfile> _parser = new pb::MessageParser<LocalProfile>(() => new LocalProfile());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<LocalProfile> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Sits at index 0 of PortalReflection's message list; OnlineProfile below uses index 1.
      get { return global::Portal.Common.PortalReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public LocalProfile() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public LocalProfile(LocalProfile other) : this() {
      // The nested profile is cloned, so the copy can be edited without touching the source, and a
      // null OnlineProfile stays null in the copy.
      onlineProfile_ = other.onlineProfile_ != null ? other.onlineProfile_.Clone() : null;
      // Strings are immutable, so sharing the reference is enough.
      clientVersion_ = other.clientVersion_;
      // The null check matters here too. MarketOperations starts non-null but can be set to null
      // through its setter, and the copy then keeps that null.
      marketOperations_ = other.marketOperations_ != null ? other.marketOperations_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public LocalProfile Clone() {
      return new LocalProfile(this);
    }

    /// <summary>Field number for the "online_profile" field.</summary>
    public const int OnlineProfileFieldNumber = 1;
    /// <summary>
    /// Null means no stored profile. WriteTo skips field 1 in that case, and Equals treats two
    /// nulls as equal.
    /// </summary>
    private global::Portal.Common.OnlineProfile onlineProfile_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.OnlineProfile OnlineProfile {
      get { return onlineProfile_; }
      set {
        onlineProfile_ = value;
      }
    }

    /// <summary>Field number for the "client_version" field.</summary>
    public const int ClientVersionFieldNumber = 2;
    /// <summary>
    /// Never null, because the setter passes values through CheckNotNull. An empty version is
    /// treated as unset and is not written.
    /// </summary>
    private string clientVersion_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string ClientVersion {
      get { return clientVersion_; }
      set {
        // CheckNotNull throws ArgumentNullException instead of storing null, which keeps the
        // Length checks below from failing.
        clientVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "market_operations" field.</summary>
    public const int MarketOperationsFieldNumber = 3;
    /// <summary>
    /// Unlike onlineProfile_, this starts as an empty ProcessMarketRequest. A new LocalProfile
    /// therefore serialises field 3 as an empty nested message: tag byte 26 plus a zero length
    /// byte, 2 bytes in all.
    /// </summary>
    private global::Portal.Common.ProcessMarketRequest marketOperations_ = new global::Portal.Common.ProcessMarketRequest();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.ProcessMarketRequest MarketOperations {
      get { return marketOperations_; }
      set {
        // Null is accepted here, and it makes WriteTo, CalculateSize and GetHashCode skip field 3.
        marketOperations_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as LocalProfile);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(LocalProfile other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals settles the both-null and one-null cases first, then calls
      // OnlineProfile.Equals for a field-by-field comparison.
      if (!object.Equals(OnlineProfile, other.OnlineProfile)) return false;
      if (ClientVersion != other.ClientVersion) return false;
      // Compares by value, so two fresh profiles holding separate empty requests are still equal.
      if (!object.Equals(MarketOperations, other.MarketOperations)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // Each present field XORs in its hash. Null or empty fields add nothing, so profiles that
      // are equal under Equals hash alike.
      if (onlineProfile_ != null) hash ^= OnlineProfile.GetHashCode();
      if (ClientVersion.Length != 0) hash ^= ClientVersion.GetHashCode();
      if (marketOperations_ != null) hash ^= MarketOperations.GetHashCode();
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
        // Tag 10 is field 1 with wire type 2 (1 << 3 | 2), the length-delimited form used for
        // nested messages. WriteMessage writes the length before the body.
        output.WriteRawTag(10);
        output.WriteMessage(OnlineProfile);
      }
      if (ClientVersion.Length != 0) {
        // Tag 18 is field 2, also length-delimited (2 << 3 | 2 = 18).
        output.WriteRawTag(18);
        output.WriteString(ClientVersion);
      }
      if (marketOperations_ != null) {
        // Tag 26 is field 3 (3 << 3 | 2 = 26). With the default empty request this still writes 26
        // followed by a length of 0.
        output.WriteRawTag(26);
        output.WriteMessage(MarketOperations);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (onlineProfile_ != null) {
        // The leading 1 is the tag byte, which fits in one byte for these field numbers, and
        // ComputeMessageSize adds the length prefix and the body. A fresh LocalProfile has only
        // the empty request, so its size is 1 + (1 + 0) = 2.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(OnlineProfile);
      }
      if (ClientVersion.Length != 0) {
        // A ClientVersion of "1.0" adds 1 + (1 + 3) = 5 bytes: tag, length byte, three UTF-8
        // bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ClientVersion);
      }
      if (marketOperations_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(MarketOperations);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(LocalProfile other) {
      if (other == null) {
        return;
      }
      // A present nested profile is merged into this one field by field rather than replacing it,
      // and an empty target is created first when this side has none.
      if (other.onlineProfile_ != null) {
        if (onlineProfile_ == null) {
          OnlineProfile = new global::Portal.Common.OnlineProfile();
        }
        OnlineProfile.MergeFrom(other.OnlineProfile);
      }
      // An empty version in other leaves this value alone, so a merge can never clear
      // ClientVersion.
      if (other.ClientVersion.Length != 0) {
        ClientVersion = other.ClientVersion;
      }
      if (other.marketOperations_ != null) {
        if (marketOperations_ == null) {
          MarketOperations = new global::Portal.Common.ProcessMarketRequest();
        }
        // Merging the requests appends other's operations to this side's list rather than
        // replacing it.
        MarketOperations.MergeFrom(other.MarketOperations);
      }
      // Unknown fields from both sides are combined after the known fields are merged.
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
          // The existing OnlineProfile is reused, so a second occurrence of field 1 in the input
          // merges into the first rather than replacing it.
          case 10: {
            if (onlineProfile_ == null) {
              OnlineProfile = new global::Portal.Common.OnlineProfile();
            }
            input.ReadMessage(OnlineProfile);
            break;
          }
          case 18: {
            // If field 2 appears more than once, the last string read wins.
            ClientVersion = input.ReadString();
            break;
          }
          case 26: {
            // marketOperations_ is created up front, so this check fires only after the property
            // was set to null. ReadMessage then merges into the existing request, which appends
            // the operations it reads.
            if (marketOperations_ == null) {
              MarketOperations = new global::Portal.Common.ProcessMarketRequest();
            }
            input.ReadMessage(MarketOperations);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// The profile as the portal stores it: the compressed profile data and its etag.
  /// </summary>
  public sealed class OnlineProfile : pb::IMessage<OnlineProfile> {
    private static readonly pb::MessageParser<OnlineProfile> _parser = new pb::MessageParser<OnlineProfile>(() => new OnlineProfile());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<OnlineProfile> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 of PortalReflection's message list, next to LocalProfile at index 0.
      get { return global::Portal.Common.PortalReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public OnlineProfile() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public OnlineProfile(OnlineProfile other) : this() {
      // ByteString and string are both immutable, so the copy can share both references without
      // either instance being able to change the other's data.
      data_ = other.data_;
      etag_ = other.etag_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public OnlineProfile Clone() {
      return new OnlineProfile(this);
    }

    /// <summary>Field number for the "data" field.</summary>
    public const int DataFieldNumber = 1;
    /// <summary>
    /// Starts as ByteString.Empty and never holds null, so the Data.Length checks below never
    /// throw.
    /// </summary>
    private pb::ByteString data_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public pb::ByteString Data {
      get { return data_; }
      set {
        // Same rule as Etag: the setter throws rather than store null.
        data_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "etag" field.</summary>
    public const int EtagFieldNumber = 2;
    private string etag_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Etag {
      get { return etag_; }
      set {
        etag_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as OnlineProfile);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(OnlineProfile other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // ByteString defines == by content, so two profiles holding equal bytes in different
      // instances compare equal.
      if (Data != other.Data) return false;
      if (Etag != other.Etag) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // Empty data and an empty etag contribute nothing, matching WriteTo, which leaves them out.
      if (Data.Length != 0) hash ^= Data.GetHashCode();
      if (Etag.Length != 0) hash ^= Etag.GetHashCode();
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
      if (Data.Length != 0) {
        // Tag 10 is field 1, length-delimited; WriteBytes writes the byte count and then the
        // bytes.
        output.WriteRawTag(10);
        output.WriteBytes(Data);
      }
      if (Etag.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Etag);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Data.Length != 0) {
        // For Data of 300 bytes this adds 1 tag byte + 2 length bytes (300 needs a two-byte
        // varint) + 300 = 303.
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(Data);
      }
      if (Etag.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Etag);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(OnlineProfile other) {
      if (other == null) {
        return;
      }
      // Only non-empty values overwrite, so merging a message with empty Data or Etag keeps the
      // current values.
      if (other.Data.Length != 0) {
        Data = other.Data;
      }
      if (other.Etag.Length != 0) {
        Etag = other.Etag;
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
          // A later tag 10 replaces the earlier data rather than adding to it, unlike nested
          // messages, which merge.
          case 10: {
            Data = input.ReadBytes();
            break;
          }
          case 18: {
            Etag = input.ReadString();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
