/*
 * Declares three protobuf enums for anti-cheat messages: the kind of request, where an event came
 * from (server or client), and the kind of suspicious event. Each OriginalName attribute keeps the
 * schema spelling, which protobuf reflection and JSON formatting use in place of the C# member
 * name.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Portal.Common {
  #region Messages
  /// <summary>
  /// Request Type.
  /// </summary>
  public enum AntiCheatRequestType {
    /// <summary>
    /// Gets LME Event List.
    /// </summary>
    [pbr::OriginalName("EventList")] EventList = 0,
    /// <summary>
    /// Gets Action to Take.
    /// </summary>
    [pbr::OriginalName("ActionToTake")] ActionToTake = 1,
  }

  /// <summary>
  /// Platform Request.
  /// </summary>
  public enum ATPlatformType {
    /// <summary>
    /// Zero is the protobuf default, so a message that leaves the platform field unset reads back
    /// as ServerEvent.
    /// </summary>
    [pbr::OriginalName("ServerEvent")] ServerEvent = 0,
    [pbr::OriginalName("ClientEvent")] ClientEvent = 1,
  }

  /// <summary>
  /// Event Type.
  /// </summary>
  public enum ATEventType {
    [pbr::OriginalName("SchedulerTimeJump")] SchedulerTimeJump = 0,
    [pbr::OriginalName("InventoryMemManipulation")] InventoryMemManipulation = 1,
    /// <summary>
    /// The C# name differs from the schema name in casing; JSON output uses the OriginalName
    /// string, so renaming the member alone does not change it.
    /// </summary>
    [pbr::OriginalName("HCNotReliableToHCCurve")] HcnotReliableToHccurve = 2,
    [pbr::OriginalName("MismatchHc")] MismatchHc = 3,
    [pbr::OriginalName("AntiCheatDataManipulation")] AntiCheatDataManipulation = 4,
    [pbr::OriginalName("IapManipulation")] IapManipulation = 5,
    [pbr::OriginalName("InventoryDataManipulation")] InventoryDataManipulation = 6,
  }

  #endregion

}

#endregion Designer generated code
