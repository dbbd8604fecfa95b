// Stand-in for UnityEngine.JsonUtility, handed on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also writes public properties and dictionaries, which Unity's JsonUtility
        /// leaves out.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
