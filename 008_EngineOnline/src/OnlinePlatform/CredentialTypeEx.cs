/*
 * Classifies credential types: the five listed types report true for IsSns, and every other type,
 * including none and me, reports false.
 */
namespace EngineOnline.OnlinePlatform
{
    public static class CredentialTypeEx
    {
        public static bool IsSns(this CredentialType type)
        {
            switch (type)
            {
                case CredentialType.facebook:
                case CredentialType.gamecenter:
                case CredentialType.googleplaygames:
                case CredentialType.msnlive:
                case CredentialType.microsoftgraph:
                    return true;
            }
            return false;
        }
    }
}
