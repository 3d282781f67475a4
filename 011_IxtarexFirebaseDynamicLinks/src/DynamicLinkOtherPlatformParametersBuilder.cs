/*
 * Wraps the native other-platform sub-builder of a dynamic link. It copies the managed fallback
 * URL into that sub-builder when DynamicLinkBuilder applies parameters.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public partial class DynamicLinkOtherPlatformParametersBuilder : IDynamicLinkParametersBuilder<DynamicLinkOtherPlatformParameters>, IDisposable, INativeReference
    {
        #region Public Vars
        /// <summary>
        /// Initialised with the object, so DynamicLinkBuilder.OtherPlatformParameters never returns
        /// null.
        /// </summary>
        public DynamicLinkOtherPlatformParameters Parameters { get; private set; } = new DynamicLinkOtherPlatformParameters();
        #endregion

        #region Constructors
        public DynamicLinkOtherPlatformParametersBuilder(IntPtr otherBuilder)
        {
            ConstructNative(otherBuilder);
        }
        #endregion

        #region Public Methods
        public void applyParameters()
        {
            // A null FallbackUrl leaves the native value untouched. A relative Uri throws on
            // AbsoluteUri.
            if (Parameters.FallbackUrl != null)
                SetFallbackUrl(Parameters.FallbackUrl.AbsoluteUri);
        }
        #endregion
    }
}
