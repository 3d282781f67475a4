/*
 * Plain input bundle for a TOC load: system, revision, features, token.
 */
using System.Net.Http;

namespace Ixtarex.Dlc
{
    public struct LoadTocRequest
    {
        public DlcSystem DlcSystem;
        public string Revision;
        public string[] SupportedFeatures;
        public string AccessToken;
    }
}
