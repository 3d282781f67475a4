/*
 * Builds the protobuf file descriptor that the message classes in AntiCheatEvent.cs return from
 * their Descriptor properties. The static constructor runs once, on first access to Descriptor. It
 * decodes the embedded descriptor bytes and links them with the Timestamp well-known type they
 * depend on. Then it binds the three enum types and the three message classes, with their parsers
 * and property names, to the entries of that descriptor, which reflection-based code such as
 * JsonFormatter.ToDiagnosticString relies on.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Portal.Common {

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class AntiCheatReflection {
    #region Descriptor
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Only the static constructor assigns this field, so it is set before any read through
    /// Descriptor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    static AntiCheatReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cg9BbnRpQ2hlYXQucHJvdG8SDVBvcnRhbC5Db21tb24aH2dvb2dsZS9wcm90",
            "b2J1Zi90aW1lc3RhbXAucHJvdG8i2gEKDkFudGlDaGVhdEV2ZW50EjMKDHBs",
            "YXRmb3JtVHlwZRgBIAEoDjIdLlBvcnRhbC5Db21tb24uQVRQbGF0Zm9ybVR5",
            "cGUSLQoJZXZlbnRUeXBlGAIgASgOMhouUG9ydGFsLkNvbW1vbi5BVEV2ZW50",
            "VHlwZRIsCghsYXN0RGF0ZRgDIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1l",
            "c3RhbXASEAoIYWNjdXJhY3kYBCABKAISEQoJb2NjdXJlbmN5GAUgASgFEhEK",
            "CXRyYWNrSW5mbxgGIAEoCSKGAQoVQW50aUNoZWF0UmVzcG9uc2VMaXN0EjkK",
            "EmFudGlDaGVhdEV2ZW50TGlzdBgBIAMoCzIdLlBvcnRhbC5Db21tb24uQW50",
            "aUNoZWF0RXZlbnQSHwoXbGFzdEludk9wZXJhdGlvbkNoZWNrZWQYAiABKAUS",
            "EQoJaXNDaGVhdGVyGAMgASgIIlUKEEFudGlDaGVhdFJlcXVlc3QSQQoUYW50",
            "aUNoZWF0UmVxdWVzdFR5cGUYASABKA4yIy5Qb3J0YWwuQ29tbW9uLkFudGlD",
            "aGVhdFJlcXVlc3RUeXBlKsEBCgtBVEV2ZW50VHlwZRIVChFTY2hlZHVsZXJU",
            "aW1lSnVtcBAAEhwKGEludmVudG9yeU1lbU1hbmlwdWxhdGlvbhABEhoKFkhD",
            "Tm90UmVsaWFibGVUb0hDQ3VydmUQAhIOCgpNaXNtYXRjaEhjEAMSHQoZQW50",
            "aUNoZWF0RGF0YU1hbmlwdWxhdGlvbhAEEhMKD0lhcE1hbmlwdWxhdGlvbhAF",
            "Eh0KGUludmVudG9yeURhdGFNYW5pcHVsYXRpb24QBioyCg5BVFBsYXRmb3Jt",
            "VHlwZRIPCgtTZXJ2ZXJFdmVudBAAEg8KC0NsaWVudEV2ZW50EAEqNwoUQW50",
            "aUNoZWF0UmVxdWVzdFR5cGUSDQoJRXZlbnRMaXN0EAASEAoMQWN0aW9uVG9U",
            "YWtlEAFiBnByb3RvMw=="));
      // The message entries must stay in the order of the MessageTypes indexes 0, 1 and 2 used by
      // the classes, and each property-name array must follow its message's field order; the
      // trailing nulls register no oneofs, nested enums or nested types.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Portal.Common.ATEventType), typeof(global::Portal.Common.ATPlatformType), typeof(global::Portal.Common.AntiCheatRequestType), }, new pbr::GeneratedClrTypeInfo[] {
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.AntiCheatEvent), global::Portal.Common.AntiCheatEvent.Parser, new[]{ "PlatformType", "EventType", "LastDate", "Accuracy", "Occurency", "TrackInfo" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.AntiCheatResponseList), global::Portal.Common.AntiCheatResponseList.Parser, new[]{ "AntiCheatEventList", "LastInvOperationChecked", "IsCheater" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::Portal.Common.AntiCheatRequest), global::Portal.Common.AntiCheatRequest.Parser, new[]{ "AntiCheatRequestType" }, null, null, null)
            }));
    }
    #endregion

  }
}
#endregion Designer generated code
