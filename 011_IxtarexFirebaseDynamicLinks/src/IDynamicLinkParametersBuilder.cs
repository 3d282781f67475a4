/*
 * Builder contract exposing parameters of type P and a step that applies them.
 */
namespace Ixtarex.Firebase.DynamicLinks {
  public interface IDynamicLinkParametersBuilder<P> where P : IDynamicLinkParameters {
    P Parameters {
      get;
    }

    void applyParameters();
  }
}
