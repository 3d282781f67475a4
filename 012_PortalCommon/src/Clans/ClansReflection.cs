/*
 * Builds the protobuf file descriptor for Clans.proto in code and exposes it through
 * ClansReflection.Descriptor, which ClansMethods reads to find the Clans service and its methods.
 * The static constructor assembles a FileDescriptorProto with eight messages and one service. It
 * serializes that proto to bytes and passes the bytes to FileDescriptor.FromGeneratedCode,
 * together with each message's CLR type, parser and property names. The Field helper fills in the
 * parts every field entry shares. All of this runs once, before the first use of the class.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Portal.Common {

  /// <summary>
  /// Marks the class as non-user code, so debuggers step over it by default.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class ClansReflection {
    #region Descriptor
    /// <summary>
    /// C# runs the static constructor before this first access, so callers never see the field
    /// unset. The only exception is when that constructor throws, and then the access raises
    /// TypeInitializationException.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The descriptor of Clans.proto is built with the descriptor types of Google.Protobuf and
    /// serialized, then read back as generated code does. The order of the message entries must
    /// match MessageTypes[0..7] used by the messages.
    /// </summary>
    static ClansReflection() {
      // The package Portal.Common prefixes every fully qualified type name below, written with a
      // leading dot, for example .Portal.Common.CreateClanRequest.
      var file = new pbr::FileDescriptorProto {
        Name = "Clans.proto",
        Package = "Portal.Common",
        Syntax = "proto3",
      };
      // Messages are added in this order, giving indexes 0 to 7: CreateClanRequest is 0,
      // CreateClanResponse 1, UpdateClanRequest 2, and so on up to UpdateClanCustomFieldResponse
      // at 7. The GeneratedClrTypeInfo array below must list the CLR types in this same order.
      var createClanRequest = new pbr::DescriptorProto { Name = "CreateClanRequest" };
      // Field numbers define the wire format, so renumbering a field makes peers built on the old
      // numbers misread the data.
      createClanRequest.Field.Add(Field("name", 1, pbr::FieldDescriptorProto.Types.Type.String));
      createClanRequest.Field.Add(Field("icon", 2, pbr::FieldDescriptorProto.Types.Type.String));
      createClanRequest.Field.Add(Field("category", 3, pbr::FieldDescriptorProto.Types.Type.String));
      createClanRequest.Field.Add(Field("member_limit", 4, pbr::FieldDescriptorProto.Types.Type.Int32));
      file.MessageType.Add(createClanRequest);
      var createClanResponse = new pbr::DescriptorProto { Name = "CreateClanResponse" };
      createClanResponse.Field.Add(Field("success", 1, pbr::FieldDescriptorProto.Types.Type.Bool));
      file.MessageType.Add(createClanResponse);
      var updateClanRequest = new pbr::DescriptorProto { Name = "UpdateClanRequest" };
      updateClanRequest.Field.Add(Field("id", 1, pbr::FieldDescriptorProto.Types.Type.String));
      // This enum field names the EPublic enum nested in this message by its full name, so EPublic
      // must be added to EnumType before the descriptor is built.
      updateClanRequest.Field.Add(Field("public", 2, pbr::FieldDescriptorProto.Types.Type.Enum, ".Portal.Common.UpdateClanRequest.EPublic"));
      updateClanRequest.Field.Add(Field("name", 3, pbr::FieldDescriptorProto.Types.Type.String));
      updateClanRequest.Field.Add(Field("name_is_null", 4, pbr::FieldDescriptorProto.Types.Type.Bool));
      updateClanRequest.Field.Add(Field("description", 5, pbr::FieldDescriptorProto.Types.Type.String));
      updateClanRequest.Field.Add(Field("description_is_null", 6, pbr::FieldDescriptorProto.Types.Type.Bool));
      // A proto3 map of string to string is described as a repeated message field whose nested
      // type has MapEntry set, with key as field 1 and value as field 2. The properties field
      // below points at this entry.
      var updateClanRequestPropertiesEntry = new pbr::DescriptorProto { Name = "PropertiesEntry", Options = new pbr::MessageOptions { MapEntry = true } };
      updateClanRequestPropertiesEntry.Field.Add(Field("key", 1, pbr::FieldDescriptorProto.Types.Type.String));
      updateClanRequestPropertiesEntry.Field.Add(Field("value", 2, pbr::FieldDescriptorProto.Types.Type.String));
      updateClanRequest.NestedType.Add(updateClanRequestPropertiesEntry);
      // Passing true for repeated gives the Repeated label, which together with the MapEntry
      // option makes properties a map.
      updateClanRequest.Field.Add(Field("properties", 7, pbr::FieldDescriptorProto.Types.Type.Message, ".Portal.Common.UpdateClanRequest.PropertiesEntry", true));
      var updateClanRequestEPublic = new pbr::EnumDescriptorProto { Name = "EPublic" };
      // proto3 requires the first enum value to be zero, so an unset public field reads as
      // DONT_OPERATE.
      updateClanRequestEPublic.Value.Add(new pbr::EnumValueDescriptorProto { Name = "DONT_OPERATE", Number = 0 });
      updateClanRequestEPublic.Value.Add(new pbr::EnumValueDescriptorProto { Name = "TRUE", Number = 1 });
      updateClanRequestEPublic.Value.Add(new pbr::EnumValueDescriptorProto { Name = "FALSE", Number = 2 });
      updateClanRequest.EnumType.Add(updateClanRequestEPublic);
      file.MessageType.Add(updateClanRequest);
      var updateClanResponse = new pbr::DescriptorProto { Name = "UpdateClanResponse" };
      updateClanResponse.Field.Add(Field("success", 1, pbr::FieldDescriptorProto.Types.Type.Bool));
      file.MessageType.Add(updateClanResponse);
      var getClanCustomFieldRequest = new pbr::DescriptorProto { Name = "GetClanCustomFieldRequest" };
      getClanCustomFieldRequest.Field.Add(Field("id", 1, pbr::FieldDescriptorProto.Types.Type.String));
      getClanCustomFieldRequest.Field.Add(Field("key", 2, pbr::FieldDescriptorProto.Types.Type.String));
      file.MessageType.Add(getClanCustomFieldRequest);
      var getClanCustomFieldResponse = new pbr::DescriptorProto { Name = "GetClanCustomFieldResponse" };
      getClanCustomFieldResponse.Field.Add(Field("value", 1, pbr::FieldDescriptorProto.Types.Type.String));
      // Proto3 string fields have no null state, so null can only be carried through a separate
      // bool such as value_is_null.
      getClanCustomFieldResponse.Field.Add(Field("value_is_null", 2, pbr::FieldDescriptorProto.Types.Type.Bool));
      getClanCustomFieldResponse.Field.Add(Field("etag", 3, pbr::FieldDescriptorProto.Types.Type.String));
      file.MessageType.Add(getClanCustomFieldResponse);
      var updateClanCustomFieldRequest = new pbr::DescriptorProto { Name = "UpdateClanCustomFieldRequest" };
      updateClanCustomFieldRequest.Field.Add(Field("id", 1, pbr::FieldDescriptorProto.Types.Type.String));
      updateClanCustomFieldRequest.Field.Add(Field("key", 2, pbr::FieldDescriptorProto.Types.Type.String));
      updateClanCustomFieldRequest.Field.Add(Field("value", 3, pbr::FieldDescriptorProto.Types.Type.String));
      updateClanCustomFieldRequest.Field.Add(Field("etag", 4, pbr::FieldDescriptorProto.Types.Type.String));
      file.MessageType.Add(updateClanCustomFieldRequest);
      var updateClanCustomFieldResponse = new pbr::DescriptorProto { Name = "UpdateClanCustomFieldResponse" };
      updateClanCustomFieldResponse.Field.Add(Field("value", 1, pbr::FieldDescriptorProto.Types.Type.String));
      updateClanCustomFieldResponse.Field.Add(Field("value_is_null", 2, pbr::FieldDescriptorProto.Types.Type.Bool));
      updateClanCustomFieldResponse.Field.Add(Field("etag", 3, pbr::FieldDescriptorProto.Types.Type.String));
      file.MessageType.Add(updateClanCustomFieldResponse);

      // Each method's InputType and OutputType name messages declared above, and these method
      // names are the ones ClansMethods looks up.
      var service = new pbr::ServiceDescriptorProto { Name = "Clans" };
      service.Method.Add(new pbr::MethodDescriptorProto { Name = "CreateClan", InputType = ".Portal.Common.CreateClanRequest", OutputType = ".Portal.Common.CreateClanResponse" });
      service.Method.Add(new pbr::MethodDescriptorProto { Name = "UpdateClan", InputType = ".Portal.Common.UpdateClanRequest", OutputType = ".Portal.Common.UpdateClanResponse" });
      service.Method.Add(new pbr::MethodDescriptorProto { Name = "GetClanCustomField", InputType = ".Portal.Common.GetClanCustomFieldRequest", OutputType = ".Portal.Common.GetClanCustomFieldResponse" });
      service.Method.Add(new pbr::MethodDescriptorProto { Name = "UpdateClanCustomField", InputType = ".Portal.Common.UpdateClanCustomFieldRequest", OutputType = ".Portal.Common.UpdateClanCustomFieldResponse" });
      file.Service.Add(service);

      // ToByteArray serializes the assembled proto, and FromGeneratedCode parses those bytes back.
      // The dependency array is empty because every referenced type is declared in this file. The
      // outer GeneratedClrTypeInfo gets null for top-level enums, since the file has none. Each
      // inner entry gives a message's CLR type, parser and property names in field order, followed
      // by its oneof names, nested enums and nested messages. Only UpdateClanRequest has nested
      // ones: its EPublic enum and a null slot for the PropertiesEntry map entry.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(pb::MessageExtensions.ToByteArray(file),
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.CreateClanRequest), global::Portal.Common.CreateClanRequest.Parser, new[]{ "Name", "Icon", "Category", "MemberLimit" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.CreateClanResponse), global::Portal.Common.CreateClanResponse.Parser, new[]{ "Success" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.UpdateClanRequest), global::Portal.Common.UpdateClanRequest.Parser, new[]{ "Id", "Public", "Name", "NameIsNull", "Description", "DescriptionIsNull", "Properties" }, null, new[]{ typeof(global::Portal.Common.UpdateClanRequest.Types.EPublic) }, new pbr::GeneratedClrTypeInfo[] { null, }),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.UpdateClanResponse), global::Portal.Common.UpdateClanResponse.Parser, new[]{ "Success" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.GetClanCustomFieldRequest), global::Portal.Common.GetClanCustomFieldRequest.Parser, new[]{ "Id", "Key" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.GetClanCustomFieldResponse), global::Portal.Common.GetClanCustomFieldResponse.Parser, new[]{ "Value", "ValueIsNull", "Etag" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.UpdateClanCustomFieldRequest), global::Portal.Common.UpdateClanCustomFieldRequest.Parser, new[]{ "Id", "Key", "Value", "Etag" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.UpdateClanCustomFieldResponse), global::Portal.Common.UpdateClanCustomFieldResponse.Parser, new[]{ "Value", "ValueIsNull", "Etag" }, null, null, null)
            }));
    }

    /// <summary>
    /// Builds one field entry, labelled Optional unless repeated is set; in proto3 that label marks
    /// a plain singular field. TypeName is set only for enum and message fields, which pass it in,
    /// and scalar fields leave it unset.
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
