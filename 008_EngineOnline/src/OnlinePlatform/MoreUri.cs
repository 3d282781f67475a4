using System;
using System.Linq;
using System.Text;

namespace EngineOnline.OnlinePlatform
{
    public static class MoreUri
    {
        /// <summary>
        /// Method used to encode URI string
        /// </summary>
        /// <param name="dataString">URI data string</param>
        /// <returns>Encoded string</returns>
        /// <remarks>
        /// Do not use Uri.EscapeDataString(dataString) as it looses sync
        /// due to a .NET bug when called with a string size greater than 65519. 
        /// The exception is only triggered under some condition .. hard to reproduce.
        /// The call to EscapeLongDataString is equivalent to Uri.EscapeDataString
        /// !!! If .NET fixes the issue, it must be updated to Uri.EscapeDataString !!!
        /// </remarks>
        public static string EscapeLongDataString(string dataString)
        {
            // Escaping is done in blocks of 4096 characters. For example, 9000 characters give
            // count 2: two full blocks and a 808-character tail.
            const int charsCount = 4096;
            if (dataString.Length > charsCount)
            {
                var stringBuilder = new StringBuilder();

                int count = dataString.Length / charsCount;
                int start = 0;
                // The loop runs count+1 times so the tail is included; when the length is an exact
                // multiple, the last block is empty and adds nothing.
                for (int idx = 0; idx <= count; ++idx)
                {
                    if (idx < count)
                    {
                        // A block boundary that would fall between the two halves of a surrogate pair
                        // is moved back by one character, so the pair is escaped together in the next block.
                        int end = charsCount * (idx + 1);
                        if (char.IsSurrogatePair(dataString, end - 1))
                        {
                            --end;
                        }
                        stringBuilder.Append(Uri.EscapeDataString(dataString.Substring(start, end - start)));
                        start = end;
                    }
                    else
                    {
                        stringBuilder.Append(Uri.EscapeDataString(dataString.Substring(start)));
                    }
                }

                return stringBuilder.ToString();
            }
            else
            {
                return Uri.EscapeDataString(dataString);
            }
        }
    }
}
