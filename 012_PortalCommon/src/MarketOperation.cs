/*
 * Protobuf messages for market traffic. MarketOperation holds a slot index, an id, a
 * MarketOperationType and optional AddOffer and BuyOffer payloads. ProcessMarketRequest wraps a
 * credential string, a request id and a repeated list of operations, and ProcessMarketResponse
 * carries a MarketResult and a last operation id. Every class follows the same cycle: the parser
 * builds an empty instance, MergeFrom(CodedInputStream) fills it tag by tag, WriteTo emits only
 * fields that differ from their defaults, and CalculateSize must count exactly the bytes WriteTo
 * emits. Unrecognised tags are kept in an unknown-field set and written back after the known
 * fields. Descriptors come from MarketReflection at indexes 0 to 4.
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
  /// One market request on a slot of a player's market, numbered by Id in the order the
  /// player made them; AddOffer or BuyOffer carries what the Type needs.
  /// </summary>
  public sealed class MarketOperation : pb::IMessage<MarketOperation> {
    /// <summary>
    /// Static parser reused for every parse of this type. ProcessMarketRequest also hands it to its
    /// repeated-field codec to read each operation.
    /// </summary>
    private static readonly pb::MessageParser<MarketOperation> _parser = new pb::MessageParser<MarketOperation>(() => new MarketOperation());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<MarketOperation> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 of MarketReflection's message list; the other four messages here follow at indexes
      // 1 to 4.
      get { return global::Portal.Common.MarketReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public MarketOperation() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public MarketOperation(MarketOperation other) : this() {
      // Scalars and the enum copy by value. The two payload messages are cloned, so editing the
      // copy's AddOffer or BuyOffer leaves the source unchanged, and a missing payload stays null.
      slotIndex_ = other.slotIndex_;
      addOffer_ = other.addOffer_ != null ? other.addOffer_.Clone() : null;
      id_ = other.id_;
      type_ = other.type_;
      buyOffer_ = other.buyOffer_ != null ? other.buyOffer_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public MarketOperation Clone() {
      return new MarketOperation(this);
    }

    /// <summary>Field number for the "slot_index" field.</summary>
    public const int SlotIndexFieldNumber = 1;
    /// <summary>
    /// Zero is the default and is not written, so slot 0 and an unset slot look the same on the
    /// wire.
    /// </summary>
    private int slotIndex_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int SlotIndex {
      get { return slotIndex_; }
      set {
        slotIndex_ = value;
      }
    }

    /// <summary>Field number for the "add_offer" field.</summary>
    public const int AddOfferFieldNumber = 2;
    /// <summary>
    /// AddOffer and BuyOffer are separate fields that the class never checks against Type, so both,
    /// one or neither may be set on any operation.
    /// </summary>
    private global::Portal.Common.AddOffer addOffer_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.AddOffer AddOffer {
      get { return addOffer_; }
      set {
        addOffer_ = value;
      }
    }

    /// <summary>Field number for the "id" field.</summary>
    public const int IdFieldNumber = 3;
    /// <summary>
    /// Like SlotIndex, an Id of 0 is never written and reads back as 0.
    /// </summary>
    private int id_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int Id {
      get { return id_; }
      set {
        id_ = value;
      }
    }

    /// <summary>Field number for the "type" field.</summary>
    public const int TypeFieldNumber = 4;
    /// <summary>
    /// AddOffer is both the initial value and the one WriteTo leaves out. An operation of that type
    /// therefore carries no field 4, and a reader gets the type only through this default.
    /// </summary>
    private global::Portal.Common.MarketOperationType type_ = global::Portal.Common.MarketOperationType.AddOffer;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.MarketOperationType Type {
      get { return type_; }
      set {
        type_ = value;
      }
    }

    /// <summary>Field number for the "buy_offer" field.</summary>
    public const int BuyOfferFieldNumber = 5;
    /// <summary>
    /// Null until set or read, and written only when non-null.
    /// </summary>
    private global::Portal.Common.BuyOffer buyOffer_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.BuyOffer BuyOffer {
      get { return buyOffer_; }
      set {
        buyOffer_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as MarketOperation);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(MarketOperation other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared in declaration order, and the first difference returns false. Nested
      // payloads go through object.Equals, which treats two nulls as equal.
      if (SlotIndex != other.SlotIndex) return false;
      if (!object.Equals(AddOffer, other.AddOffer)) return false;
      if (Id != other.Id) return false;
      if (Type != other.Type) return false;
      if (!object.Equals(BuyOffer, other.BuyOffer)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // Each check skips the default value, so an unset field and one set to its default hash the
      // same, as Equals requires.
      if (SlotIndex != 0) hash ^= SlotIndex.GetHashCode();
      if (addOffer_ != null) hash ^= AddOffer.GetHashCode();
      if (Id != 0) hash ^= Id.GetHashCode();
      if (Type != global::Portal.Common.MarketOperationType.AddOffer) hash ^= Type.GetHashCode();
      if (buyOffer_ != null) hash ^= BuyOffer.GetHashCode();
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
      if (SlotIndex != 0) {
        // Tag 8 is field 1 with wire type 0, a varint (1 << 3 | 0 = 8).
        output.WriteRawTag(8);
        output.WriteInt32(SlotIndex);
      }
      if (addOffer_ != null) {
        // Tag 18 is field 2, length-delimited (2 << 3 | 2 = 18).
        output.WriteRawTag(18);
        output.WriteMessage(AddOffer);
      }
      if (Id != 0) {
        // Tag 24 is field 3 as a varint (3 << 3 = 24).
        output.WriteRawTag(24);
        output.WriteInt32(Id);
      }
      if (Type != global::Portal.Common.MarketOperationType.AddOffer) {
        // Tag 32 is field 4 as a varint. The enum goes out as its integer value, so any int cast
        // into MarketOperationType is sent unchanged.
        output.WriteRawTag(32);
        output.WriteEnum((int) Type);
      }
      if (buyOffer_ != null) {
        // Tag 42 is field 5, length-delimited (5 << 3 | 2 = 42).
        output.WriteRawTag(42);
        output.WriteMessage(BuyOffer);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (SlotIndex != 0) {
        // Each field costs a tag byte plus its varint. SlotIndex 5 costs 1 + 1 = 2 bytes, 200
        // costs 1 + 2 = 3, and a negative value costs 1 + 10 = 11, because int32 varints are
        // sign-extended to 64 bits.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SlotIndex);
      }
      if (addOffer_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AddOffer);
      }
      if (Id != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Id);
      }
      if (Type != global::Portal.Common.MarketOperationType.AddOffer) {
        // Enum values follow the same varint sizing as int32, so a negative enum number also costs
        // 10 bytes.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Type);
      }
      if (buyOffer_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(BuyOffer);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(MarketOperation other) {
      if (other == null) {
        return;
      }
      // Only non-default scalars overwrite. Merging in an operation whose Type is AddOffer
      // therefore never changes this operation's Type, and an Id of 0 never clears this Id.
      if (other.SlotIndex != 0) {
        SlotIndex = other.SlotIndex;
      }
      // Payloads merge into existing instances, with an empty one created first when this side has
      // none.
      if (other.addOffer_ != null) {
        if (addOffer_ == null) {
          AddOffer = new global::Portal.Common.AddOffer();
        }
        AddOffer.MergeFrom(other.AddOffer);
      }
      if (other.Id != 0) {
        Id = other.Id;
      }
      if (other.Type != global::Portal.Common.MarketOperationType.AddOffer) {
        Type = other.Type;
      }
      // BuyOffer follows the same create-then-merge rule as AddOffer.
      if (other.buyOffer_ != null) {
        if (buyOffer_ == null) {
          BuyOffer = new global::Portal.Common.BuyOffer();
        }
        BuyOffer.MergeFrom(other.BuyOffer);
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
            // If a scalar tag repeats, each occurrence overwrites the previous one, so the last
            // value in the stream wins.
            SlotIndex = input.ReadInt32();
            break;
          }
          case 18: {
            if (addOffer_ == null) {
              AddOffer = new global::Portal.Common.AddOffer();
            }
            input.ReadMessage(AddOffer);
            break;
          }
          case 24: {
            Id = input.ReadInt32();
            break;
          }
          case 32: {
            // Assigns the field directly from the int that ReadEnum returns. The cast keeps
            // numbers that MarketOperationType does not name instead of rejecting them.
            type_ = (global::Portal.Common.MarketOperationType) input.ReadEnum();
            break;
          }
          case 42: {
            // An AddOffer or BuyOffer that appears more than once merges into the instance read
            // first.
            if (buyOffer_ == null) {
              BuyOffer = new global::Portal.Common.BuyOffer();
            }
            input.ReadMessage(BuyOffer);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// The offer put up by an add-offer operation.
  /// </summary>
  public sealed class AddOffer : pb::IMessage<AddOffer> {
    private static readonly pb::MessageParser<AddOffer> _parser = new pb::MessageParser<AddOffer>(() => new AddOffer());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<AddOffer> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 of MarketReflection's message list.
      get { return global::Portal.Common.MarketReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public AddOffer() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public AddOffer(AddOffer other) : this() {
      // All five fields are strings, ints or a bool, so a plain field copy yields an independent
      // instance.
      id_ = other.id_;
      tokenId_ = other.tokenId_;
      quantity_ = other.quantity_;
      price_ = other.price_;
      advertise_ = other.advertise_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public AddOffer Clone() {
      return new AddOffer(this);
    }

    /// <summary>Field number for the "id" field.</summary>
    public const int IdFieldNumber = 1;
    /// <summary>
    /// Id and TokenId reject null through their setters. An empty value means unset and is not
    /// written.
    /// </summary>
    private string id_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Id {
      get { return id_; }
      set {
        id_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "token_id" field.</summary>
    public const int TokenIdFieldNumber = 2;
    private string tokenId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string TokenId {
      get { return tokenId_; }
      set {
        tokenId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "quantity" field.</summary>
    public const int QuantityFieldNumber = 3;
    /// <summary>
    /// Quantity and Price are plain int32 fields with no range check here. Zero is both the default
    /// and an unwritten value.
    /// </summary>
    private int quantity_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int Quantity {
      get { return quantity_; }
      set {
        quantity_ = value;
      }
    }

    /// <summary>Field number for the "price" field.</summary>
    public const int PriceFieldNumber = 4;
    private int price_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int Price {
      get { return price_; }
      set {
        price_ = value;
      }
    }

    /// <summary>Field number for the "advertise" field.</summary>
    public const int AdvertiseFieldNumber = 5;
    /// <summary>
    /// False is the default and is left out of the output.
    /// </summary>
    private bool advertise_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Advertise {
      get { return advertise_; }
      set {
        advertise_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as AddOffer);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(AddOffer other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Strings compare by content, so equal ids built separately still match.
      if (Id != other.Id) return false;
      if (TokenId != other.TokenId) return false;
      if (Quantity != other.Quantity) return false;
      if (Price != other.Price) return false;
      if (Advertise != other.Advertise) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (Id.Length != 0) hash ^= Id.GetHashCode();
      if (TokenId.Length != 0) hash ^= TokenId.GetHashCode();
      if (Quantity != 0) hash ^= Quantity.GetHashCode();
      if (Price != 0) hash ^= Price.GetHashCode();
      // Only a true Advertise affects the hash, matching WriteTo, which writes the field only when
      // it is true.
      if (Advertise != false) hash ^= Advertise.GetHashCode();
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
        // Tags 10 and 18 are fields 1 and 2 as length-delimited strings, 24 and 32 are fields 3
        // and 4 as varints, and 40 is field 5 as a varint bool.
        output.WriteRawTag(10);
        output.WriteString(Id);
      }
      if (TokenId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(TokenId);
      }
      if (Quantity != 0) {
        output.WriteRawTag(24);
        output.WriteInt32(Quantity);
      }
      if (Price != 0) {
        output.WriteRawTag(32);
        output.WriteInt32(Price);
      }
      if (Advertise != false) {
        output.WriteRawTag(40);
        output.WriteBool(Advertise);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Id.Length != 0) {
        // Example: Id "ab", Quantity 3 and Price 0 give (1 + 1 + 2) + (1 + 1) = 6 bytes, with
        // Price left out.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Id);
      }
      if (TokenId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(TokenId);
      }
      if (Quantity != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Quantity);
      }
      if (Price != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Price);
      }
      if (Advertise != false) {
        // A true bool is one tag byte plus a single varint byte, so this field always costs
        // exactly 2.
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(AddOffer other) {
      if (other == null) {
        return;
      }
      // Merging uses the same non-default rule, so a merge can raise Advertise to true but never
      // turn it back to false, and can never clear a string.
      if (other.Id.Length != 0) {
        Id = other.Id;
      }
      if (other.TokenId.Length != 0) {
        TokenId = other.TokenId;
      }
      if (other.Quantity != 0) {
        Quantity = other.Quantity;
      }
      if (other.Price != 0) {
        Price = other.Price;
      }
      if (other.Advertise != false) {
        Advertise = other.Advertise;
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
            TokenId = input.ReadString();
            break;
          }
          case 24: {
            // Negative Quantity or Price values are read back as they were written; nothing here
            // rejects them.
            Quantity = input.ReadInt32();
            break;
          }
          case 32: {
            Price = input.ReadInt32();
            break;
          }
          case 40: {
            Advertise = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// The details of a buy-offer operation; NpcBuy marks a buy made by a simulated buyer.
  /// </summary>
  public sealed class BuyOffer : pb::IMessage<BuyOffer> {
    private static readonly pb::MessageParser<BuyOffer> _parser = new pb::MessageParser<BuyOffer>(() => new BuyOffer());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<BuyOffer> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 2 of MarketReflection's message list.
      get { return global::Portal.Common.MarketReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public BuyOffer() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public BuyOffer(BuyOffer other) : this() {
      // A single bool plus the unknown set, so the copy is independent apart from that set.
      npcBuy_ = other.npcBuy_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public BuyOffer Clone() {
      return new BuyOffer(this);
    }

    /// <summary>Field number for the "npc_buy" field.</summary>
    public const int NpcBuyFieldNumber = 1;
    /// <summary>
    /// False is the default and is not written. A BuyOffer with NpcBuy false serialises to zero
    /// bytes but still counts as present in the enclosing MarketOperation, which writes tag 42 with
    /// length 0.
    /// </summary>
    private bool npcBuy_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool NpcBuy {
      get { return npcBuy_; }
      set {
        npcBuy_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as BuyOffer);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(BuyOffer other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Two BuyOffer instances are equal when their flags and unknown fields match.
      if (NpcBuy != other.NpcBuy) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (NpcBuy != false) hash ^= NpcBuy.GetHashCode();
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
      if (NpcBuy != false) {
        // Tag 8 is field 1 as a varint.
        output.WriteRawTag(8);
        output.WriteBool(NpcBuy);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (NpcBuy != false) {
        // Always 2 bytes: the tag plus the single byte of a true bool.
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(BuyOffer other) {
      if (other == null) {
        return;
      }
      // As with Advertise, a merge can set NpcBuy to true but not back to false.
      if (other.NpcBuy != false) {
        NpcBuy = other.NpcBuy;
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
            NpcBuy = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Market operations to apply on the market of the player named by Credential (empty
  /// for the caller's own); RequestId tells retries of one request apart.
  /// </summary>
  public sealed class ProcessMarketRequest : pb::IMessage<ProcessMarketRequest> {
    private static readonly pb::MessageParser<ProcessMarketRequest> _parser = new pb::MessageParser<ProcessMarketRequest>(() => new ProcessMarketRequest());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<ProcessMarketRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 3 of MarketReflection's message list.
      get { return global::Portal.Common.MarketReflection.Descriptor.MessageTypes[3]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ProcessMarketRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ProcessMarketRequest(ProcessMarketRequest other) : this() {
      // Strings are shared as references. The operations list is not shared: the copy gets the
      // list returned by operations_.Clone().
      credential_ = other.credential_;
      requestId_ = other.requestId_;
      operations_ = other.operations_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ProcessMarketRequest Clone() {
      return new ProcessMarketRequest(this);
    }

    /// <summary>Field number for the "credential" field.</summary>
    public const int CredentialFieldNumber = 1;
    /// <summary>
    /// Empty is the default and is not written; the setter rejects null.
    /// </summary>
    private string credential_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Credential {
      get { return credential_; }
      set {
        credential_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "request_id" field.</summary>
    public const int RequestIdFieldNumber = 2;
    /// <summary>
    /// Follows the same rules as Credential: never null, and empty means unset.
    /// </summary>
    private string requestId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string RequestId {
      get { return requestId_; }
      set {
        requestId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "operations" field.</summary>
    public const int OperationsFieldNumber = 3;
    /// <summary>
    /// The codec pairs tag 26 (field 3, length-delimited) with MarketOperation.Parser. WriteTo,
    /// CalculateSize and the parse loop all go through it, so its tag must agree with the case 26
    /// label and with OperationsFieldNumber.
    /// </summary>
    private static readonly pb::FieldCodec<global::Portal.Common.MarketOperation> _repeated_operations_codec
        = pb::FieldCodec.ForMessage(26, global::Portal.Common.MarketOperation.Parser);
    /// <summary>
    /// Readonly and exposed without a setter. Callers add, remove or clear operations on this list
    /// but cannot swap it for another.
    /// </summary>
    private readonly pbc::RepeatedField<global::Portal.Common.MarketOperation> operations_ = new pbc::RepeatedField<global::Portal.Common.MarketOperation>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public pbc::RepeatedField<global::Portal.Common.MarketOperation> Operations {
      get { return operations_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as ProcessMarketRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(ProcessMarketRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Credential != other.Credential) return false;
      if (RequestId != other.RequestId) return false;
      // RepeatedField equality compares elements one by one in order, so the same operations in a
      // different order make two requests unequal.
      if(!operations_.Equals(other.operations_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (Credential.Length != 0) hash ^= Credential.GetHashCode();
      if (RequestId.Length != 0) hash ^= RequestId.GetHashCode();
      // The list hash is always mixed in, even for an empty list, unlike the optional string
      // fields above.
      hash ^= operations_.GetHashCode();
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
        output.WriteRawTag(10);
        output.WriteString(Credential);
      }
      if (RequestId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(RequestId);
      }
      // Each operation is written as its own tag 26 record with a length prefix, in list order; an
      // empty list writes nothing.
      operations_.WriteTo(output, _repeated_operations_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Credential.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Credential);
      }
      if (RequestId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RequestId);
      }
      // Example: a single operation with only Id 1 set measures 2 bytes (tag 24, value 1), so the
      // list adds 1 tag + 1 length + 2 = 4 bytes.
      size += operations_.CalculateSize(_repeated_operations_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(ProcessMarketRequest other) {
      if (other == null) {
        return;
      }
      if (other.Credential.Length != 0) {
        Credential = other.Credential;
      }
      if (other.RequestId.Length != 0) {
        RequestId = other.RequestId;
      }
      // Operations are appended, not replaced. Merging a request with 3 operations into one with 2
      // leaves 5, this side's first.
      operations_.Add(other.operations_);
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
            Credential = input.ReadString();
            break;
          }
          case 18: {
            RequestId = input.ReadString();
            break;
          }
          case 26: {
            // AddEntriesFrom parses one MarketOperation per occurrence of tag 26 and appends it,
            // so parsing into an instance that already holds operations extends its list.
            operations_.AddEntriesFrom(input, _repeated_operations_codec);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// The outcome of market operations, with the id of the last operation applied.
  /// </summary>
  public sealed class ProcessMarketResponse : pb::IMessage<ProcessMarketResponse> {
    private static readonly pb::MessageParser<ProcessMarketResponse> _parser = new pb::MessageParser<ProcessMarketResponse>(() => new ProcessMarketResponse());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<ProcessMarketResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 4 of MarketReflection's message list.
      get { return global::Portal.Common.MarketReflection.Descriptor.MessageTypes[4]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ProcessMarketResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ProcessMarketResponse(ProcessMarketResponse other) : this() {
      result_ = other.result_;
      lastOperationId_ = other.lastOperationId_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ProcessMarketResponse Clone() {
      return new ProcessMarketResponse(this);
    }

    /// <summary>Field number for the "result" field.</summary>
    public const int ResultFieldNumber = 1;
    /// <summary>
    /// Ok is the initial value and the one left out of the output. A response with Result Ok and
    /// LastOperationId 0 therefore serialises to zero bytes.
    /// </summary>
    private global::Portal.Common.MarketResult result_ = global::Portal.Common.MarketResult.Ok;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Portal.Common.MarketResult Result {
      get { return result_; }
      set {
        result_ = value;
      }
    }

    /// <summary>Field number for the "last_operation_id" field.</summary>
    public const int LastOperationIdFieldNumber = 2;
    /// <summary>
    /// Zero is both the default and unwritten, so a reader gets 0 whether the sender set it or not.
    /// </summary>
    private int lastOperationId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int LastOperationId {
      get { return lastOperationId_; }
      set {
        lastOperationId_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as ProcessMarketResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(ProcessMarketResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Result != other.Result) return false;
      if (LastOperationId != other.LastOperationId) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // Hashing skips Ok and 0 for the same reason WriteTo does, keeping equal responses on equal
      // hashes.
      if (Result != global::Portal.Common.MarketResult.Ok) hash ^= Result.GetHashCode();
      if (LastOperationId != 0) hash ^= LastOperationId.GetHashCode();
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
      if (Result != global::Portal.Common.MarketResult.Ok) {
        // Tag 8 is field 1 as a varint enum; tag 16 below is field 2 as a varint (2 << 3 = 16).
        output.WriteRawTag(8);
        output.WriteEnum((int) Result);
      }
      if (LastOperationId != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(LastOperationId);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Result != global::Portal.Common.MarketResult.Ok) {
        // Example: Result left at Ok and LastOperationId 7 give 0 + (1 + 1) = 2 bytes.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Result);
      }
      if (LastOperationId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(LastOperationId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(ProcessMarketResponse other) {
      if (other == null) {
        return;
      }
      // Ok values in other are skipped, so a merge can never reset Result back to Ok.
      if (other.Result != global::Portal.Common.MarketResult.Ok) {
        Result = other.Result;
      }
      if (other.LastOperationId != 0) {
        LastOperationId = other.LastOperationId;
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
            // Writes the field directly from ReadEnum's int, keeping numbers that MarketResult
            // does not name.
            result_ = (global::Portal.Common.MarketResult) input.ReadEnum();
            break;
          }
          case 16: {
            LastOperationId = input.ReadInt32();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
