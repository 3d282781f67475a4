/*
 * Builds the descriptor of Rpc.proto once, when the class is first used. It holds a StatusCode
 * enum and two messages: WrappedRequest (method name, payload bytes, string metadata map) and
 * WrappedResponse (status, detail text, payload bytes). The proto is assembled in code,
 * serialized, and read back by FileDescriptor.FromGeneratedCode, which binds each descriptor to
 * its CLR type, parser and property names; Descriptor then returns the result.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Ixtarex.Rpc.Core {

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class RpcReflection {
    #region Descriptor
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only in the static constructor, which the runtime runs before Descriptor can be
    /// read, so readers never see it unset.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The descriptor of Rpc.proto is built with the descriptor types of Google.Protobuf and
    /// serialized, then read back as generated code does. The order of the message entries must
    /// match the order of MessageTypes used by the messages below.
    /// </summary>
    static RpcReflection() {
      var file = new pbr::FileDescriptorProto {
        Name = "Rpc.proto",
        Package = "Ixtarex.Rpc.Core",
        Syntax = "proto3",
      };
      var statusCode = new pbr::EnumDescriptorProto { Name = "StatusCode" };
      // Proto3 requires the first enum value to be zero, so OK comes first; the later numbers need
      // not be consecutive.
      statusCode.Value.Add(new pbr::EnumValueDescriptorProto { Name = "OK", Number = 0 });
      statusCode.Value.Add(new pbr::EnumValueDescriptorProto { Name = "DEADLINE_EXCEEDED", Number = 4 });
      statusCode.Value.Add(new pbr::EnumValueDescriptorProto { Name = "INTERNAL", Number = 13 });
      statusCode.Value.Add(new pbr::EnumValueDescriptorProto { Name = "UNAVAILABLE", Number = 14 });
      statusCode.Value.Add(new pbr::EnumValueDescriptorProto { Name = "UNAUTHENTICATED", Number = 16 });
      file.EnumType.Add(statusCode);

      // MapEntry, the repeated label on metadata and key and value numbered 1 and 2 together make
      // metadata a map<string, string> field.
      var metadataEntry = new pbr::DescriptorProto { Name = "MetadataEntry", Options = new pbr::MessageOptions { MapEntry = true } };
      metadataEntry.Field.Add(Field("key", 1, pbr::FieldDescriptorProto.Types.Type.String));
      metadataEntry.Field.Add(Field("value", 2, pbr::FieldDescriptorProto.Types.Type.String));
      var wrappedRequest = new pbr::DescriptorProto { Name = "WrappedRequest" };
      wrappedRequest.Field.Add(Field("method", 1, pbr::FieldDescriptorProto.Types.Type.String));
      wrappedRequest.Field.Add(Field("payload", 2, pbr::FieldDescriptorProto.Types.Type.Bytes));
      // The type name is fully qualified, with a leading dot, package, message and nested name,
      // and must match the names above for the reference to resolve.
      var metadata = Field("metadata", 3, pbr::FieldDescriptorProto.Types.Type.Message, ".Ixtarex.Rpc.Core.WrappedRequest.MetadataEntry");
      metadata.Label = pbr::FieldDescriptorProto.Types.Label.Repeated;
      wrappedRequest.Field.Add(metadata);
      wrappedRequest.NestedType.Add(metadataEntry);
      file.MessageType.Add(wrappedRequest);

      var wrappedResponse = new pbr::DescriptorProto { Name = "WrappedResponse" };
      wrappedResponse.Field.Add(Field("status", 1, pbr::FieldDescriptorProto.Types.Type.Enum, ".Ixtarex.Rpc.Core.StatusCode"));
      wrappedResponse.Field.Add(Field("status_detail", 2, pbr::FieldDescriptorProto.Types.Type.String));
      wrappedResponse.Field.Add(Field("payload", 3, pbr::FieldDescriptorProto.Types.Type.Bytes));
      file.MessageType.Add(wrappedResponse);

      // The lists are positional: enum types, messages (WrappedRequest, then WrappedResponse) and
      // property names follow the order they were added above; the single null stands for the
      // nested MetadataEntry, which has no CLR type.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(pb::MessageExtensions.ToByteArray(file),
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Ixtarex.Rpc.Core.StatusCode), }, new pbr::GeneratedClrTypeInfo[] {
              new pbr::GeneratedClrTypeInfo(typeof(global::Ixtarex.Rpc.Core.WrappedRequest), global::Ixtarex.Rpc.Core.WrappedRequest.Parser, new[]{ "Method", "Payload", "Metadata" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
              new pbr::GeneratedClrTypeInfo(typeof(global::Ixtarex.Rpc.Core.WrappedResponse), global::Ixtarex.Rpc.Core.WrappedResponse.Parser, new[]{ "Status", "StatusDetail", "Payload" }, null, null, null)
            }));
    }

    /// <summary>
    /// Labels every field Optional, the proto3 singular label; metadata is switched to Repeated by
    /// its caller.
    /// </summary>
    static pbr::FieldDescriptorProto Field(string name, int number, pbr::FieldDescriptorProto.Types.Type type, string typeName = null) {
      var field = new pbr::FieldDescriptorProto {
        Name = name,
        Number = number,
        Label = pbr::FieldDescriptorProto.Types.Label.Optional,
        Type = type,
      };
      // Google.Protobuf string setters reject null, so TypeName is set only when an enum or
      // message field passes one.
      if (typeName != null) {
        field.TypeName = typeName;
      }
      return field;
    }
    #endregion

  }
}
#endregion Designer generated code
