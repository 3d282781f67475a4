/*
 * Path-length choices for a link; zero, Undefined, is the default.
 */
namespace Ixtarex.Firebase.DynamicLinks {
  public enum DynamicLinkPathLength {
    Undefined = 0,
    Unguessable = 1,
    Short = 2,
  };
}
