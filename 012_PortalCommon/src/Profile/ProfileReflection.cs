/*
 * Builds the protobuf file descriptor for Profile.proto. It assembles a FileDescriptorProto
 * holding two enums, ten messages and the Profile service, serializes it, and passes the bytes to
 * FileDescriptor.FromGeneratedCode. Along with the bytes go the four dependency descriptors and
 * the CLR types behind each enum and message. The static constructor does this once, and
 * Descriptor exposes the result, which ProfileMethods reads to find the service and its methods.
 * Field builds each field entry so that the message definitions stay one line per field.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Portal.Common {

  /// <summary>
  /// The debugger treats this class as non-user code and steps over it.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class ProfileReflection {
    #region Descriptor
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Set only in the static constructor. Any first access to ProfileReflection runs that
    /// constructor before Descriptor can return this value.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The descriptor of Profile.proto is built with the descriptor types of Google.Protobuf and
    /// serialized, then read back as generated code does. The order of the message entries must
    /// match MessageTypes[0..9] used by the messages, and the enums are those of Portal.cs.
    /// </summary>
    static ProfileReflection() {
      // Package supplies the prefix of every full name below. Each type reference is written as
      // ".Portal.Common.X", where the leading dot marks a fully qualified protobuf name.
      var file = new pbr::FileDescriptorProto {
        Name = "Profile.proto",
        Package = "Portal.Common",
        Syntax = "proto3",
      };
      // Dependencies are listed by file name. They must match, in the same order, the descriptor
      // array passed to FromGeneratedCode below: Portal, Market, Timestamp, then AntiCheat.
      file.Dependency.Add("Portal.proto");
      file.Dependency.Add("Market.proto");
      file.Dependency.Add("google/protobuf/timestamp.proto");
      // This name is taken from AntiCheatReflection's own descriptor, so reading it runs that
      // class's static initialization first.
      file.Dependency.Add(global::Portal.Common.AntiCheatReflection.Descriptor.Name);
      // Values start at 0 because proto3 requires a zero first value. A response whose result is
      // unset therefore reads as SetProfileResult_VALID.
      var setProfileResultEnum = new pbr::EnumDescriptorProto { Name = "SetProfileResult" };
      setProfileResultEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "SetProfileResult_VALID", Number = 0 });
      setProfileResultEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "SetProfileResult_ETAG_MISMATCH", Number = 1 });
      setProfileResultEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "SetProfileResult_RELOAD_REQUIRED", Number = 2 });
      file.EnumType.Add(setProfileResultEnum);
      var visitProfileResultEnum = new pbr::EnumDescriptorProto { Name = "VisitProfileResult" };
      visitProfileResultEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "VisitProfileResult_VALID", Number = 0 });
      visitProfileResultEnum.Value.Add(new pbr::EnumValueDescriptorProto { Name = "VisitProfileResult_INVALID", Number = 1 });
      file.EnumType.Add(visitProfileResultEnum);
      // Messages are added in the same order as the GeneratedClrTypeInfo entries below, which
      // FromGeneratedCode pairs with them by position. For example, GetProfileRequest is entry 0
      // and GetAccountInfoResponse is entry 9.
      var getProfileRequest = new pbr::DescriptorProto { Name = "GetProfileRequest" };
      file.MessageType.Add(getProfileRequest);
      var getProfileResponse = new pbr::DescriptorProto { Name = "GetProfileResponse" };
      getProfileResponse.Field.Add(Field("online_profile", 1, pbr::FieldDescriptorProto.Types.Type.Message, ".Portal.Common.OnlineProfile"));
      getProfileResponse.Field.Add(Field("server_time", 2, pbr::FieldDescriptorProto.Types.Type.Message, ".google.protobuf.Timestamp"));
      file.MessageType.Add(getProfileResponse);
      var setProfileRequest = new pbr::DescriptorProto { Name = "SetProfileRequest" };
      setProfileRequest.Field.Add(Field("local_profile", 1, pbr::FieldDescriptorProto.Types.Type.Message, ".Portal.Common.LocalProfile"));
      file.MessageType.Add(setProfileRequest);
      var setProfileResponse = new pbr::DescriptorProto { Name = "SetProfileResponse" };
      setProfileResponse.Field.Add(Field("result", 1, pbr::FieldDescriptorProto.Types.Type.Enum, ".Portal.Common.SetProfileResult"));
      setProfileResponse.Field.Add(Field("etag", 2, pbr::FieldDescriptorProto.Types.Type.String));
      setProfileResponse.Field.Add(Field("server_time", 3, pbr::FieldDescriptorProto.Types.Type.Message, ".google.protobuf.Timestamp"));
      setProfileResponse.Field.Add(Field("market_response", 4, pbr::FieldDescriptorProto.Types.Type.Message, ".Portal.Common.ProcessMarketResponse"));
      // The field's message type is whichever message sits at index 1 of the AntiCheat file,
      // chosen by position. Reordering the messages in that file changes the type of this field.
      setProfileResponse.Field.Add(Field("anti_cheat_response_list", 5, pbr::FieldDescriptorProto.Types.Type.Message, "." + global::Portal.Common.AntiCheatReflection.Descriptor.MessageTypes[1].FullName));
      file.MessageType.Add(setProfileResponse);
      var visitProfileRequest = new pbr::DescriptorProto { Name = "VisitProfileRequest" };
      visitProfileRequest.Field.Add(Field("account_id", 1, pbr::FieldDescriptorProto.Types.Type.String));
      file.MessageType.Add(visitProfileRequest);
      var visitProfileResponse = new pbr::DescriptorProto { Name = "VisitProfileResponse" };
      visitProfileResponse.Field.Add(Field("result", 1, pbr::FieldDescriptorProto.Types.Type.Enum, ".Portal.Common.VisitProfileResult"));
      visitProfileResponse.Field.Add(Field("data", 2, pbr::FieldDescriptorProto.Types.Type.Bytes));
      file.MessageType.Add(visitProfileResponse);
      var resetProfileRequest = new pbr::DescriptorProto { Name = "ResetProfileRequest" };
      file.MessageType.Add(resetProfileRequest);
      var resetProfileResponse = new pbr::DescriptorProto { Name = "ResetProfileResponse" };
      file.MessageType.Add(resetProfileResponse);
      var getAccountInfoRequest = new pbr::DescriptorProto { Name = "GetAccountInfoRequest" };
      getAccountInfoRequest.Field.Add(Field("credential", 1, pbr::FieldDescriptorProto.Types.Type.String));
      file.MessageType.Add(getAccountInfoRequest);
      var getAccountInfoResponse = new pbr::DescriptorProto { Name = "GetAccountInfoResponse" };
      getAccountInfoResponse.Field.Add(Field("fed_id", 1, pbr::FieldDescriptorProto.Types.Type.String));
      // This is the only repeated field: repeated is true, so Field gives it the Repeated label,
      // and credentials holds a list of strings. Every other field is singular.
      getAccountInfoResponse.Field.Add(Field("credentials", 2, pbr::FieldDescriptorProto.Types.Type.String, null, true));
      file.MessageType.Add(getAccountInfoResponse);

      // The method names must match the strings ProfileMethods looks up. Each input and output
      // type must name a message added above.
      var service = new pbr::ServiceDescriptorProto { Name = "Profile" };
      service.Method.Add(new pbr::MethodDescriptorProto { Name = "GetProfile", InputType = ".Portal.Common.GetProfileRequest", OutputType = ".Portal.Common.GetProfileResponse" });
      service.Method.Add(new pbr::MethodDescriptorProto { Name = "SetProfile", InputType = ".Portal.Common.SetProfileRequest", OutputType = ".Portal.Common.SetProfileResponse" });
      service.Method.Add(new pbr::MethodDescriptorProto { Name = "VisitProfile", InputType = ".Portal.Common.VisitProfileRequest", OutputType = ".Portal.Common.VisitProfileResponse" });
      service.Method.Add(new pbr::MethodDescriptorProto { Name = "ResetProfile", InputType = ".Portal.Common.ResetProfileRequest", OutputType = ".Portal.Common.ResetProfileResponse" });
      service.Method.Add(new pbr::MethodDescriptorProto { Name = "GetAccountInfo", InputType = ".Portal.Common.GetAccountInfoRequest", OutputType = ".Portal.Common.GetAccountInfoResponse" });
      file.Service.Add(service);

      // Serializes the assembled proto and rebuilds it as a FileDescriptor. The CLR info lists the
      // enum types in EnumType order, then one entry per message. Each entry holds the property
      // names of that message's fields in field order; for example, SetProfileResponse fields 1 to
      // 5 map to Result through AntiCheatResponseList.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(pb::MessageExtensions.ToByteArray(file),
          new pbr::FileDescriptor[] { global::Portal.Common.PortalReflection.Descriptor, global::Portal.Common.MarketReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, global::Portal.Common.AntiCheatReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] { typeof(global::Portal.Common.SetProfileResult), typeof(global::Portal.Common.VisitProfileResult) }, new pbr::GeneratedClrTypeInfo[] {
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.GetProfileRequest), global::Portal.Common.GetProfileRequest.Parser, new string[] { }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.GetProfileResponse), global::Portal.Common.GetProfileResponse.Parser, new[]{ "OnlineProfile", "ServerTime" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.SetProfileRequest), global::Portal.Common.SetProfileRequest.Parser, new[]{ "LocalProfile" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.SetProfileResponse), global::Portal.Common.SetProfileResponse.Parser, new[]{ "Result", "Etag", "ServerTime", "MarketResponse", "AntiCheatResponseList" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.VisitProfileRequest), global::Portal.Common.VisitProfileRequest.Parser, new[]{ "AccountId" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.VisitProfileResponse), global::Portal.Common.VisitProfileResponse.Parser, new[]{ "Result", "Data" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.ResetProfileRequest), global::Portal.Common.ResetProfileRequest.Parser, new string[] { }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.ResetProfileResponse), global::Portal.Common.ResetProfileResponse.Parser, new string[] { }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.GetAccountInfoRequest), global::Portal.Common.GetAccountInfoRequest.Parser, new[]{ "Credential" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.GetAccountInfoResponse), global::Portal.Common.GetAccountInfoResponse.Parser, new[]{ "FedID", "Credentials" }, null, null, null)
            }));
    }

    /// <summary>
    /// Builds one field entry. A field is singular with the Optional label unless repeated is true,
    /// and typeName is given only for message and enum fields; scalar fields such as etag pass
    /// none.
    /// </summary>
    static pbr::FieldDescriptorProto Field(string name, int number, pbr::FieldDescriptorProto.Types.Type type, string typeName = null, bool repeated = false) {
      var field = new pbr::FieldDescriptorProto {
        Name = name,
        Number = number,
        Label = repeated ? pbr::FieldDescriptorProto.Types.Label.Repeated : pbr::FieldDescriptorProto.Types.Label.Optional,
        Type = type,
      };
      // Scalar fields leave TypeName unset. The null check matters because Google.Protobuf string
      // setters reject null.
      if (typeName != null) {
        field.TypeName = typeName;
      }
      return field;
    }
    #endregion

  }
}
#endregion Designer generated code
