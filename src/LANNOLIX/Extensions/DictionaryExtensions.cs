using System.Collections.Generic;

namespace LANNOLIX.Extensions
{
    public static class DictionaryExtensions
    {
        public static void AddIfNoKeyExists<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, value);
            }
        }
    }
}
