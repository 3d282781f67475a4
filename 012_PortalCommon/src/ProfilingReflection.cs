/*
 * Builds the protobuf file descriptor for Profiling.proto once, in the static constructor, and
 * exposes it through Descriptor. The descriptor proto is assembled in memory and serialized. It is
 * then handed to FileDescriptor.FromGeneratedCode with the Portal.proto descriptor it depends on
 * and with the CLR type and parser of each of its four messages. The MessageType entries and the
 * GeneratedClrTypeInfo array are paired by position, so adding, removing or reordering a message
 * means changing both lists the same way.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Portal.Common {

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class ProfilingReflection {
    #region Descriptor
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Set only by the static constructor; C# runs that constructor before Descriptor is first
    /// read, so a reader never sees it unassigned.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The descriptor of Profiling.proto is built with the descriptor types of Google.Protobuf and
    /// serialized, then read back as generated code does. Portal.proto is a dependency because
    /// TestProfileRequest.local_profile refers to LocalProfile; the order of the message entries
    /// must match MessageTypes[0..3] used by the messages.
    /// </summary>
    static ProfilingReflection() {
      var file = new pbr::FileDescriptorProto {
        Name = "Profiling.proto",
        Package = "Portal.Common",
        Syntax = "proto3",
      };
      // Protobuf resolves a dependency by file name, so this must equal the Name of the file
      // PortalReflection.Descriptor describes.
      file.Dependency.Add("Portal.proto");
      file.MessageType.Add(new pbr::DescriptorProto { Name = "EchoRequest" });
      file.MessageType.Add(new pbr::DescriptorProto { Name = "EchoResponse" });
      var testProfileRequest = new pbr::DescriptorProto { Name = "TestProfileRequest" };
      testProfileRequest.Field.Add(new pbr::FieldDescriptorProto {
        // The leading dot in TypeName makes the name fully qualified, so it is resolved from the
        // root package and not relative to Portal.Common.
        Name = "local_profile",
        Number = 1,
        Label = pbr::FieldDescriptorProto.Types.Label.Optional,
        Type = pbr::FieldDescriptorProto.Types.Type.Message,
        TypeName = ".Portal.Common.LocalProfile",
      });
      file.MessageType.Add(testProfileRequest);
      file.MessageType.Add(new pbr::DescriptorProto { Name = "TestProfileResponse" });

      // Both methods take and return one message each, named by fully qualified names that must
      // match messages declared above.
      var service = new pbr::ServiceDescriptorProto { Name = "Profiling" };
      service.Method.Add(new pbr::MethodDescriptorProto { Name = "Echo", InputType = ".Portal.Common.EchoRequest", OutputType = ".Portal.Common.EchoResponse" });
      service.Method.Add(new pbr::MethodDescriptorProto { Name = "TestProfile", InputType = ".Portal.Common.TestProfileRequest", OutputType = ".Portal.Common.TestProfileResponse" });
      file.Service.Add(service);

      // The null first argument means the file declares no top-level enums. In each message entry,
      // the names array lists the C# property for each field in field order; "LocalProfile" stands
      // for local_profile. The trailing nulls mean no oneofs, nested enums or nested types.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(pb::MessageExtensions.ToByteArray(file),
          new pbr::FileDescriptor[] { global::Portal.Common.PortalReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.EchoRequest), global::Portal.Common.EchoRequest.Parser, new string[] { }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.EchoResponse), global::Portal.Common.EchoResponse.Parser, new string[] { }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.TestProfileRequest), global::Portal.Common.TestProfileRequest.Parser, new[]{ "LocalProfile" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.TestProfileResponse), global::Portal.Common.TestProfileResponse.Parser, new string[] { }, null, null, null)
            }));
    }
    #endregion

  }
}
#endregion Designer generated code
