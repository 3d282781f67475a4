/*
 * Converts between the platform's SnsBridge, the atlas SNS enum and CredentialType. Conversions to
 * and from CredentialType go through explicit switches. Conversions between SnsBridge and
 * atlas.SNS are plain numeric casts. Values without a mapping throw InvalidCastException.
 */
using System;
using EngineOnline.OnlinePlatform;
using atlas;

namespace EngineOnline.Engine;

public static class SocialEnumExt
{
    /// <summary>
    /// Only five SnsBridge values map. Any other value throws, so callers must pass a network that
    /// has a credential type.
    /// </summary>
    public static CredentialType ToCredentialType(this SnsBridge sns)
    {
        return sns switch
        {
            SnsBridge.Facebook       => CredentialType.facebook,
            SnsBridge.GameCenter     => CredentialType.gamecenter,
            SnsBridge.GameAPI        => CredentialType.googleplaygames,
            SnsBridge.MicrosoftGraph => CredentialType.microsoftgraph,
            SnsBridge.AppleSignIn    => CredentialType.apple,
            
            _                        => throw new InvalidCastException("Unavailable Sns to CredentialType conversion")
        };
    }

    /// <summary>
    /// Goes through SnsBridge, so an atlas value with no credential mapping throws the same
    /// InvalidCastException.
    /// </summary>
    public static CredentialType ToCredentialType(this SNS sns)
    {
        return sns.ToBridge().ToCredentialType();
    }

    /// <summary>
    /// Inverse of the SnsBridge mapping above. A credential type outside the five throws.
    /// </summary>
    public static SnsBridge ToSnsType(this CredentialType credentialType)
    {
        return credentialType switch
        {
            CredentialType.facebook             => SnsBridge.Facebook,
            CredentialType.gamecenter           => SnsBridge.GameCenter,
            CredentialType.googleplaygames      => SnsBridge.GameAPI,
            CredentialType.microsoftgraph       => SnsBridge.MicrosoftGraph,
            CredentialType.apple                => SnsBridge.AppleSignIn,

            _                                   => throw new InvalidCastException("Unavailable Sns to CredentialType conversion")
        };
    }
    
    public static atlas.SNS ToAtlas(this SnsBridge sns)
    {
        // Both enums hold the same values, so the value converts as is.
        return (atlas.SNS)sns;
    }
    
    /// <summary>
    /// A raw cast: any numeric value converts, even one that names no SnsBridge member.
    /// </summary>
    public static SnsBridge ToBridge(this atlas.SNS sns)
    {
        return (SnsBridge)sns;
    }
}
