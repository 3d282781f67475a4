/*
 * Declares protobuf result codes for visiting a profile and for saving one. Saving can fail with
 * an ETag mismatch or with a required reload. Valid is zero, the protobuf default, so an unset
 * result reads as success.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Portal.Common {
  #region Messages
  public enum VisitProfileResult {
    [pbr::OriginalName("VisitProfileResult_VALID")] Valid = 0,
    [pbr::OriginalName("VisitProfileResult_INVALID")] Invalid = 1,
  }

  public enum SetProfileResult {
    [pbr::OriginalName("SetProfileResult_VALID")] Valid = 0,
    [pbr::OriginalName("SetProfileResult_ETAG_MISMATCH")] EtagMismatch = 1,
    [pbr::OriginalName("SetProfileResult_RELOAD_REQUIRED")] ReloadRequired = 2,
  }

  #endregion

}

#endregion Designer generated code
