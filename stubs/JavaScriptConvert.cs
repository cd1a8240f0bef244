// Stand-in for JavaScriptConvert, the JSON converter of an early Json.NET release that no served
// Newtonsoft.Json version still has: only the member the library calls, handed on to JsonConvert.
namespace Newtonsoft.Json
{
    public static class JavaScriptConvert
    {
        public static T DeserializeObject<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }
    }
}
