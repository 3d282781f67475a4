/*
 * Sends profanity-list requests built by ProfanityApi through the session. Adding and removing
 * words discard the reply, listing wraps the reply object in a Profanity, and filtering wraps it
 * in a FilteredMessage along with the original language and text.
 */
using EngineOnline.OnlinePlatform;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.OnlinePlatform
{
    public class ProfanityService : Service
    {
        /// <summary>
        /// isBadWord is passed on to ProfanityApi.AddWord. Errors from JsonRequest propagate to the
        /// caller.
        /// </summary>
        public async Task AddWord(string word, string language, bool isBadWord, CancellationToken ct)
        {
            using (var request = ProfanityApi.AddWord(this.Session, word, language, isBadWord))
            {
                await this.Session.JsonRequest(request, ct);
            }
        }

        public async Task RemoveWord(string word, string language, CancellationToken ct)
        {
            using (var request = ProfanityApi.RemoveWord(this.Session, word, language))
            {
                await this.Session.JsonRequest(request, ct);
            }
        }

        public async Task<Profanity> ShowWords(CancellationToken ct)
        {
            using (var request = ProfanityApi.ShowWords(this.Session))
            {
                var response = await this.Session.JsonRequest(request, ct);
                var words = response.Token as JObject;

                return new Profanity(words);
            }
        }

        public async Task<FilteredMessage> FilterMessage(string language, string message, CancellationToken ct)
        {
            using (var request = ProfanityApi.FilterMessage(this.Session, language, message))
            {
                var response = await this.Session.JsonRequest(request, ct);
                var filterJson = response.Token as JObject;

                // A cancellation seen after the reply arrives returns null instead of a
                // FilteredMessage.
                if (ct.IsCancellationRequested)
                    return null;

                return new FilteredMessage(filterJson, language, message);
            }
        }
    }
}
