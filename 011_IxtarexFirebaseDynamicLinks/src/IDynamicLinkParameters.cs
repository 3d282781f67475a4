namespace Ixtarex.Firebase.DynamicLinks {
  /// <summary>
  /// The parameter set of one part of a dynamic link, held by its IDynamicLinkParametersBuilder.
  /// </summary>
  public interface IDynamicLinkParameters {
  }
}
