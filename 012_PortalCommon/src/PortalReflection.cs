/*
 * Builds the protobuf file descriptor for the profile messages LocalProfile and OnlineProfile. It
 * does this once, in the static constructor, and exposes the result through Descriptor. The proto
 * is described in code, serialized, and passed to FileDescriptor.FromGeneratedCode with the CLR
 * types and property names. It depends on MarketReflection's descriptor, because LocalProfile
 * refers to ProcessMarketRequest.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Portal.Common {

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class PortalReflection {
    #region Descriptor
    /// <summary>
    /// Reading this property runs the static constructor, which in turn runs MarketReflection's
    /// constructor, so both descriptors are complete on return.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The descriptor of Portal.proto is built with the descriptor types of Google.Protobuf and
    /// serialized, then read back as generated code does. Market.proto is a dependency because
    /// LocalProfile.market_operations refers to ProcessMarketRequest; the order of the message entries
    /// must match MessageTypes[0..1] used by the messages.
    /// </summary>
    static PortalReflection() {
      var file = new pbr::FileDescriptorProto {
        Name = "Portal.proto",
        Package = "Portal.Common",
        Syntax = "proto3",
      };
      // This string must equal MarketReflection's file Name, and the descriptor array passed at
      // descriptor creation supplies that file in the same position.
      file.Dependency.Add("Market.proto");
      var localProfile = new pbr::DescriptorProto { Name = "LocalProfile" };
      // OnlineProfile is declared further down; this still resolves, because type names are linked
      // only after every message in the file is known.
      localProfile.Field.Add(Field("online_profile", 1, pbr::FieldDescriptorProto.Types.Type.Message, ".Portal.Common.OnlineProfile"));
      localProfile.Field.Add(Field("client_version", 2, pbr::FieldDescriptorProto.Types.Type.String));
      // This name is not declared here, so it resolves only through the Market.proto dependency.
      localProfile.Field.Add(Field("market_operations", 3, pbr::FieldDescriptorProto.Types.Type.Message, ".Portal.Common.ProcessMarketRequest"));
      file.MessageType.Add(localProfile);
      var onlineProfile = new pbr::DescriptorProto { Name = "OnlineProfile" };
      onlineProfile.Field.Add(Field("data", 1, pbr::FieldDescriptorProto.Types.Type.Bytes));
      onlineProfile.Field.Add(Field("etag", 2, pbr::FieldDescriptorProto.Types.Type.String));
      file.MessageType.Add(onlineProfile);

      // The enum argument is null because this file declares no enums; the two message entries
      // must stay in MessageType order.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(pb::MessageExtensions.ToByteArray(file),
          new pbr::FileDescriptor[] { global::Portal.Common.MarketReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.LocalProfile), global::Portal.Common.LocalProfile.Parser, new[]{ "OnlineProfile", "ClientVersion", "MarketOperations" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.OnlineProfile), global::Portal.Common.OnlineProfile.Parser, new[]{ "Data", "Etag" }, null, null, null)
            }));
    }

    /// <summary>
    /// Private copy of MarketReflection's helper; e.g. Field("data", 1, Bytes) gives an Optional
    /// bytes field numbered 1 with no type name.
    /// </summary>
    static pbr::FieldDescriptorProto Field(string name, int number, pbr::FieldDescriptorProto.Types.Type type, string typeName = null, bool repeated = false) {
      var field = new pbr::FieldDescriptorProto {
        Name = name,
        Number = number,
        Label = repeated ? pbr::FieldDescriptorProto.Types.Label.Repeated : pbr::FieldDescriptorProto.Types.Label.Optional,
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
