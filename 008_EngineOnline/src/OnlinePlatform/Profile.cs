/*
 * Caches one ProfileSection instance per section name for a session and credential, creating a
 * section on its first request and loading it on demand. The async getters all go through
 * GetProfileSection, which returns the cached or new section and awaits its Load only while
 * IsLoaded is false.
 */
using Ixtarex.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.OnlinePlatform
{
    public class Profile
    {
        public const string GameSectionName = "game";
        public const string CheatsSectionName = "_cheatProfile";

        public Func<string> GetDefaultGameProfileFunction { get; set; }

        public Session Session { get; private set; }
        public Credential Credential { get; private set; }

        Dictionary<string, ProfileSection> sections = new Dictionary<string, ProfileSection>();

        internal Profile(Session session, Credential credential)
        {
            Session = session;
            Credential = credential;
        }

        public async Task<StandardProfile> GetStandardProfile(CancellationToken ct)
        {
            return await GetProfileSection<StandardProfile>("standard", ct);
        }

        public async Task<T> GetGameProfile<T>(CancellationToken ct) where T : ProfileSection
        {
            return await GetProfileSection<T>(GameSectionName, ct);
        }
        public async Task<T> GetCheaterProfile<T>(CancellationToken ct) where T : ProfileSection
        {
            return await GetProfileSection<T>(CheatsSectionName, ct);
        }

        public async Task<T> GetProfileSection<T>(string name, CancellationToken ct) where T : ProfileSection
        {
            var profile = GetProfileSection<T>(name);
            if (profile != null && !profile.IsLoaded)
            {
                await profile.Load(ct);
            }
            return profile;
        }

        public T GetProfileSection<T>(string name) where T : ProfileSection
        {
            ProfileSection profile = null;
            if (sections.TryGetValue(name, out profile))
            {
                // A name stays bound to the type of the instance first created under it; a later
                // request whose T is not assignable from that instance throws, for example asking
                // for B after A was created under "game".
                if (!typeof(T).IsAssignableFrom(profile.GetType()))
                {
                    throw new Exception("Incorrect profile type");
                }
            }

            if (profile == null)
            {
                // New sections are built with this Profile as the constructor argument and are not
                // loaded here; only the async overload loads them.
                profile = SuperActivator.CreateInstance(typeof(T), this) as ProfileSection;
                sections.Add(name, profile);
            }

            return profile as T;
        }
    }
}
