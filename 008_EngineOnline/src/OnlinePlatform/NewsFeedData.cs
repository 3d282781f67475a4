/*
 * Parses a news feed JSON array into NewsFeedItem objects, each with text, links, creation and end
 * dates and an optional set of free-form custom fields. Callers read typed custom values through
 * GetCustomFieldValue, which hands the conversion to CategoryFieldItem.GetAs.
 */
using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace EngineOnline.OnlinePlatform
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class NewsFeedItem
	{
        public string Body { get; internal set; }
        public string RedirectLink { get; internal set; }
        public string YouTubeLink { get; internal set; }
        public string AssetName { get; internal set; }
        public string Title { get; internal set; }
        public string Id { get; internal set; }
        public DateTime CreationDate { get; internal set; }
        public DateTime EndDate { get; internal set; }

        public CategoryFieldItem[] CustomFields { get; set; }

        /// <summary>
        /// Returns default(T) both when the item has no custom fields and when no field has this
        /// exact name, so a missing field and a stored default value look alike.
        /// </summary>
        public T GetCustomFieldValue<T>(string fieldName)
        {
            if (CustomFields == null)
                return default(T);

            var field = CustomFields.FirstOrDefault(x => x.Name == fieldName);
            if (field == null)
                return default(T);

            return field.GetAs<T>();
        }
    }

	public class NewsFeedData
	{
		// Functions

		public NewsFeedData(Newtonsoft.Json.Linq.JToken newsFeedConfiguration)
		{
			// The token must be a JArray; any other token becomes null through the as cast, and
			// Select in FromJson then throws.
			FromJson(newsFeedConfiguration as JArray);
		}

		// Properties

		public List<NewsFeedItem> Items { get; private set; } = new List<NewsFeedItem>();

		// Functions - Private

		private void FromJson(Newtonsoft.Json.Linq.JArray feeds)
		{
			Items.AddRange(feeds.Select(feed => new NewsFeedItem
            {
                AssetName = feed.SafeGetString("asset", ""),
                Body = feed.SafeGetString("body", "").Trim(),
	            RedirectLink = feed.SafeGetString("redirect", ""),
	            Title = feed.SafeGetString("title", "").Trim(),
	            YouTubeLink = feed.SafeGetString("youtube", ""),
	            Id = feed.SafeGetString("news_id", ""),
	            CreationDate = feed.SafeGetDateTime("timestamp", JTokenExtentions.DateTimeFormat.EpochSecondsLong),
	            EndDate = feed.SafeGetDateTime("end_date", JTokenExtentions.DateTimeFormat.ISO8601),
	            CustomFields = (feed["custom_fields"] as JObject)?.Properties().Select(x => new CategoryFieldItem
                {
                    Name = x.Name,
                    Value = x.Value?.ToObject<object>()
                }).ToArray()
            }));
		}
	}
}
