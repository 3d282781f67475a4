/*
 * Keeps one part of a user's online profile as a JSON object, reading it from and writing it to a
 * storage service through the session's federation. Each section has a selector naming its place
 * in the profile and optional include fields that narrow what is read and, for merges, what is
 * written. Load, Delete and Save run through task helper fields, and the string kept after each
 * load or save is compared with the current object to decide whether a save is needed. The static
 * LoadSections and SaveSections put several sections that share one session and credential into a
 * single read or merge request, cutting each section's part out of, or into, one combined profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Net.Http.Headers;
using StorageApi = EngineOnline.OnlinePlatform.StorageApi;

using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform
{
	public abstract class ProfileSection
	{
		private Profile Profile { get; set; }
		public Session Session { get => Profile.Session; }
		public Credential Credential { get => Profile.Credential; }

		/// <summary>
		/// Passed unchanged into the set request built by SaveImplementation; DeleteImplementation
		/// and SaveSections do not send it.
		/// </summary>
		public bool AlertKairos { get; set; } = false;

		/// <summary>
		/// Names one top-level key of the section's object; loads request ReadOnly fields, but
		/// merge saves leave them out.
		/// </summary>
		public struct Field
		{
			public string FieldName { get; }
			public bool ReadOnly { get; }

			public Field(string fieldName, bool readOnly = false)
			{
				FieldName = fieldName;
				ReadOnly = readOnly;
			}
		}

		public bool IsModified
		{
			get
			{
				// Compares the string kept at the last load, set or save with the current object's
				// compact form, both passed through Json.NormalizeJsonString first.
				return Json.NormalizeJsonString(SavedProfileString) != Json.NormalizeJsonString(ProfileString);
			}
		}

		public bool IsLoaded { get; protected set; }
		public virtual bool IsReadOnly { get => false; }
		/// <summary>
		/// Empty means the whole object under the selector is the section; otherwise only these
		/// keys are requested and copied in.
		/// </summary>
		protected List<Field> includeFields = new List<Field>();
		internal IReadOnlyList<Field> IncludeFields { get => includeFields.AsReadOnly(); }

		public virtual string Scope { get => "storage_ro storage"; }
		public virtual StorageApi.Visibility? Visibility { get => StorageApi.Visibility.Restricted; }

		public virtual JObject JsonProfile { get; protected set; }
		public string Selector { get; private set; }

		/// <summary>
		/// LoadSections also runs each section's work through this same loadTask, so a batch load
		/// and a single Load use one helper.
		/// </summary>
		private SharedTask loadTask = new SharedTask(false);
		private SharedTask deleteTask = new SharedTask(false);
		private NonConcurrentTask saveTask = new NonConcurrentTask(1);
		/// <summary>
		/// Set from the response by Load, Delete and Save; LoadSections sets it to null, so a save
		/// after a batch load passes a null tag.
		/// </summary>
		private EntityTagHeaderValue etag;

		protected ProfileSection(Profile profile, string selector)
		{
			Profile = profile;
			Selector = selector;
			IsLoaded = false;
		}

		~ProfileSection()
		{
			if (JsonProfile != null)
			{
				JsonProfile = null;
			}
		}

		/// <summary>
		/// The caller attributes are passed on explicitly so Federation.SendRequest receives the
		/// original call site rather than this wrapper.
		/// </summary>
		public Task Load(CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0) => Load(Scope, ct, file, member, line);

		public Task Load(string scope, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			return loadTask.RunTask(() => LoadImplementation(scope, ct, file, member, line));
		}

		protected virtual async Task LoadImplementation(string scope, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			// Asks for this section's selector and only its include field names, an empty list
			// when it has none.
			using (var request = StorageApi.GetProfileRequest(Session, Credential, scope, Selector, includeFields.Select(x => x.FieldName).ToList()))
			{
				try
				{
					var response = await Session.Federation.SendRequest(request, ct, file, member, line);
					var profile = await response.Content.ReadAsStringAsync();
					SetProfile(profile, response.Headers.ETag);
				}
				catch (OnlineRequestFailedException e)
				{
					// A not found or forbidden reply is taken as a profile that does not exist yet
					// and is created by a save; other failures propagate.
					if (ShouldCreateProfile(e.Response))
					{
						await CreateProfile(ct);
					}
					else
					{
						throw;
					}
				}
			}
			// Also runs after CreateProfile, once its save has gone through, so the created section
			// is marked loaded and unmodified.
			SavedProfileString = ProfileString;
			IsLoaded = true;
		}

		public Task Delete(CancellationToken ct, string scope, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			return deleteTask.RunTask(() => DeleteImplementation(ct, scope, file, member, line));
		}

		protected async Task DeleteImplementation(CancellationToken ct, string scope, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			// Sends an empty body with the Delete operation and no visibility; afterwards the
			// local object is empty and the new ETag is kept.
			using (var request = StorageApi.SetProfileRequest(Session, Credential, scope, "", Selector, null, StorageApi.Operation.Delete))
			{
				var response = await Session.Federation.SendRequest(request, ct, file, member, line);
				await response.Content.ReadAsStringAsync();
				SetProfile("{}", response.Headers.ETag);
			}
		}

		protected virtual string SavedProfileString { get; set; }
		protected virtual string ProfileString
		{
			get
			{
				// Yields null while no object is held, which CreateProfile checks for.
				return JsonProfile?.ToCompactString();
			}
			set
			{
				JsonProfile = Json.LoadObject(value);
			}
		}

		protected virtual EntityTagHeaderValue Etag
		{
			get
			{
				return etag;
			}
			set
			{
				etag = value;
			}
		}

		protected virtual bool ShouldCreateProfile(HttpResponseMessage response)
		{
			// A null response gives false, since a null status equals neither code.
			return response?.StatusCode == HttpStatusCode.NotFound || response?.StatusCode == HttpStatusCode.Forbidden;
		}

		/// <summary>
		/// Every overload leads to the last one; the defaults are a Set operation that sends the
		/// stored ETag.
		/// </summary>
		public virtual Task Save(CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
			=> Save(true, ct, file, member, line);

		public virtual Task Save(bool useEtag, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
			=> Save(StorageApi.Operation.Set, useEtag, ct, file, member, line);

		public virtual Task Save(StorageApi.Operation operation, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
			=> Save(operation, true, ct, file, member, line);

		/// <summary>
		/// Unlike the load and delete helpers, the cancellation token is also given to the task
		/// helper itself.
		/// </summary>
		public virtual Task Save(StorageApi.Operation operation, bool useEtag, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
			=> saveTask.RunTask(() => SaveImplementation(operation, useEtag, ct, file, member, line), ct);

		protected virtual async Task SaveImplementation(StorageApi.Operation operation, bool useEtag, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			// An unmodified section returns without sending any request.
			if (!IsModified)
			{
				return;
			}
			string profileString = ProfileString;
			if (operation == StorageApi.Operation.Merge)
			{
				JObject jsonProfile = new JObject();
				// Only writable include fields are sent: with fields a (writable) and b
				// (read-only) and an object {"a":1,"b":2,"c":3}, the body is {"a":1}; with no
				// include fields the body is {}.
				var fieldNames = IncludeFields.Where(x => x.ReadOnly == false).Select(x => x.FieldName);
				foreach (var fieldName in fieldNames)
				{
					jsonProfile[fieldName] = JsonProfile[fieldName];
				}
				profileString = jsonProfile.ToCompactString();
			}

			// When useEtag is false a null tag is passed instead of the stored one.
			using (var request = StorageApi.SetProfileRequest(Session, Credential, Scope, profileString, Selector, Visibility, operation, useEtag ? Etag : null, AlertKairos))
			{
				try
				{
					var response = await Session.Federation.SendRequest(request, ct, file, member, line);
					// Any status other than 200, including other success codes, is turned into
					// OnlineRequestFailedException.
					if (response.StatusCode != HttpStatusCode.OK)
					{
						throw new OnlineRequestFailedException($"[{request.Session?.FedId}] Request failed with code {response.StatusCode} failed when trying to save profile section {Selector}", response, request);
					}
					response.EnsureSuccessStatusCode();
					Etag = response.Headers.ETag;
					// For a merge this is the reduced object that was sent, not the full section.
					SavedProfileString = profileString;
				}
				catch (OperationCanceledException e)
				{
					throw;
				}

			}
		}

		public async virtual Task CreateProfile(CancellationToken ct)
		{
			// An object already held is kept; otherwise an empty one is created so the save has a
			// body.
			if (ProfileString is null)
			{
				ProfileString = "{}";
			}
			await Save(ct);
		}

		protected void SetProfile(string profile, EntityTagHeaderValue etag)
		{
			// The same string becomes both current and saved, so the section reads as unmodified
			// right after.
			ProfileString = profile;
			SavedProfileString = profile;
			Etag = etag;
			IsLoaded = true;
		}

		private static Session ExtractSession(List<ProfileSection> sections)
		{
			// Single throws unless the list holds exactly one distinct session, so an empty list
			// or mixed sessions fail before any request.
			return sections.Select(x => x.Session).Distinct().Single();
		}

		private static Credential ExtractCredential(List<ProfileSection> sections)
		{
			return sections.Select(x => x.Credential).Distinct().Single();
		}

		private static string ExtractScopes(List<ProfileSection> sections)
		{
			List<string> scopes = new List<string>();
			sections.ForEach((ProfileSection section) =>
			{
				// Union keeps first-seen order and drops repeats: "storage_ro storage" and
				// "storage admin" give "storage_ro storage admin".
				scopes = scopes.Union(section.Scope.Split(' ')).ToList();
			});

			return string.Join(" ", scopes);
		}

		public static async Task LoadSections(List<ProfileSection> sections, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			var session = ExtractSession(sections);
			var credential = ExtractCredential(sections);
			var scopes = ExtractScopes(sections);

			var includeFields = new HashSet<string>();
			foreach (var section in sections)
			{
				var selector = section.Selector;
				if ((section.IncludeFields?.Count ?? 0) == 0)
				{
					includeFields.Add(selector);
				}
				else
				{
					// Field paths join selector and field name with a dot, for example "settings"
					// and "audio" give "settings.audio"; an empty selector gives just "audio".
					section.IncludeFields.ForEach(x => includeFields.Add(selector + (!string.IsNullOrEmpty(selector) ? "." : "") + x.FieldName));
				}
			}

			// One request with an empty selector covers every section, using the full paths built
			// above.
			using (var request = StorageApi.GetProfileRequest(session, credential, scopes, "", includeFields.ToList()))
			{
				async Task<JObject> SendRequest()
				{
					var response = await session.Federation.SendRequest(request, ct, file, member, line);
					var profile = await response.Content.ReadAsStringAsync();
					return Json.LoadObject(profile);
				}

				// Started once and awaited by every section, so there is a single round trip and a
				// failure reaches every section's task.
				var requestTask = SendRequest();

				var loadSectionTasks = sections.Select(async (section) =>
				{
					await section.loadTask.RunTask(async () =>
					{
						string loadedSubSectionString = null;
						string selector = section.Selector;
						JObject sectionProfile = null;
						try
						{
							// Only a not found or forbidden answer leaves the section loaded as an
							// empty object; any other failure is passed on to the caller.
							sectionProfile = await requestTask;
							ct.ThrowIfCancellationRequested();
						}
						catch (OnlineRequestFailedException e)
						{
							if (!section.ShouldCreateProfile(e.Response))
							{
								throw;
							}
						}
						if ((section.IncludeFields?.Count ?? 0) == 0)
						{
							// Without include fields the whole subtree at the selector is taken; a
							// missing path yields null and the section becomes "{}".
							loadedSubSectionString = sectionProfile?.SelectToken(selector)?.ToCompactString();
						}
						else if (sectionProfile != null)
						{
							var loadedSubSection = new JObject();
							foreach (var field in section.IncludeFields)
							{
								var jsonPath = selector + (!string.IsNullOrEmpty(selector) ? "." : "") + field.FieldName;
								var fieldToken = sectionProfile.SelectToken(jsonPath);
								if (fieldToken != null)
								{
									// Fields absent from the reply are left out instead of being
									// stored as null.
									loadedSubSection[field.FieldName] = fieldToken;
								}
							}
							loadedSubSectionString = loadedSubSection.ToCompactString();
						}

						// An empty array is treated like a missing result, and both leave the
						// section holding "{}".
						if (loadedSubSectionString != null && loadedSubSectionString != "[]")
						{
							// A batch read keeps no ETag for the section.
							section.SetProfile(loadedSubSectionString, null);
						}
						else
						{
							section.SetProfile("{}", null);
						}
					});
				}).ToList();

				await Task.WhenAll(loadSectionTasks);
			}
		}

		public static async Task SaveSections(List<ProfileSection> sections, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			var session = ExtractSession(sections);
			var credential = ExtractCredential(sections);
			var scopes = ExtractScopes(sections);

			// A lazy query, so each loop over it evaluates IsModified again.
			var sectionsToSave = sections.Where(section => section.IsModified);
			JObject jsonProfile = new JObject();
			foreach (var section in sectionsToSave)
			{
				// Walks or creates nested objects along the dotted selector, for example "a.b"
				// builds {"a":{"b":{}}}, and then puts there the section's whole object, or only its
				// writable include fields when it has some.
				var jsonProfileSection = jsonProfile;
				if (!string.IsNullOrEmpty(section.Selector))
				{
					var selectorParts = section.Selector.Split('.');
					foreach (var key in selectorParts)
					{
						if (!jsonProfileSection.TryGetValue(key, out var value))
						{
							value = new JObject();
							jsonProfileSection[key] = value;
						}
						jsonProfileSection = value as JObject;
					}
					if (section.IncludeFields.Count == 0)
					{
						// Swaps the placeholder object for the section's own object at that place
						// in the combined profile.
						jsonProfileSection.Replace(section.JsonProfile);
					}
				}

				var fieldNames = section.IncludeFields.Where(x => x.ReadOnly == false).Select(x => x.FieldName);
				foreach (var fieldName in fieldNames)
				{
					// Writable include fields are copied into the section's place, so a field
					// missing from the section's object is written as null.
					jsonProfileSection[fieldName] = section.JsonProfile[fieldName];
				}
			}
			string profileString = jsonProfile.ToCompactString();

			// One merge for all sections, with no selector, visibility or ETag.
			using (var request = StorageApi.SetProfileRequest(session, credential, scopes, profileString, null, null, StorageApi.Operation.Merge))
			{
				try
				{
					var response = await session.Federation.SendRequest(request, ct, file, member, line);
					if (response.StatusCode != HttpStatusCode.OK)
					{
						throw new OnlineRequestFailedException($"[{credential}] Request failed with code {response.StatusCode} failed when trying to saving profile section", response, request);
					}

					response.EnsureSuccessStatusCode();
					// Only after a 200 reply do the modified sections take their current string as
					// saved; on failure they stay modified.
					foreach (var section in sectionsToSave)
					{
						section.SavedProfileString = section.ProfileString;
					}
				}
				catch (OperationCanceledException e)
				{
					throw;
				}
			}
		}
	}
}
