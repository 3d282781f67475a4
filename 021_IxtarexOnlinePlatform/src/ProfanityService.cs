using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
	/// <summary>
	/// Profanity filter calls. Only FilterMessage turns cancellation into null; the others throw.
	/// </summary>
	public class ProfanityService : Service
	{
		/// <summary>
		/// Adds a custom word to profanity filter.
		/// </summary>
		/// <param name="word">Word.</param>
		/// <param name="language">Language.</param>
		/// <param name="isBadWord">If set to <c>true</c> is bad word.</param>
		/// <param name="ct">Ct.</param>
		public async Task AddWord(string word, string language, bool isBadWord, CancellationToken ct)
		{
			using(var request = ProfanityApi.AddWord(Session, word, language, isBadWord))
			{
				await Session.JsonRequest(request, ct);
			}
		}

		/// <summary>
		/// Removes a custom word from profanity filter.
		/// </summary>
		/// <param name="word">Word.</param>
		/// <param name="language">Language.</param>
		/// <param name="ct">Ct.</param>
		public async Task RemoveWord(string word, string language, CancellationToken ct)
		{
			using(var request = ProfanityApi.RemoveWord(Session, word, language))
			{
				await Session.JsonRequest(request, ct);
			}
		}

		/// <summary>
		/// Shows the safe words.
		/// </summary>
		/// <param name="ct">Ct.</param>
		public async Task<Profanity> ShowWords(CancellationToken ct)
		{
			using(var request = ProfanityApi.ShowWords(Session))
			{
				var resp = await Session.JsonRequest(request, ct);
				// If the response is not a JSON object, a null is passed to Profanity.
				return new Profanity(resp.Token as JObject);
			}
		}

		/// <summary>
		/// Checks the message for any bad / offensive words.
		/// </summary>
		/// <param name="language">Language.</param>
		/// <param name="message">Message.</param>
		/// <param name="ct">Ct.</param>
		public async Task<FilteredMessage> FilterMessage(string language, string message, CancellationToken ct)
		{
			using(var request = ProfanityApi.FilterMessage(Session, language, message))
			{
				var resp = await Session.JsonRequest(request, ct);
				var jProf = resp.Token as JObject;
				// A null result means cancelled. The original text and language are kept with the
				// filter result.
				if(ct.IsCancellationRequested)
				{
					return null;
				}
				return new FilteredMessage(jProf, language, message);
			}
		}
	}
}
