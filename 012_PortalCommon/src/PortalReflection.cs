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
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The descriptor of Portal.proto is built with the descriptor types of Google.Protobuf and
    /// serialized, then read back as generated code does.
    /// </summary>
    static PortalReflection() {
      var file = new pbr::FileDescriptorProto {
        Name = "Portal.proto",
        Package = "Portal.Common",
        Syntax = "proto3",
      };
      file.MessageType.Add(new pbr::DescriptorProto { Name = "LocalProfile" });
      descriptor = pbr::FileDescriptor.FromGeneratedCode(pb::MessageExtensions.ToByteArray(file),
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.LocalProfile), global::Portal.Common.LocalProfile.Parser, new string[] { }, null, null, null)
            }));
    }
    #endregion

  }
}
#endregion Designer generated code
