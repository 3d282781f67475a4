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
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The descriptor of Market.proto is built with the descriptor types of Google.Protobuf and
    /// serialized, then read back as generated code does. The order of the message entries must
    /// match MessageTypes[0..1] used by the messages.
    /// </summary>
    static MarketReflection() {
      var file = new pbr::FileDescriptorProto {
        Name = "Market.proto",
        Package = "Portal.Common",
        Syntax = "proto3",
      };
      var marketOperation = new pbr::DescriptorProto { Name = "MarketOperation" };
      marketOperation.Field.Add(Field("slot_index", 1, pbr::FieldDescriptorProto.Types.Type.Int32));
      marketOperation.Field.Add(Field("add_offer", 2, pbr::FieldDescriptorProto.Types.Type.Message, ".Portal.Common.AddOffer"));
      file.MessageType.Add(marketOperation);
      var addOffer = new pbr::DescriptorProto { Name = "AddOffer" };
      addOffer.Field.Add(Field("id", 1, pbr::FieldDescriptorProto.Types.Type.String));
      addOffer.Field.Add(Field("token_id", 2, pbr::FieldDescriptorProto.Types.Type.String));
      addOffer.Field.Add(Field("quantity", 3, pbr::FieldDescriptorProto.Types.Type.Int32));
      addOffer.Field.Add(Field("price", 4, pbr::FieldDescriptorProto.Types.Type.Int32));
      addOffer.Field.Add(Field("advertise", 5, pbr::FieldDescriptorProto.Types.Type.Bool));
      file.MessageType.Add(addOffer);

      descriptor = pbr::FileDescriptor.FromGeneratedCode(pb::MessageExtensions.ToByteArray(file),
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.MarketOperation), global::Portal.Common.MarketOperation.Parser, new[]{ "SlotIndex", "AddOffer" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.AddOffer), global::Portal.Common.AddOffer.Parser, new[]{ "Id", "TokenId", "Quantity", "Price", "Advertise" }, null, null, null)
            }));
    }

    static pbr::FieldDescriptorProto Field(string name, int number, pbr::FieldDescriptorProto.Types.Type type, string typeName = null) {
      var field = new pbr::FieldDescriptorProto {
        Name = name,
        Number = number,
        Label = pbr::FieldDescriptorProto.Types.Label.Optional,
        Type = type,
      };
      if (typeName != null) {
        field.TypeName = typeName;
      }
      return field;
    }
    #endregion

  }
}
#endregion Designer generated code
