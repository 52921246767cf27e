// Replacement for SimpleJSON.NET (not served): only the members the game calls.
using Newtonsoft.Json;

namespace SimpleJSON
{
    public static class JSONEncoder
    {
        /// <summary>JSON text of a plain tree: null, string, bool, numbers, lists and string-keyed dictionaries.</summary>
        public static string Encode(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.None);
        }
    }
}
