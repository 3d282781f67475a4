/*
 * Builds the protobuf file descriptor for the market messages once, when the class is first used,
 * and exposes it through Descriptor. The static constructor describes two enums, five messages and
 * one service as descriptor protos, using the Field helper for each field. It then serializes that
 * description and hands the bytes to FileDescriptor.FromGeneratedCode together with the CLR enum
 * types, message types, parsers and property names. Those CLR types must appear in the same order
 * as the declarations here. PortalReflection lists this descriptor as a dependency, so this class
 * must be ready before Portal.proto can be built.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Portal.Common {

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class MarketReflection {
    #region Descriptor
    /// <summary>
    /// Reading this property runs the static constructor first, so callers always get the finished
    /// descriptor rather than an unset field.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The descriptor of Market.proto is built with the descriptor types of Google.Protobuf and
    /// serialized, then read back as generated code does. The order of the message entries must
    /// match MessageTypes[0..4] used by the messages, and the enums are those of Market.cs.
    /// </summary>
    static MarketReflection() {
      // The name "Market.proto" is the key that PortalReflection's Dependency entry refers to, so
      // renaming it here breaks building the Portal descriptor.
      var file = new pbr::FileDescriptorProto {
        Name = "Market.proto",
        Package = "Portal.Common",
        Syntax = "proto3",
      };
      // Enum numbers are what goes on the wire; proto3 requires the first value to be 0, and that
      // value is the default for an unset field.
      var marketOperationTypeEnum = new pbr::EnumDescriptorProto { Name = "MarketOperationType" };
      marketOperationTypeEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "ADD_OFFER", Number = 0 });
      marketOperationTypeEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "REMOVE_OFFER", Number = 1 });
      marketOperationTypeEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "BUY_OFFER", Number = 2 });
      marketOperationTypeEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "COLLECT_OFFER", Number = 3 });
      marketOperationTypeEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "ADVERTISE_OFFER", Number = 4 });
      marketOperationTypeEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "BUY_SLOT", Number = 5 });
      file.EnumType.Add(marketOperationTypeEnum);
      var marketResultEnum = new pbr::EnumDescriptorProto { Name = "MarketResult" };
      marketResultEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "OK", Number = 0 });
      marketResultEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "ALREADY_SOLD", Number = 1 });
      marketResultEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "INVALID_OPERATION", Number = 2 });
      file.EnumType.Add(marketResultEnum);
      // Field numbers are the wire tags, so changing them makes previously serialized
      // MarketOperation data decode into the wrong fields.
      var marketOperation = new pbr::DescriptorProto { Name = "MarketOperation" };
      marketOperation.Field.Add(Field("slot_index", 1, pbr::FieldDescriptorProto.Types.Type.Int32));
      // A type name with a leading dot is fully qualified and is resolved against this file's
      // types when FromGeneratedCode cross-links; a misspelled name makes descriptor building
      // throw.
      marketOperation.Field.Add(Field("add_offer", 2, pbr::FieldDescriptorProto.Types.Type.Message, ".Portal.Common.AddOffer"));
      marketOperation.Field.Add(Field("id", 3, pbr::FieldDescriptorProto.Types.Type.Int32));
      marketOperation.Field.Add(Field("type", 4, pbr::FieldDescriptorProto.Types.Type.Enum, ".Portal.Common.MarketOperationType"));
      marketOperation.Field.Add(Field("buy_offer", 5, pbr::FieldDescriptorProto.Types.Type.Message, ".Portal.Common.BuyOffer"));
      file.MessageType.Add(marketOperation);
      var addOffer = new pbr::DescriptorProto { Name = "AddOffer" };
      addOffer.Field.Add(Field("id", 1, pbr::FieldDescriptorProto.Types.Type.String));
      addOffer.Field.Add(Field("token_id", 2, pbr::FieldDescriptorProto.Types.Type.String));
      addOffer.Field.Add(Field("quantity", 3, pbr::FieldDescriptorProto.Types.Type.Int32));
      addOffer.Field.Add(Field("price", 4, pbr::FieldDescriptorProto.Types.Type.Int32));
      addOffer.Field.Add(Field("advertise", 5, pbr::FieldDescriptorProto.Types.Type.Bool));
      file.MessageType.Add(addOffer);
      var buyOffer = new pbr::DescriptorProto { Name = "BuyOffer" };
      buyOffer.Field.Add(Field("npc_buy", 1, pbr::FieldDescriptorProto.Types.Type.Bool));
      file.MessageType.Add(buyOffer);
      var processMarketRequest = new pbr::DescriptorProto { Name = "ProcessMarketRequest" };
      processMarketRequest.Field.Add(Field("credential", 1, pbr::FieldDescriptorProto.Types.Type.String));
      processMarketRequest.Field.Add(Field("request_id", 2, pbr::FieldDescriptorProto.Types.Type.String));
      // The last argument, true, gives the field a Repeated label, so operations holds a list of
      // MarketOperation rather than a single one.
      processMarketRequest.Field.Add(Field("operations", 3, pbr::FieldDescriptorProto.Types.Type.Message, ".Portal.Common.MarketOperation", true));
      file.MessageType.Add(processMarketRequest);
      var processMarketResponse = new pbr::DescriptorProto { Name = "ProcessMarketResponse" };
      processMarketResponse.Field.Add(Field("result", 1, pbr::FieldDescriptorProto.Types.Type.Enum, ".Portal.Common.MarketResult"));
      processMarketResponse.Field.Add(Field("last_operation_id", 2, pbr::FieldDescriptorProto.Types.Type.Int32));
      file.MessageType.Add(processMarketResponse);

      // Only the service's method name and its input and output types are described; the CLR type
      // info below has no entry for services.
      var service = new pbr::ServiceDescriptorProto { Name = "Market" };
      service.Method.Add(new pbr::MethodDescriptorProto { Name = "BuyOffer", InputType = ".Portal.Common.ProcessMarketRequest", OutputType = ".Portal.Common.ProcessMarketResponse" });
      file.Service.Add(service);

      // Enum CLR types are paired with EnumType entries by position, as are message entries with
      // MessageType; each property-name array must follow its message's field order, e.g.
      // SlotIndex, AddOffer, Id, Type, BuyOffer for slot_index, add_offer, id, type, buy_offer.
      // The dependency array is empty because this file imports nothing.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(pb::MessageExtensions.ToByteArray(file),
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] { typeof(global::Portal.Common.MarketOperationType), typeof(global::Portal.Common.MarketResult) }, new pbr::GeneratedClrTypeInfo[] {
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.MarketOperation), global::Portal.Common.MarketOperation.Parser, new[]{ "SlotIndex", "AddOffer", "Id", "Type", "BuyOffer" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.AddOffer), global::Portal.Common.AddOffer.Parser, new[]{ "Id", "TokenId", "Quantity", "Price", "Advertise" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.BuyOffer), global::Portal.Common.BuyOffer.Parser, new[]{ "NpcBuy" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.ProcessMarketRequest), global::Portal.Common.ProcessMarketRequest.Parser, new[]{ "Credential", "RequestId", "Operations" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.ProcessMarketResponse), global::Portal.Common.ProcessMarketResponse.Parser, new[]{ "Result", "LastOperationId" }, null, null, null)
            }));
    }

    /// <summary>
    /// For example, Field("slot_index", 1, Int32) yields an Optional-labelled int32 field numbered
    /// 1 with no type name, and Optional is how proto3 marks a plain singular field.
    /// </summary>
    static pbr::FieldDescriptorProto Field(string name, int number, pbr::FieldDescriptorProto.Types.Type type, string typeName = null, bool repeated = false) {
      var field = new pbr::FieldDescriptorProto {
        Name = name,
        Number = number,
        Label = repeated ? pbr::FieldDescriptorProto.Types.Label.Repeated : pbr::FieldDescriptorProto.Types.Label.Optional,
        Type = type,
      };
      // Only message and enum fields pass a typeName; scalar fields leave TypeName unset, since
      // they need no reference to resolve.
      if (typeName != null) {
        field.TypeName = typeName;
      }
      return field;
    }
    #endregion

  }
}
#endregion Designer generated code
