using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EngineOnline.Engine
{
    /// <summary>
    /// Keeps one Database per file and per user, keyed as "path@credential", so the same file
    /// opened for two users yields two separate stores.
    /// </summary>
    public static class PerUserDatabase
    {
        public class DatabaseLoadedArgs
        {
            public Ixtarex.Engine.Database Database { get; }

			public OnlinePlatform.Credential UserCredential { get; }

			public DatabaseLoadedArgs(Ixtarex.Engine.Database database, OnlinePlatform.Credential userCredential)
			{
				Database = database;
				UserCredential = userCredential;
			}
        }

        public static event Action<DatabaseLoadedArgs> DatabaseLoaded;
        public static event Action<OnlinePlatform.Credential> UserDatabasesUnloadedEvent;
        /// <summary>
        /// Unload databases attached to a certain user.
        /// </summary>
        /// <param name="credential">User credential</param>
        public static void UnloadDatabases(OnlinePlatform.Credential credential)
        {
            // Keys are copied to an array first so entries can be removed while walking them.
            var arr = databases.Keys.ToArray();
            foreach (var key in arr)
			{
				if (BelongsToUser(key, credential))
				{
					Ixtarex.Engine.Database database = null;
					databases.TryRemove(key, out database);
				}
			}
            // Raised even when no store matched, so listeners hear of every unload request.
            UserDatabasesUnloadedEvent?.Invoke(credential);
        }

        public static void UnloadDatabase(Ixtarex.Engine.Database db)
        {
            // Finds the key by reference equality; a store not held here leaves the key at its
            // default and nothing is removed.
            var key = databases.FirstOrDefault(x =>
            {
				return x.Value == db;
            }).Key;

			if (key != default)
			{
                // Reuses the db parameter as the out target, so after this call it holds whatever
                // TryRemove returned.
                databases.TryRemove(key, out db);
			}
		}

		/// <summary>
		/// Get all the database attached to a certain user
		/// </summary>
		/// <param name="credential">User credential</param>
		/// <returns>s Pair of database path and database object</returns>
		public static IEnumerable<KeyValuePair<string, Ixtarex.Engine.Database>> GetDatabases(OnlinePlatform.Credential credential)
        {
            // Filters lazily over the live dictionary, so the result reflects the contents when it
            // is enumerated, not when this is called.
            var selected = databases.Where(x => BelongsToUser(x.Key, credential));
            return selected.Select(x => new KeyValuePair<string, Ixtarex.Engine.Database>(GetDatabasePath(x.Key), x.Value));
        }

        /// <summary>
        /// Determine if a path belongs to a certain user
        /// </summary>
        /// <param name="key">Database key string</param>
        /// <param name="credential">User credential</param>
        /// <returns>Boolean stating if the path belongs to the user</returns>
        private static bool BelongsToUser(string key, OnlinePlatform.Credential credential)
        {
            // Matches on the key suffix, so any credential whose text ends another's also matches
            // that other's keys.
            return key.EndsWith(credential);
        }

        /// <summary>
        /// Gets the the database path from the database path and user credential formated string
        /// </summary>
        /// <param name="key">Database path and user credential formated string</param>
        /// <returns>Database path</returns>
        private static string GetDatabasePath(string key)
        {
            // Takes the text before the first '@'; a path that itself contains '@' comes back cut
            // short.
            return key.Split('@')[0];
        }

        /// <summary>
        /// To create a string of the localization key and user credential
        /// </summary>
        /// <param name="path">Database file localization</param>
        /// <param name="credential">User credential</param>
        /// <returns>Database key</returns>
        private static string GetDatabaseKey(string path, OnlinePlatform.Credential credential)
        {
            // For example, path "save.json" and a credential printing as "abc" give the key
            // "save.json@abc".
            return $"{path}@{credential}";
        }

        /// <summary>
        /// Gets or creates a Database for the assigned path and user
        /// </summary>
        /// <param name="path">Database path</param>
        /// <param name="credential">User credential</param>
        /// <returns></returns>
        public static Ixtarex.Engine.Database GetDatabase(string path, OnlinePlatform.Credential credential, bool acceptInvalidCredential = false)
        {
            // Invalid credentials are rejected unless the caller opts in, in which case the store
            // is keyed by the invalid credential's text.
            if (!credential.IsValid && !acceptInvalidCredential)
            {
                throw new InvalidOperationException("PerUserDatabase expects a valid credential");
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException("PerUserDatabase expects a non-null and non-empty path");
            }

			var key = GetDatabaseKey(path, credential);
            // Check and insert are separate steps, so two threads creating the same key at once
            // can both build a store and both raise DatabaseLoaded; the last write wins.
            if (!databases.ContainsKey(key))
            {
                var db = new Ixtarex.Engine.Database()
                {
                    File = path,
                };

                databases[key] = db;
				
                // Raised after the store is in the dictionary, so a handler that calls GetDatabase
                // for the same key gets this store instead of creating another.
                DatabaseLoaded?.Invoke(new DatabaseLoadedArgs(db, credential)); // Call this at the end to avoid circle dependency
			}
            return databases[key];
        }

        /// <summary>
        /// Gets the Database for the assigned key
        /// </summary>
        /// <param name="key">Database key</param>
        /// <returns></returns>
        public static Ixtarex.Engine.Database GetDatabase(string key)
        {
			// Returns null when the key is absent.
			if (databases.ContainsKey(key)) {
				return (databases[key]);
			}
			return null;
		}

		/// <summary>
		/// Gets or creates a Database for the assigned path and user
		/// </summary>
		/// <param name="path">Database path</param>
		/// <param name="credential">User credential</param>
		/// <returns></returns>
		public static Ixtarex.Engine.Database GetDatabase(string path, OnlinePlatform.Credential credential, ref string storredKey, out bool linked)
        {
            // Unlike the other overload, an invalid credential is accepted here without a flag; it
            // just skips the rename and load notice.
            if (string.IsNullOrEmpty(path))
			{
				throw new InvalidOperationException("PerUserDatabase expects a non-null and non-empty path");
			}
            linked = false;
            var key = GetDatabaseKey(path, credential);

            var loading = false;
            if (credential.IsValid)
            {
				if (!databases.ContainsKey(key))
				{
                    // When a store was previously opened under storredKey, it is moved to the new
                    // key so its contents follow the user, for example after the credential
                    // changes from an invalid one to a valid one.
                    if (storredKey != null && databases.TryGetValue(storredKey, out var existingDB))
                    {
                        if (databases.TryRemove(storredKey, out _))
                        {
                            databases.TryAdd(key, existingDB);
                        }
					}
					// Set even when the store was moved over, so listeners still get
					// DatabaseLoaded for the new credential.
					loading = true;
				}
                else
                {
                    // The key already existed for this valid credential, so no load notice is
                    // raised.
                    linked = true;
                }
            }

            // Covers both a new valid key with nothing to move and an invalid credential with no
            // prior store.
            if (!databases.ContainsKey(key))
            {
                var db = new Ixtarex.Engine.Database()
                {
                    File = path,
                };

                databases[key] = db;
			}

            if (loading)
            {
                DatabaseLoaded?.Invoke(new DatabaseLoadedArgs(databases[key], credential)); // Call this at the end to avoid circle dependency
                // linked stays false for an invalid credential, since no load notice was raised.
                linked = true;
            }

            // Hands the current key back so the next call can move the store if the credential has
            // changed.
            storredKey = key;

            return databases[key];			
		}

		static ConcurrentDictionary<string, Ixtarex.Engine.Database> databases = new ConcurrentDictionary<string, Ixtarex.Engine.Database>();
	}
}
