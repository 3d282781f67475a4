/*
 * Builds GroupChat requests for the chat word list: adding, removing and listing words, and
 * filtering a message. Each method only returns a FedRequestMessage; sending it is left to the
 * caller. Word and language are escaped, because they form path segments.
 */
using System;
using System.Net.Http;

namespace EngineOnline.OnlinePlatform
{
	public static class ProfanityApi
	{
		public static FedRequestMessage AddWord(Session session, string word, string language, bool isBadWord)
		{
			word = Uri.EscapeDataString(word);
			language = Uri.EscapeDataString(language);

			string requestString = @"chat/words/" + language + "/" + word;
			// The GroupChat service is given, so this relative path is resolved through it.
			var request = new FedRequestMessage(OnlineService.GroupChat, requestString, session, "chat_admin");
			request.Method = HttpMethod.Post; 
			// bool.ToString gives "True" or "False"; being a POST, the value goes in the body.
			request.Parameters["bad"] = isBadWord.ToString();
			return request;
		}

		public static FedRequestMessage RemoveWord(Session session, string word, string language)
		{
			// Unlike AddWord, this escapes through MoreUri.EscapeLongDataString.
			word = MoreUri.EscapeLongDataString(word);
			language = MoreUri.EscapeLongDataString(language);

			string requestString = @"chat/words/" + language + "/" + word + "/delete";
			var request = new FedRequestMessage(OnlineService.GroupChat, requestString, session, "chat_admin");
			request.Method = HttpMethod.Post;
			return request;
		}

		public static FedRequestMessage ShowWords(Session session)
		{
			const string requestString = @"chat/words";
			var request = new FedRequestMessage(OnlineService.GroupChat, requestString, session, "chat_admin");
			request.Method = HttpMethod.Get;
			return request;
		}

		public static FedRequestMessage FilterMessage(Session session, string language, string message)
		{
			// An empty language drops the segment: "chat/words/filter" versus
			// "chat/words/en/filter".
			var langStr = string.IsNullOrEmpty(language) ? string.Empty : "/" + language;
			string requestString = @"chat/words" + langStr + "/filter";
			var request = new FedRequestMessage(OnlineService.GroupChat, requestString, session, "chat");
			// Being a POST, the message text travels in the body rather than the URL.
			request.Parameters.Add("message", message);
			request.Method = HttpMethod.Post;
			return request;
		}
	}
}
