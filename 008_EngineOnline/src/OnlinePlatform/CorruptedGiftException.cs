/*
 * Carries the raw JSON of a gift that could not be read, and also puts that JSON in the exception
 * message.
 */
using Newtonsoft.Json.Linq;
using System;

namespace EngineOnline.OnlinePlatform
{
    public class CorruptedGiftException : Exception
    {
        public JObject GiftData { get; private set; }

        public CorruptedGiftException(JObject data) :
            base("Corrupted Gift: " + data)
        {
            GiftData = data;
        }
    }
}
