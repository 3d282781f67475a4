#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Portal.Common {

  #region Messages
  /// <summary>
  /// Creates a clan led by the caller.
  /// </summary>
  public sealed class CreateClanRequest : pb::IMessage<CreateClanRequest> {
    /// <summary>
    /// One parser is shared per message type. Its factory makes a fresh CreateClanRequest for every
    /// parse, so parsed messages never share state.
    /// </summary>
    private static readonly pb::MessageParser<CreateClanRequest> _parser = new pb::MessageParser<CreateClanRequest>(() => new CreateClanRequest());
    /// <summary>
    /// Stays null until a parse meets a tag this class does not handle. Every method treats null as
    /// having no unknown fields.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<CreateClanRequest> Parser { get { return _parser; } }

    /// <summary>
    /// Index 0 in ClansReflection's message list. Each later class takes the next index, so the
    /// indices must follow the order of the messages in the schema.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::Portal.Common.ClansReflection.Descriptor.MessageTypes[0]; }
    }

    /// <summary>
    /// This explicit interface member returns the static descriptor, so code working through
    /// IMessage sees the same descriptor as direct callers.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// A new message holds only defaults: three empty strings and MemberLimit 0. Serialized, that
    /// is zero bytes.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public CreateClanRequest() {
    }

    /// <summary>
    /// Copies field by field. Strings are immutable, so sharing their references is enough. The
    /// unknown field set is cloned so that later merges into either copy stay separate.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public CreateClanRequest(CreateClanRequest other) : this() {
      name_ = other.name_;
      icon_ = other.icon_;
      category_ = other.category_;
      memberLimit_ = other.memberLimit_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Clone goes through the copy constructor. A field added to the message must also be copied
    /// there, or clones drop it.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public CreateClanRequest Clone() {
      return new CreateClanRequest(this);
    }

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 1;
    private string name_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Name {
      get { return name_; }
      set {
        // CheckNotNull throws ArgumentNullException for null. Name can therefore never be null,
        // and the Length checks elsewhere need no null test.
        name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "icon" field.</summary>
    public const int IconFieldNumber = 2;
    private string icon_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Icon {
      get { return icon_; }
      set {
        icon_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "category" field.</summary>
    public const int CategoryFieldNumber = 3;
    private string category_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Category {
      get { return category_; }
      set {
        category_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "member_limit" field.</summary>
    public const int MemberLimitFieldNumber = 4;
    /// <summary>
    /// No range check. Any int is stored, negatives included, and a negative value costs ten bytes
    /// on the wire.
    /// </summary>
    private int memberLimit_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int MemberLimit {
      get { return memberLimit_; }
      set {
        memberLimit_ = value;
      }
    }

    /// <summary>
    /// An argument of another type casts to null, and the typed overload returns false for null.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as CreateClanRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(CreateClanRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // String fields compare ordinally with !=, so "Clan" and "clan" differ.
      if (Name != other.Name) return false;
      if (Icon != other.Icon) return false;
      if (Category != other.Category) return false;
      if (MemberLimit != other.MemberLimit) return false;
      // Unknown fields count too. Two requests with identical known fields still differ when one
      // of them carried an unrecognised tag.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      // The hash starts at 1 and XORs in only non-default fields. This agrees with Equals, where a
      // default field and an absent one are the same.
      int hash = 1;
      // With XOR, equal values cancel. Name and Icon both "x" hash the same as both empty, yet
      // Equals still tells the two requests apart.
      if (Name.Length != 0) hash ^= Name.GetHashCode();
      if (Icon.Length != 0) hash ^= Icon.GetHashCode();
      if (Category.Length != 0) hash ^= Category.GetHashCode();
      if (MemberLimit != 0) hash ^= MemberLimit.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override string ToString() {
      // The diagnostic JSON lists only fields that differ from their defaults, so a new request
      // prints as an empty object.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void WriteTo(pb::CodedOutputStream output) {
      // Fields are written in field-number order and only when not default. A tag is the field
      // number shifted left three bits, ORed with the wire type. Name is field 1 and
      // length-delimited (wire type 2), so its tag is 1 << 3 | 2 = 10.
      if (Name.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Name);
      }
      if (Icon.Length != 0) {
        // Icon: 2 << 3 | 2 = 18.
        output.WriteRawTag(18);
        output.WriteString(Icon);
      }
      if (Category.Length != 0) {
        // Category: 3 << 3 | 2 = 26.
        output.WriteRawTag(26);
        output.WriteString(Category);
      }
      if (MemberLimit != 0) {
        // MemberLimit is a varint, wire type 0, so its tag is 4 << 3 | 0 = 32.
        output.WriteRawTag(32);
        output.WriteInt32(MemberLimit);
      }
      if (_unknownFields != null) {
        // Unknown fields go last, after all known ones, whatever their field numbers.
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      // Must count exactly the bytes WriteTo writes. Buffers and length prefixes are sized from
      // this value, so changing one method without the other produces broken output.
      int size = 0;
      if (Name.Length != 0) {
        // One byte for the tag, then the varint length prefix and the UTF-8 bytes. Name "Abc"
        // gives 1 + (1 + 3) = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
      }
      if (Icon.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Icon);
      }
      if (Category.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Category);
      }
      if (MemberLimit != 0) {
        // Negative int32 values are sign-extended to ten varint bytes. MemberLimit -1 adds 1 + 10
        // = 11, while 50 adds 1 + 1 = 2.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(MemberLimit);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(CreateClanRequest other) {
      // Merging null does nothing; it is not an error.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so a merge can never reset a field. With Name "A" here
      // and an empty Name in other, Name stays "A".
      if (other.Name.Length != 0) {
        Name = other.Name;
      }
      if (other.Icon.Length != 0) {
        Icon = other.Icon;
      }
      if (other.Category.Length != 0) {
        Category = other.Category;
      }
      if (other.MemberLimit != 0) {
        MemberLimit = other.MemberLimit;
      }
      // The unknown fields of both sides are combined.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. Several encoded pieces in
      // one stream therefore merge into a single message.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any tag without a case is kept as an unknown field, parsing goes on, and WriteTo
            // sends it back out. This includes a known field number sent with another wire type,
            // such as Name as a varint (tag 8).
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            // When a tag repeats, each read overwrites the one before, so the last occurrence
            // wins.
            Name = input.ReadString();
            break;
          }
          case 18: {
            Icon = input.ReadString();
            break;
          }
          case 26: {
            Category = input.ReadString();
            break;
          }
          case 32: {
            // ReadInt32 reads back the varint WriteInt32 wrote, ten-byte negatives included.
            MemberLimit = input.ReadInt32();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Whether the clan was created.
  /// </summary>
  public sealed class CreateClanResponse : pb::IMessage<CreateClanResponse> {
    private static readonly pb::MessageParser<CreateClanResponse> _parser = new pb::MessageParser<CreateClanResponse>(() => new CreateClanResponse());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<CreateClanResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1, the second message in ClansReflection's list.
      get { return global::Portal.Common.ClansReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public CreateClanResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public CreateClanResponse(CreateClanResponse other) : this() {
      // With only one field, the copy is the flag plus a clone of the unknown fields.
      success_ = other.success_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public CreateClanResponse Clone() {
      return new CreateClanResponse(this);
    }

    /// <summary>Field number for the "success" field.</summary>
    public const int SuccessFieldNumber = 1;
    /// <summary>
    /// False by default, and false is never written, so an empty payload parses as Success false.
    /// </summary>
    private bool success_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Success {
      get { return success_; }
      set {
        success_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as CreateClanResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(CreateClanResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Success != other.Success) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // bool.GetHashCode returns 1 for true. A successful response with no unknown fields
      // therefore hashes to 1 ^ 1 = 0, and a failed one to 1.
      if (Success != false) hash ^= Success.GetHashCode();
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
      if (Success != false) {
        // Tag 8 is field 1 as a varint: 1 << 3 | 0.
        output.WriteRawTag(8);
        output.WriteBool(Success);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Success != false) {
        // A true bool always takes two bytes: the tag and one varint byte holding 1.
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(CreateClanResponse other) {
      if (other == null) {
        return;
      }
      // A false Success in other never clears a true one here.
      if (other.Success != false) {
        Success = other.Success;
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
            // ReadBool takes any non-zero varint as true.
            Success = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Changes a clan's visibility, name, description and string properties; a name or
  /// description flagged as null is left as it is.
  /// </summary>
  public sealed class UpdateClanRequest : pb::IMessage<UpdateClanRequest> {
    private static readonly pb::MessageParser<UpdateClanRequest> _parser = new pb::MessageParser<UpdateClanRequest>(() => new UpdateClanRequest());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<UpdateClanRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 2 in ClansReflection's list.
      get { return global::Portal.Common.ClansReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public UpdateClanRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public UpdateClanRequest(UpdateClanRequest other) : this() {
      id_ = other.id_;
      // The enum is copied by value.
      public_ = other.public_;
      name_ = other.name_;
      nameIsNull_ = other.nameIsNull_;
      description_ = other.description_;
      descriptionIsNull_ = other.descriptionIsNull_;
      // The properties map is cloned, so entries added to the copy do not show up in the original.
      properties_ = other.properties_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public UpdateClanRequest Clone() {
      return new UpdateClanRequest(this);
    }

    /// <summary>Field number for the "id" field.</summary>
    public const int IdFieldNumber = 1;
    private string id_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Id {
      get { return id_; }
      set {
        id_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "public" field.</summary>
    public const int PublicFieldNumber = 2;
    /// <summary>
    /// Defaults to DontOperate (0). That value is never written, so only True or False reach the
    /// wire.
    /// </summary>
    private global::Portal.Common.UpdateClanRequest.Types.EPublic public_ = global::Portal.Common.UpdateClanRequest.Types.EPublic.DontOperate;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.UpdateClanRequest.Types.EPublic Public {
      get { return public_; }
      set {
        public_ = value;
      }
    }

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 3;
    private string name_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Name {
      get { return name_; }
      set {
        name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "name_is_null" field.</summary>
    public const int NameIsNullFieldNumber = 4;
    /// <summary>
    /// The flag is a field of its own because an empty Name is not written and cannot be told apart
    /// from a Name that was never set.
    /// </summary>
    private bool nameIsNull_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool NameIsNull {
      get { return nameIsNull_; }
      set {
        nameIsNull_ = value;
      }
    }

    /// <summary>Field number for the "description" field.</summary>
    public const int DescriptionFieldNumber = 5;
    private string description_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Description {
      get { return description_; }
      set {
        description_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "description_is_null" field.</summary>
    public const int DescriptionIsNullFieldNumber = 6;
    private bool descriptionIsNull_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool DescriptionIsNull {
      get { return descriptionIsNull_; }
      set {
        descriptionIsNull_ = value;
      }
    }

    /// <summary>Field number for the "properties" field.</summary>
    public const int PropertiesFieldNumber = 7;
    /// <summary>
    /// Each map entry is a small nested message: the key is field 1 (tag 10), the value is field 2
    /// (tag 18), and the entry itself goes under tag 58, that is 7 &lt;&lt; 3 | 2. The empty
    /// strings are the defaults when an entry leaves out its key or value.
    /// </summary>
    private static readonly pbc::MapField<string, string>.Codec _map_properties_codec
        = new pbc::MapField<string, string>.Codec(pb::FieldCodec.ForString(10, ""), pb::FieldCodec.ForString(18, ""), 58);
    /// <summary>
    /// Readonly with no setter, so callers change entries in place. MapField rejects null keys and
    /// null values.
    /// </summary>
    private readonly pbc::MapField<string, string> properties_ = new pbc::MapField<string, string>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public pbc::MapField<string, string> Properties {
      get { return properties_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as UpdateClanRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(UpdateClanRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Id != other.Id) return false;
      if (Public != other.Public) return false;
      if (Name != other.Name) return false;
      if (NameIsNull != other.NameIsNull) return false;
      if (Description != other.Description) return false;
      if (DescriptionIsNull != other.DescriptionIsNull) return false;
      // Maps compare by content: the same keys with the same values, regardless of insertion
      // order.
      if(!properties_.Equals(other.properties_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (Id.Length != 0) hash ^= Id.GetHashCode();
      if (Public != global::Portal.Common.UpdateClanRequest.Types.EPublic.DontOperate) hash ^= Public.GetHashCode();
      if (Name.Length != 0) hash ^= Name.GetHashCode();
      if (NameIsNull != false) hash ^= NameIsNull.GetHashCode();
      if (Description.Length != 0) hash ^= Description.GetHashCode();
      if (DescriptionIsNull != false) hash ^= DescriptionIsNull.GetHashCode();
      // The map's hash is mixed in even when the map is empty.
      hash ^= properties_.GetHashCode();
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
      if (Id.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Id);
      }
      // Public = False writes tag 16 (2 << 3 | 0) and then the value 2, two bytes in all.
      if (Public != global::Portal.Common.UpdateClanRequest.Types.EPublic.DontOperate) {
        output.WriteRawTag(16);
        output.WriteEnum((int) Public);
      }
      if (Name.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(Name);
      }
      if (NameIsNull != false) {
        // Tag 32 is field 4 as a varint, the same tag MemberLimit uses in CreateClanRequest. Tags
        // are only unique within one message.
        output.WriteRawTag(32);
        output.WriteBool(NameIsNull);
      }
      if (Description.Length != 0) {
        // Description: 5 << 3 | 2 = 42.
        output.WriteRawTag(42);
        output.WriteString(Description);
      }
      if (DescriptionIsNull != false) {
        // DescriptionIsNull: 6 << 3 | 0 = 48.
        output.WriteRawTag(48);
        output.WriteBool(DescriptionIsNull);
      }
      // Writes one tag-58 record per entry, and nothing at all for an empty map.
      properties_.WriteTo(output, _map_properties_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Id.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Id);
      }
      if (Public != global::Portal.Common.UpdateClanRequest.Types.EPublic.DontOperate) {
        // Enum values are sized as int32 varints. True or False take one byte, so the field costs
        // 1 + 1 = 2.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Public);
      }
      if (Name.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
      }
      if (NameIsNull != false) {
        size += 1 + 1;
      }
      if (Description.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Description);
      }
      if (DescriptionIsNull != false) {
        size += 1 + 1;
      }
      // Adds each entry's tag, length prefix, key and value, matching what WriteTo writes for the
      // map.
      size += properties_.CalculateSize(_map_properties_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(UpdateClanRequest other) {
      if (other == null) {
        return;
      }
      if (other.Id.Length != 0) {
        Id = other.Id;
      }
      if (other.Public != global::Portal.Common.UpdateClanRequest.Types.EPublic.DontOperate) {
        Public = other.Public;
      }
      if (other.Name.Length != 0) {
        Name = other.Name;
      }
      if (other.NameIsNull != false) {
        NameIsNull = other.NameIsNull;
      }
      if (other.Description.Length != 0) {
        Description = other.Description;
      }
      if (other.DescriptionIsNull != false) {
        DescriptionIsNull = other.DescriptionIsNull;
      }
      // Entries from other are added, and a key present on both sides takes other's value.
      properties_.MergeFrom(other.properties_);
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
            Id = input.ReadString();
            break;
          }
          case 16: {
            // The raw number is cast without a check, so a value with no member, such as 5, is
            // kept and written back out as 5. The backing field is set directly, bypassing the
            // setter.
            public_ = (global::Portal.Common.UpdateClanRequest.Types.EPublic) input.ReadEnum();
            break;
          }
          case 26: {
            Name = input.ReadString();
            break;
          }
          case 32: {
            NameIsNull = input.ReadBool();
            break;
          }
          case 42: {
            Description = input.ReadString();
            break;
          }
          case 48: {
            DescriptionIsNull = input.ReadBool();
            break;
          }
          case 58: {
            // Each tag-58 record adds one entry, and a key seen twice keeps the later value.
            properties_.AddEntriesFrom(input, _map_properties_codec);
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the UpdateClanRequest message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static partial class Types {
      /// <summary>
      /// Whether the clan becomes open to all, by approval only, or stays as it is.
      /// </summary>
      public enum EPublic {
        /// <summary>
        /// The zero member and the default of Public. Changing any of these numbers changes what is
        /// sent and how stored bytes parse.
        /// </summary>
        [pbr::OriginalName("DONT_OPERATE")] DontOperate = 0,
        /// <summary>
        /// OriginalName keeps the schema spelling. JSON output and reflection use it in place of
        /// the C# member name.
        /// </summary>
        [pbr::OriginalName("TRUE")] True = 1,
        [pbr::OriginalName("FALSE")] False = 2,
      }

    }
    #endregion

  }

  /// <summary>
  /// Whether the clan was updated.
  /// </summary>
  public sealed class UpdateClanResponse : pb::IMessage<UpdateClanResponse> {
    private static readonly pb::MessageParser<UpdateClanResponse> _parser = new pb::MessageParser<UpdateClanResponse>(() => new UpdateClanResponse());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<UpdateClanResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 3 in ClansReflection's list.
      get { return global::Portal.Common.ClansReflection.Descriptor.MessageTypes[3]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public UpdateClanResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public UpdateClanResponse(UpdateClanResponse other) : this() {
      success_ = other.success_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public UpdateClanResponse Clone() {
      return new UpdateClanResponse(this);
    }

    /// <summary>Field number for the "success" field.</summary>
    public const int SuccessFieldNumber = 1;
    private bool success_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Success {
      get { return success_; }
      set {
        success_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as UpdateClanResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(UpdateClanResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Success != other.Success) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // Hashes like CreateClanResponse: true gives 1 ^ 1 = 0.
      if (Success != false) hash ^= Success.GetHashCode();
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
      if (Success != false) {
        output.WriteRawTag(8);
        // Tag 8, field 1 as a varint. An empty payload reads as Success false.
        output.WriteBool(Success);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Success != false) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(UpdateClanResponse other) {
      if (other == null) {
        return;
      }
      // As in the other responses, a merge never turns a true Success back to false.
      if (other.Success != false) {
        Success = other.Success;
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
            Success = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Reads one custom field of a clan.
  /// </summary>
  public sealed class GetClanCustomFieldRequest : pb::IMessage<GetClanCustomFieldRequest> {
    private static readonly pb::MessageParser<GetClanCustomFieldRequest> _parser = new pb::MessageParser<GetClanCustomFieldRequest>(() => new GetClanCustomFieldRequest());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<GetClanCustomFieldRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 4 in ClansReflection's list.
      get { return global::Portal.Common.ClansReflection.Descriptor.MessageTypes[4]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetClanCustomFieldRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetClanCustomFieldRequest(GetClanCustomFieldRequest other) : this() {
      // Both fields are immutable strings, so the copy shares them.
      id_ = other.id_;
      key_ = other.key_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetClanCustomFieldRequest Clone() {
      return new GetClanCustomFieldRequest(this);
    }

    /// <summary>Field number for the "id" field.</summary>
    public const int IdFieldNumber = 1;
    private string id_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Id {
      get { return id_; }
      set {
        id_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "key" field.</summary>
    public const int KeyFieldNumber = 2;
    private string key_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Key {
      get { return key_; }
      set {
        key_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as GetClanCustomFieldRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(GetClanCustomFieldRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Id and Key must both match ordinally for the requests to be equal.
      if (Id != other.Id) return false;
      if (Key != other.Key) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (Id.Length != 0) hash ^= Id.GetHashCode();
      if (Key.Length != 0) hash ^= Key.GetHashCode();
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
      if (Id.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Id);
      }
      if (Key.Length != 0) {
        // Key is field 2, length-delimited: 2 << 3 | 2 = 18.
        output.WriteRawTag(18);
        output.WriteString(Key);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Id.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Id);
      }
      if (Key.Length != 0) {
        // Id "c1" and Key "k" give (1 + 1 + 2) + (1 + 1 + 1) = 7 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Key);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(GetClanCustomFieldRequest other) {
      if (other == null) {
        return;
      }
      if (other.Id.Length != 0) {
        Id = other.Id;
      }
      // An empty Key in other leaves this Key unchanged.
      if (other.Key.Length != 0) {
        Key = other.Key;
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
            Id = input.ReadString();
            break;
          }
          case 18: {
            // A second Key tag replaces the first; the keys are not combined.
            Key = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// The field's value (flagged null when unset) and its etag.
  /// </summary>
  public sealed class GetClanCustomFieldResponse : pb::IMessage<GetClanCustomFieldResponse> {
    private static readonly pb::MessageParser<GetClanCustomFieldResponse> _parser = new pb::MessageParser<GetClanCustomFieldResponse>(() => new GetClanCustomFieldResponse());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<GetClanCustomFieldResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 5 in ClansReflection's list.
      get { return global::Portal.Common.ClansReflection.Descriptor.MessageTypes[5]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetClanCustomFieldResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetClanCustomFieldResponse(GetClanCustomFieldResponse other) : this() {
      value_ = other.value_;
      valueIsNull_ = other.valueIsNull_;
      etag_ = other.etag_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public GetClanCustomFieldResponse Clone() {
      return new GetClanCustomFieldResponse(this);
    }

    /// <summary>Field number for the "value" field.</summary>
    public const int ValueFieldNumber = 1;
    /// <summary>
    /// Defaults to empty, and an empty Value is not written. A reader therefore relies on
    /// ValueIsNull to tell a null field from an empty one.
    /// </summary>
    private string value_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Value {
      get { return value_; }
      set {
        value_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "value_is_null" field.</summary>
    public const int ValueIsNullFieldNumber = 2;
    /// <summary>
    /// Field 2 as a varint, tag 16.
    /// </summary>
    private bool valueIsNull_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool ValueIsNull {
      get { return valueIsNull_; }
      set {
        valueIsNull_ = value;
      }
    }

    /// <summary>Field number for the "etag" field.</summary>
    public const int EtagFieldNumber = 3;
    /// <summary>
    /// Etag is an opaque string to this class: it is only copied, compared and serialized.
    /// </summary>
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
      return Equals(other as GetClanCustomFieldResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(GetClanCustomFieldResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Value != other.Value) return false;
      if (ValueIsNull != other.ValueIsNull) return false;
      if (Etag != other.Etag) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (Value.Length != 0) hash ^= Value.GetHashCode();
      // A true flag XORs in 1.
      if (ValueIsNull != false) hash ^= ValueIsNull.GetHashCode();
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
      if (Value.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Value);
      }
      if (ValueIsNull != false) {
        // Tag 16 = 2 << 3 | 0.
        output.WriteRawTag(16);
        output.WriteBool(ValueIsNull);
      }
      if (Etag.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(Etag);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Value.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Value);
      }
      if (ValueIsNull != false) {
        size += 1 + 1;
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
    public void MergeFrom(GetClanCustomFieldResponse other) {
      if (other == null) {
        return;
      }
      if (other.Value.Length != 0) {
        Value = other.Value;
      }
      // A false ValueIsNull in other cannot clear a true one here. Merging a response that has a
      // value into one flagged null keeps the flag set.
      if (other.ValueIsNull != false) {
        ValueIsNull = other.ValueIsNull;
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
          case 10: {
            Value = input.ReadString();
            break;
          }
          case 16: {
            // Any non-zero varint reads as true.
            ValueIsNull = input.ReadBool();
            break;
          }
          case 26: {
            Etag = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Writes one custom field of a clan if its etag is the stored one (or is empty).
  /// </summary>
  public sealed class UpdateClanCustomFieldRequest : pb::IMessage<UpdateClanCustomFieldRequest> {
    private static readonly pb::MessageParser<UpdateClanCustomFieldRequest> _parser = new pb::MessageParser<UpdateClanCustomFieldRequest>(() => new UpdateClanCustomFieldRequest());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<UpdateClanCustomFieldRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 6 in ClansReflection's list.
      get { return global::Portal.Common.ClansReflection.Descriptor.MessageTypes[6]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public UpdateClanCustomFieldRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public UpdateClanCustomFieldRequest(UpdateClanCustomFieldRequest other) : this() {
      // All four fields are strings, shared by reference in the copy.
      id_ = other.id_;
      key_ = other.key_;
      value_ = other.value_;
      etag_ = other.etag_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public UpdateClanCustomFieldRequest Clone() {
      return new UpdateClanCustomFieldRequest(this);
    }

    /// <summary>Field number for the "id" field.</summary>
    public const int IdFieldNumber = 1;
    private string id_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Id {
      get { return id_; }
      set {
        id_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "key" field.</summary>
    public const int KeyFieldNumber = 2;
    private string key_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Key {
      get { return key_; }
      set {
        key_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "value" field.</summary>
    public const int ValueFieldNumber = 3;
    /// <summary>
    /// This message has no value-is-null field, so Value can only be empty or hold text.
    /// </summary>
    private string value_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Value {
      get { return value_; }
      set {
        value_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "etag" field.</summary>
    public const int EtagFieldNumber = 4;
    /// <summary>
    /// Field 4, so its tag is 34.
    /// </summary>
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
      return Equals(other as UpdateClanCustomFieldRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(UpdateClanCustomFieldRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Id != other.Id) return false;
      if (Key != other.Key) return false;
      if (Value != other.Value) return false;
      // Etag takes part in equality like any other string, so requests differing only in etag are
      // not equal.
      if (Etag != other.Etag) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (Id.Length != 0) hash ^= Id.GetHashCode();
      if (Key.Length != 0) hash ^= Key.GetHashCode();
      if (Value.Length != 0) hash ^= Value.GetHashCode();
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
      if (Id.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Id);
      }
      if (Key.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Key);
      }
      if (Value.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(Value);
      }
      if (Etag.Length != 0) {
        // Etag: 4 << 3 | 2 = 34.
        output.WriteRawTag(34);
        output.WriteString(Etag);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Id.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Id);
      }
      if (Key.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Key);
      }
      if (Value.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Value);
      }
      if (Etag.Length != 0) {
        // Etag "e7" adds 1 + (1 + 2) = 4 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Etag);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(UpdateClanCustomFieldRequest other) {
      if (other == null) {
        return;
      }
      if (other.Id.Length != 0) {
        Id = other.Id;
      }
      if (other.Key.Length != 0) {
        Key = other.Key;
      }
      if (other.Value.Length != 0) {
        Value = other.Value;
      }
      // An empty Etag in other leaves the current one in place.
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
          case 10: {
            Id = input.ReadString();
            break;
          }
          case 18: {
            Key = input.ReadString();
            break;
          }
          case 26: {
            Value = input.ReadString();
            break;
          }
          case 34: {
            // Tag 34 is read as a string. The same field number with another wire type falls to
            // the default branch.
            Etag = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// The stored value after the write and its new etag.
  /// </summary>
  public sealed class UpdateClanCustomFieldResponse : pb::IMessage<UpdateClanCustomFieldResponse> {
    private static readonly pb::MessageParser<UpdateClanCustomFieldResponse> _parser = new pb::MessageParser<UpdateClanCustomFieldResponse>(() => new UpdateClanCustomFieldResponse());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<UpdateClanCustomFieldResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 7, the last message in ClansReflection's list.
      get { return global::Portal.Common.ClansReflection.Descriptor.MessageTypes[7]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public UpdateClanCustomFieldResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public UpdateClanCustomFieldResponse(UpdateClanCustomFieldResponse other) : this() {
      // Copies the value, the null flag and the etag, then clones the unknown fields.
      value_ = other.value_;
      valueIsNull_ = other.valueIsNull_;
      etag_ = other.etag_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public UpdateClanCustomFieldResponse Clone() {
      return new UpdateClanCustomFieldResponse(this);
    }

    /// <summary>Field number for the "value" field.</summary>
    public const int ValueFieldNumber = 1;
    private string value_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Value {
      get { return value_; }
      set {
        value_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "value_is_null" field.</summary>
    public const int ValueIsNullFieldNumber = 2;
    /// <summary>
    /// Field 2, a varint with tag 16, as in GetClanCustomFieldResponse.
    /// </summary>
    private bool valueIsNull_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool ValueIsNull {
      get { return valueIsNull_; }
      set {
        valueIsNull_ = value;
      }
    }

    /// <summary>Field number for the "etag" field.</summary>
    public const int EtagFieldNumber = 3;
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
      return Equals(other as UpdateClanCustomFieldResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(UpdateClanCustomFieldResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Value != other.Value) return false;
      if (ValueIsNull != other.ValueIsNull) return false;
      if (Etag != other.Etag) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (Value.Length != 0) hash ^= Value.GetHashCode();
      if (ValueIsNull != false) hash ^= ValueIsNull.GetHashCode();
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
      if (Value.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Value);
      }
      if (ValueIsNull != false) {
        output.WriteRawTag(16);
        // Same wire layout as GetClanCustomFieldResponse, tags 10, 16 and 26, so the same bytes
        // parse as either type.
        output.WriteBool(ValueIsNull);
      }
      if (Etag.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(Etag);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Value.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Value);
      }
      if (ValueIsNull != false) {
        size += 1 + 1;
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
    public void MergeFrom(UpdateClanCustomFieldResponse other) {
      if (other == null) {
        return;
      }
      if (other.Value.Length != 0) {
        Value = other.Value;
      }
      if (other.ValueIsNull != false) {
        ValueIsNull = other.ValueIsNull;
      }
      if (other.Etag.Length != 0) {
        Etag = other.Etag;
      }
      // The unknown fields of both sides are combined.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // Parsing ends when ReadTag returns 0, and fields are accepted in any order, not only the
      // order WriteTo uses.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            Value = input.ReadString();
            break;
          }
          case 16: {
            ValueIsNull = input.ReadBool();
            break;
          }
          case 26: {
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
