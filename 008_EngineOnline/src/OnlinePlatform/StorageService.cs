namespace EngineOnline.OnlinePlatform
{
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;

    // <summary>
    // StorageService provides access to a set of features defined as Storage API.
    // Storage API is a service that can keep track of your game data securely using your access token.
    // Each access token is associated with a user and profiles are identified by a user GUID so our calls don't need any extra identifiers to work on the right data.
    // We have two main concepts in the Storage API: profiles and raw data.
    // Profiles keep information structured in a JSON format so the server can analyze it and it can be attached to leaderboards at a later point.
    // Raw data is similar to saving a file and works like a key/value storage.
    // </summary>
    public class StorageService : Service
    {
        /// <summary>
        /// Holds one Profile per credential, created lazily by GetProfile and reused on later
        /// calls. SetProfileField patches the cached "standard" section here so it stays in step
        /// with the server.
        /// </summary>
        private Dictionary<Credential, Profile> profiles = new Dictionary<Credential, Profile>();

        // <summary>
        // Returns the `Profile` object for the current credential.
        // Calling GetProfile() with no parameters is similar to calling GetProfile(Credential.Me)
        // </summary>
        public Profile GetProfile()
        {
            return GetProfile(Credential.Me);
        }

        // <summary>
        // Returns the `Profile` object for a specific `credential`.
        // </summary>
        //
        // <param name=`credential:`>
        // The `Credential` object that identified the user for which we want to access the profile.
        // Usually this will be Credential.Me like in GetProfile()
        // </param>
        public Profile GetProfile(Credential credential)
        {
            // Only the first call for a credential creates a Profile. Later calls return the same
            // instance, so anything already loaded into it is shared by every caller.
            if (!profiles.ContainsKey(credential))
            {
                profiles[credential] = new Profile(Session, credential);
            }
            return profiles[credential];
        }

        // <summary>
        // Gets a single profile field for the current user.
        // This is the raw access to the profile field.
        // This is similar with Profile.Get() but will not keep any of the values requested.
        // When possible, avoid using this method to its preference use profiles.
        // </summary>
        //
        // <param name=`selector:`>
        // Selector string that identifies what we want to get from the server
        // </param>
        //
        // <param name=`scope:`>
        // Scope string that identified which profile we want from the server.
        // Each game can have multiple profiles that have different permissions so this is used to access the same `selector` in multiple places.
        // </param>
        //
        // <param name=`credential:`>
        // The `Credential` object that identified the user for which we want to access the profile.
        // Usually this will be Credential.Me
        // </param>
        public async Task<string> GetProfileField(string selector, CancellationToken ct)
        {
            // The short overload reads from the "storage_ro" scope, while the short
            // SetProfileField and DeleteProfileField write to "storage". A value written with the
            // short setter is read back here only if the server exposes it under both scopes.
            return await GetProfileField(selector, "storage_ro", Credential.Me, ct);
        }

        public async Task<string> GetProfileField(string selector, string scope, Credential credential, CancellationToken ct)
        {
            using (var request = StorageApi.GetProfileFieldRequest(Session, credential, scope, selector))
            {
                HttpResponseMessage response = await Federation.SendRequest(request, ct);
                // The body is returned as the raw response text and is not parsed, so the caller
                // receives whatever JSON the server sent.
                return await response.Content.ReadAsStringAsync();
            }
        }

        // <summary>
        // Gets multiple profiles
        // </summary>
        //
        // <param name=`credentials:`>
        // Array of credentials as string surrounded by brackets. Example: `["me", "facebook:1234567", "sensitive_guid"]`
        // </param>
        //
        // <param name=`include_fields:`>
        // Selector string that identified which field we want from the profile on the server.
        // Each selectors need to be separated using a space, EX: `standard money.gold standard.level`
        // </param>
        public async Task<string> GetBatchProfiles(string credentials, string include_fields, CancellationToken ct)
        {
            // The credentials and include_fields strings are passed through unchanged, so their
            // formatting (brackets, space-separated selectors) must already match what the server
            // expects.
            using (var request = StorageApi.GetBatchProfiles(Session, credentials, include_fields))
            {
                HttpResponseMessage response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsStringAsync();
            }
        }

        // <summary>
        // Sets a single field on the server profile.
        // </summary>
        //
        // <param name=`selector:`>
        // Selector string that identified which field we want from the profile on the server.
        // </param>
        //
        // <param name=`value:`>
        // Selector value to store on the server for the given profile. If this is null it will delete the field instead of setting it.
        // </param>
        //
        // <param name=`scope:`>
        // Scope string that identified which profile we want from the server.
        // Each game can have multiple profiles that have different permissions so this is used to access the same `selector` in multiple places.
        // </param>
        //
        // <param name=`credential:`>
        // The `Credential` object that identified the user for which we want to access the profile.
        // Usually this will be Credential.Me
        // </param>
        //
        // <param name=`visibility:`>
        // Changes the visibility status for this field on this service.
        // Different visibility settings allow other players to access this field instead of just the current user.
        // All profile changes are set using a JSONPatch object by the server (see http://jsonpatch.com/ for details)
        // This method uses the "replace" operation.
        // </param>
        public async Task SetProfileField(string selector, string value, CancellationToken ct)
        {
            // The short overload writes to the "storage" scope for Credential.Me with no
            // visibility change, using the Set operation.
            await SetProfileField(selector, value, "storage", Credential.Me, ct);
        }

        public async Task SetProfileField(string selector, string value, string scope, Credential credential, CancellationToken ct)
        {
            await SetProfileField(selector, value, scope, credential, null, ct);
        }

        public async Task SetProfileField(string selector, string value, string scope, Credential credential, StorageApi.Visibility? visibility, CancellationToken ct)
        {
            await SetProfileField(selector, value, scope, credential, visibility, StorageApi.Operation.Set, ct);
        }

        public async Task SetProfileField(string selector, string value, string scope, Credential credential, StorageApi.Visibility? visibility, StorageApi.Operation operation, CancellationToken ct)
        {
            // The server request is sent before the cached profile is touched. If SendRequest
            // throws, the local copy is left unchanged rather than showing a value the server
            // never accepted.
            using (var request = StorageApi.SetProfileRequest(Session, credential, scope, value, selector, visibility, operation, null, false))
            {
                await Federation.SendRequest(request, ct);

                //Update the local profile object
                if (profiles.ContainsKey(credential))
                {
                    // Only the "standard" section of the cached profile is updated, whatever scope
                    // was written to the server. Caches for other scopes are not refreshed by this
                    // call.
                    var profile = profiles[credential].GetProfileSection<StandardProfile>("standard");
                    // An unloaded section has no JSON to patch. Its next load is expected to pick
                    // up the new value from the server.
                    if (profile != null && profile.IsLoaded)
                    {
                        var selectedToken = profile.JsonProfile.SelectToken(selector);
                        if (selectedToken != null)
                        {
                            // The value is parsed as JSON, so a plain string must arrive already
                            // quoted. For example, the string gold must be passed as "\"gold\"",
                            // otherwise JToken.Parse throws after the server write has already
                            // succeeded.
                            if (value != null) selectedToken.Replace(JToken.Parse(value)); //Replace selectors
                            else selectedToken.Replace(JValue.CreateNull()); //null selectors
                        }
                        else if (!selector.Contains(".")) //Seems to be a root element, adding the first simple element to the profile
                            profile.JsonProfile[selector] = value != null ? JToken.Parse(value) : JValue.CreateNull();
                    }
                }
            }
        }

        public async Task DeleteProfileField(string selector, CancellationToken ct)
        {
            // Deleting a field is a Set with a null value. On the local profile the field becomes
            // JSON null rather than being removed.
            await SetProfileField(selector, null, ct);
        }

        public async Task DeleteProfileField(string selector, string scope, CancellationToken ct)
        {
            await DeleteProfileField(selector, scope, Credential.Me, ct);
        }

        public async Task DeleteProfileField(string selector, string scope, Credential credential, CancellationToken ct)
        {
            await SetProfileField(selector, null, scope, credential, ct);
        }

        // <summary>
        // Deletes the full profile from the server. This cannot be undone. For single fields, use DeleteProfileField()
        // </summary>
        //
        // <param name=`scope:`>
        // Scope string that identified which profile we want from the server.
        // If no scope is provided, the function will use "storage" scope.
        // </param>
        //
        // <param name=`credential:`>
        // The `Credential` object that selects which player profile we are deleting.
        // To preserve user's data the server may not allow the game to modify a user's profile and block delete requests if needed.
        // </param>
        public async Task DeleteProfile(CancellationToken ct)
        {
            // With no scope given, the whole "storage" profile of Credential.Me is deleted. The
            // cached Profile in the profiles dictionary is not cleared.
            await DeleteProfile("storage", ct);
        }

        public async Task DeleteProfile(string scope, CancellationToken ct)
        {
            await DeleteProfile(scope, Credential.Me, ct);
        }

        public async Task DeleteProfile(string scope, Credential credential, CancellationToken ct)
        {
            using (var request = StorageApi.PostDeleteProfileRequest(Session, credential, scope))
            {
                await Federation.SendRequest(request, ct);
            }
        }

        // <summary>
        // Deletes a raw data value.
        // Instead of using `PostData` with a null variable, simply delete it using this function.
        // </summary>
        //
        // <param name=`key:`>
        // Key that selects the data to be accessed.
        // For one player this has to be unique so the system can find the right data.
        // </param>
        //
        // <param name=`scope:`> A name of the storage profile. </param>
        //
        // <param name=`credential:`> Credential object associated with the action </param>
        public async Task DeleteData(string key, CancellationToken ct)
        {
            await DeleteData(key, "storage", Credential.Me, ct);
        }

        public async Task DeleteData(string key, string scope, Credential credential, CancellationToken ct)
        {
            using (var request = StorageApi.DeleteDataRequest(Session, credential, scope, key))
            {
                await Federation.SendRequest(request, ct);
            }
        }

        // <summary>
        // Gets raw data from the server.
        // The Storage API uses the `key` to locate the data in the single player's storage environment.
        // </summary>
        //
        // <param name=`key:`> A reference to the data you want to access.</param>
        // <param name=`scope:`> A name of the storage profile.</param>
        // <param name=`credentials:`> Credential object associated with the action</param>
        public async Task<byte[]> GetData(string key, string scope, Credential credential, CancellationToken ct)
        {
            using (var request = StorageApi.GetDataRequest(Session, credential, scope, key))
            {
                HttpResponseMessage response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        // <summary>
        // Gets raw data from the server and decode it from base64 string.
        // The Storage API uses the `key` to locate the data in the single player's storage environment.
        // </summary>
        // <param name=`key:`> A reference to the data you want to access.</param>
        // <param name=`scope:`> A name of the storage profile.</param>
        // <param name=`credentials:`> Credential object associated with the action</param>
        public async Task<byte[]> GetDataAndDecodeFromBase64String(string key, string scope, Credential credential, CancellationToken ct)
        {
            // This reads the same resource as GetData, but expects the body to be UTF-8 base64
            // text. A body that is not valid base64 makes Convert.FromBase64String throw a
            // FormatException.
            using (var request = StorageApi.GetDataRequest(Session, credential, scope, key))
            {
                HttpResponseMessage response = await Federation.SendRequest(request, ct);
                byte[] rawByteResponse = await response.Content.ReadAsByteArrayAsync();
                string stringResponse = Encoding.UTF8.GetString(rawByteResponse);
                return System.Convert.FromBase64String(stringResponse);
            }
        }

        // <summary>
        // Sets raw data on the server encoded as a base64 string.
        // The Storage API uses the `key` to locate the data in the single player's storage environment.
        // If data is overwritten with another request of this type, the old data is erased completely.
        // </summary>
        // <param name=`key:`> A reference to the data you want to access.</param>
        // <param name=`data:`> The data to be sent to the server, that will be encoded before being sent.</param>
        // <param name=`scope:`> A name of the storage profile.</param>
        // <param name=`credentials:`> Credential object associated with the action</param>
        public async Task PutDataAndEncodeToBase64String(string key, byte[] data, string scope, Credential credential, CancellationToken ct)
        {
            // The bytes are sent as base64 text, so they can only be read back with
            // GetDataAndDecodeFromBase64String. For example, bytes {1,2,3} are stored as "AQID". A
            // null data argument throws an ArgumentNullException before any request is made.
            string stringData = System.Convert.ToBase64String(data);
            using (var request = StorageApi.PutDataRequest(Session, credential, scope, key, stringData, null))
            {
                await Federation.SendRequest(request, ct);
            }
        }

        // <summary>
        // Get a list of matches for the current game.
        // This list returns a json string.
        // </summary>
        //
        // <param name=`name:`> Name of the match to retrieve. </param>
        // <param name=`limit:`> Max number of matches to retrieve.</param>
        // <param name=`include_fields:`>
        // Selector string that identified which field we want from the profile on the server.
        // Each selectors need to be separated using a space, EX: `standard money.gold standard.level`
        // </param>
        public async Task<string> GetMatches(string name, int limit, string include_fields, CancellationToken ct)
        {
            using (var request = StorageApi.GetMatchesRequest(Session, name, limit, include_fields, null))
            {
                HttpResponseMessage response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsStringAsync();
            }
        }

        // <summary>
        // Sets the visibility object so that the visibility of all call can be changed.
        // If the visibility value is null, nothing is sent to the server.
        // </summary>
        public async Task SetVisibilityObject(string selector, StorageApi.Visibility? visibility, CancellationToken ct)
        {
            // A null visibility skips the network call entirely, and the task completes without
            // error.
            if (visibility.HasValue)
            {
                using (var request = StorageApi.SetVisibilityObject(Session, selector, visibility.Value))
                {
                    await Federation.SendRequest(request, ct);
                }
            }
        }

        public async Task<string> GetVisibilityObject(CancellationToken ct)
        {
            using (var request = StorageApi.GetVisibilityObject(Session))
            {
                HttpResponseMessage response = await Federation.SendRequest(request, ct);
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
