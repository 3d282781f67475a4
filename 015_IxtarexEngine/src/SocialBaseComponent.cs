/*
 * Provides a social user component bound to the world's social manager, together with conversions
 * between social network values and credential types. IsConnected is true whenever a session
 * exists. SocialEnumExt maps the same four platforms in both directions. Any other value throws
 * InvalidCastException, so a caller must check support before converting.
 */
namespace Ixtarex.Engine
{
	using System;
	using Ixtarex.OnlinePlatform;
	using EngineOnline.OnlinePlatform;
	using Ixtarex.Platforms;
	using Ixtarex.Util;
	using Ixtarex.Logs;
	using src.Aspects.Generated;

    [Component("Online Platform/Social/Social Base", true)]
    public class SocialBaseComponent : UserComponentBase
    {
        public bool IsConnected => Session != null;

        protected override void OnCreate()
        {
            // Manager is assigned before base.OnCreate runs, so the base class already has it
            // during its own creation.
            Manager = World.GetSocial();
            base.OnCreate();
        }
    }

    public static class SocialEnumExt
    {
        /// <summary>
        /// Only Facebook, GameCenter, GooglePlayGames and Msn convert. Note the credential side is
        /// spelled FaceBook.
        /// </summary>
        public static CredentialType ToCredentialType(this Sns sns)
        {
            switch (sns)
            {
                case Sns.Facebook: return CredentialType.FaceBook;
                case Sns.GameCenter: return CredentialType.GameCenter;
                case Sns.GooglePlayGames: return CredentialType.GooglePlayGames;
                case Sns.Msn: return CredentialType.Msn;
                default: throw new InvalidCastException("Unavailable Sns to CredentialType conversion");
            }
        }
        /// <summary>
        /// This is the inverse of ToCredentialType, and it throws with the same message for
        /// unmapped values.
        /// </summary>
        public static Sns ToSnsType(this CredentialType credentialType)
        {
            switch (credentialType)
            {
                case CredentialType.FaceBook: return Sns.Facebook;
                case CredentialType.GameCenter: return Sns.GameCenter;
                case CredentialType.GooglePlayGames: return Sns.GooglePlayGames;
                case CredentialType.Msn: return Sns.Msn;
                default: throw new InvalidCastException("Unavailable Sns to CredentialType conversion");
            }
        }
    }
}
