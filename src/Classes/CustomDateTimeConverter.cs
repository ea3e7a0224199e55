/*
 * Newtonsoft.Json date converter that writes and parses dates with a caller-given format.
 */
using Newtonsoft.Json.Converters;

namespace TorraRo.Classes
{
    public class CustomDateTimeConverter : IsoDateTimeConverter
    {
        public CustomDateTimeConverter(string dateFormat)
        {
            // The same format string applies to both serialization and deserialization.
            DateTimeFormat = dateFormat;
        }
    }
}
