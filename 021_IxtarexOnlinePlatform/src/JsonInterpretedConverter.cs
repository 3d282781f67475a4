/*
 * Serializes any value to JSON behind the "_json_:" prefix, so 5 becomes "_json_:5" and "red"
 * becomes "_json_:\"red\"".
 */
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    public class JsonInterpretedConverter : ICustomPropertiesValueConverter
    {
        public const string Prefix = "_json_:";
        public JsonInterpretedConverter()
        {
        }

        public string Convert(object value)
        {
            return Prefix + JsonConvert.SerializeObject(value);
        }
    }
}
