/*
 * Declares protobuf enums for market traffic: which operation a request performs and how it ended.
 * MarketOperations puts MarketResult into the exceptions it throws.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Portal.Common {
  #region Messages
  public enum MarketOperationType {
    /// <summary>
    /// AddOffer is zero, the protobuf default, so an operation with no type set reads as an add.
    /// </summary>
    [pbr::OriginalName("ADD_OFFER")] AddOffer = 0,
    [pbr::OriginalName("REMOVE_OFFER")] RemoveOffer = 1,
    [pbr::OriginalName("BUY_OFFER")] BuyOffer = 2,
    [pbr::OriginalName("COLLECT_OFFER")] CollectOffer = 3,
    [pbr::OriginalName("ADVERTISE_OFFER")] AdvertiseOffer = 4,
    [pbr::OriginalName("BUY_SLOT")] BuySlot = 5,
  }

  public enum MarketResult {
    /// <summary>
    /// Ok is zero, so a result field left unset reads as success.
    /// </summary>
    [pbr::OriginalName("OK")] Ok = 0,
    [pbr::OriginalName("ALREADY_SOLD")] AlreadySold = 1,
    [pbr::OriginalName("INVALID_OPERATION")] InvalidOperation = 2,
  }

  #endregion

}

#endregion Designer generated code
