/*
 * Reads HTTP content fully and decodes it as UTF-8 text for debugging, giving an empty string when
 * there is no content.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Ixtarex.OnlinePlatform
{
    public static class FederationResponseExtensions
    {
        public static async Task<string> ToDebugString(this HttpContent content)
        {
            if (content == null)
            {
                return "";
            }
            
            byte[] data = await content.ReadAsByteArrayAsync();
            return Encoding.UTF8.GetString(data);
        }
    }
}
