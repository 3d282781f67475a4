/*
 * Five link-match levels numbered 0 to 4; zero, Undefined, is the default.
 */
namespace Ixtarex.Firebase.DynamicLinks {
  public enum LinkMatchType {
    Undefined = 0,
    None = 1,
    Weak = 2,
    Default = 3,
    Unique = 4,
  };
}
