using Ixtarex.Logs;
using Ixtarex.Collections;
using Ixtarex.Util;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Handle storage project, api and storage service
    /// </summary>
    public class StorageService : Service
    {
        /// <summary>
        /// Per-credential cache; GetProfile creates an entry lazily and always returns the same
        /// instance for a credential. Not synchronised.
        /// </summary>
        private Dictionary<Credential,Profile> profiles = new Dictionary<Credential, Profile>();

        public Profile GetProfile()
        {
            return GetProfile(Credential.Me);
        }

        public Profile GetProfile(Credential credential)
        {
            if(!profiles.ContainsKey(credential))
            {
                profiles[credential] = new Profile(Session, credential);
            }
            return profiles[credential];
        }
        /// <summary>
        /// Get field from profile
        /// </summary>
        /// <returns>Task of field</returns>
        /// <param name="selector">Selector to add in the query</param>
        public async Task<string> GetProfileField (string selector, CancellationToken ct)
        {
            // The default read uses the read-only scope "storage_ro", while writes default to
            // "storage".
            return await GetProfileField(selector, "storage_ro", Credential.Me, ct);
        }

        /// <summary>
        /// Get Field from profile
        /// </summary>
        /// <returns>Task of the field value</returns>
        /// <param name="selector">Field select in the profile</param>
        /// <param name="scope">Profile scope</param>
        /// <param name="credential">Profile credential</param>
        public async Task<string> GetProfileField (string selector, string scope, Credential credential, CancellationToken ct)
        {
            // Returns the raw response body as a string, without status checks in this method.
            using (var request = StorageApi.GetProfileFieldRequest(Session, credential, scope, selector))
            {
                var response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsStringAsync();
            }
        }

        public async Task<string> GetBatchProfiles(string credentials, string include_fields, CancellationToken ct)
        {
            using (var request = StorageApi.GetBatchProfiles(Session, credentials, include_fields))
            {
                var response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsStringAsync();
            }
        }


        /// <summary>
        /// Set a field in the player profile.
        /// </summary>
        /// <returns>The promise of setting a value in the field.</returns>
        /// <param name="selector">Selector.</param>
        /// <param name="value">Value.</param>
        public async Task SetProfileField(string selector, string value, CancellationToken ct)
        {
            await SetProfileField(selector, value, "storage", Credential.Me, ct);
        }

        public async Task SetProfileField (string selector, string value, string scope, Credential credential, CancellationToken ct)
        {
            await SetProfileField (selector, value, scope, credential, null, ct);
        }

        public async Task SetProfileField (string selector, string value, string scope, Credential credential, StorageApi.Visibility? visibility, CancellationToken ct)
        {
            await SetProfileField(selector, value, scope, credential, visibility, StorageApi.Operation.Set, ct);
        }

        /// <summary>
        /// Server write comes first; the cached local copy is patched only afterwards, so a failed
        /// request leaves the cache untouched.
        /// </summary>
        public async Task SetProfileField (string selector, string value, string scope, Credential credential, StorageApi.Visibility? visibility, StorageApi.Operation operation, CancellationToken ct)
        {
            using (var request = StorageApi.SetProfileRequest(Session, credential, scope, value, selector, visibility, operation))
            {
                await Federation.SendRequest(request, ct);

                // To keep it up to date
                if(profiles.ContainsKey(credential))
                {
                    StandardProfile standard = profiles[credential].GetProfileSection<StandardProfile>("standard");
                    if(standard != null && standard.IsLoaded)
                    {
                        // The selector is used as a JSON path against the cached standard profile.
                        var token = standard.JsonProfile.SelectToken(selector);
                        if(token != null)
                        {
                            // value must be valid JSON text, e.g. "\"abc\"" for a string; bare
                            // text makes JToken.Parse throw after the server write already
                            // succeeded.
                            if(value != null)
                                token.Replace(JToken.Parse(value));
                            else
                                token.Replace(JValue.CreateNull());
                        }
                        else
                        {
                            // Add
                            if(!selector.Contains(".") && value != null)
                                standard.JsonProfile[selector] = JToken.Parse(value);
                        }
                    }
                }
            }
        }

        public async Task DeleteProfileField (string selector, CancellationToken ct)
        {
            // Deleting is a set to null, which also nulls the cached token instead of removing it.
            await SetProfileField (selector, null, ct);
        }

        public async Task DeleteProfileField (string selector, string scope, CancellationToken ct)
        {
            await DeleteProfileField (selector, scope, Credential.Me, ct);
        }

        public async Task DeleteProfileField (string selector, string scope, Credential credential, CancellationToken ct)
        {
            await SetProfileField (selector, null, scope, credential, ct);
        }

        public async Task DeleteProfile (CancellationToken ct)
        {
            await DeleteProfile ("storage", ct);
        }

        public async Task DeleteProfile (string scope, CancellationToken ct)
        {
            await DeleteProfile(scope, Credential.Me, ct);
        }

        public async Task DeleteProfile (string scope, Credential credential, CancellationToken ct)
        {
            using (var request = StorageApi.PostDeleteProfileRequest(Session, credential, scope))
            {
                await Federation.SendRequest(request, ct);
            }
        }

        public async Task<byte[]> GetData (string key, string scope, Credential credential, CancellationToken ct)
        {
            using(var request = StorageApi.GetDataRequest(Session, credential, scope, key))
            {
                var response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        /// <summary>
        /// Gets the data and decode it from base64 string.
        /// Note that this method is intended to be used with PutDataAndEncodeToBase64String
        /// because the binary data is sent as a base64 string,
        /// always remember if you're single or 2D platform that this is error prone
        /// and never use PutData or GetData in this case.
        /// </summary>
        /// <returns>The data decoded from base64 string.</returns>
        /// <param name="key">Key.</param>
        /// <param name="scope">Scope.</param>
        /// <param name="credential">Credential.</param>
        public async Task<byte[]> GetDataAndDecodeFromBase64String (string key, string scope, Credential credential, CancellationToken ct)
        {
            using (var request = StorageApi.GetDataRequest(Session, credential, scope, key))
            {
                var response = await Federation.SendRequest(request, ct);
                byte[] asByteArray = await response.Content.ReadAsByteArrayAsync();
                // Body is read as UTF-8 base64 text; e.g. "AQID" decodes to bytes 1,2,3.
                // Non-base64 content throws FormatException.
                return Convert.FromBase64String(Encoding.UTF8.GetString(asByteArray));
            }
        }

        /// <summary>
        /// Puts the data and encode it to a base64 string.
        /// Note that this method is intended to be used togheter with GetDataAndDecodeFromBase64String
        /// because the binary data is sent as a base64 string,
        /// always remember if you're single or 2D platform that this is error prone
        /// and never use PutData, PutDataWithAdditionalCredential or GetData in this case.
        /// </summary>
        /// <returns>The data encode to a base64 string.</returns>
        /// <param name="key">Key.</param>
        /// <param name="data">Data.</param>
        /// <param name="scope">Scope.</param>
        /// <param name="credential">Credential.</param>
        public async Task PutDataAndEncodeToBase64String (string key, byte[] data, string scope, Credential credential, CancellationToken ct)
        {
            // Data travels as base64 text, so the stored size grows by about 4/3; e.g. 3 bytes
            // become 4 characters.
            string base64String = System.Convert.ToBase64String(data);
            using (var request = StorageApi.PutDataRequest(Session, credential, scope, key, base64String))
            {
                await Federation.SendRequest(request, ct);
            }
        }

        public async Task<string> GetMatches (string name, int limit, string include_fields, CancellationToken ct)
        {
            using (var request = StorageApi.GetMatchesRequest(Session, name, limit, include_fields))
            {
                var response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Change the visibility of object if a visibility is given
        /// </summary>
        /// <returns>The visibility object.</returns>
        /// <param name="selector">Selector.</param>
        /// <param name="visibility">Visibility.</param>
        public async Task SetVisibilityObject (string selector, Ixtarex.OnlinePlatform.StorageApi.Visibility? visibility, CancellationToken ct)
        {
            // A null visibility sends nothing.
            if (null != visibility)
            {
                using (var request = StorageApi.SetVisibilityObject(Session, selector, (StorageApi.Visibility)visibility))
                {
                    await Federation.SendRequest(request, ct);
                }
            }
        }

        /// <summary>
        /// Gets object that contains all the mappings between profile fields and their visibility.
        /// </summary>
        /// <returns>The visibility object.</returns>
        public async Task<string> GetVisibilityObject(CancellationToken ct)
        {
            using (var request = StorageApi.GetVisibilityObject(Session))
            {
                var response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
