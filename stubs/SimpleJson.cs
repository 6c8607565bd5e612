// Stand-in for the SimpleJson library (not served by the package registry): a flat JSON object,
// parsed by System.Text.Json. A value's ToString() is its text.
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJson
{
    public class JsonObject : Dictionary<string, object>
    {
        /// <summary>The value at that position, in document order.</summary>
        public object this[int index]
        {
            get
            {
                foreach (object value in Values)
                {
                    if (index-- == 0)
                    {
                        return value;
                    }
                }
                throw new System.ArgumentOutOfRangeException("index");
            }
        }
    }

    public static class SimpleJson
    {
        public static T DeserializeObject<T>(string json)
        {
            JsonObject obj = new JsonObject();
            foreach (JsonProperty p in JsonDocument.Parse(json).RootElement.EnumerateObject())
            {
                obj[p.Name] = p.Value;
            }
            return (T)(object)obj;
        }
    }
}
