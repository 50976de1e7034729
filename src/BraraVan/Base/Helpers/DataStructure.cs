using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BraraVan.Base.Helpers
{
    public static class DataStructure
    {
        /// <summary>
        /// A random element picked with the engine's Random; the default value when the list is
        /// empty.
        /// </summary>
        public static T GetRandomElement<T>(this IList<T> list)
        {
            if (list.Count == 0)
                return default(T);
            return list[Random.Range(0, list.Count)];
        }

        public static KeyValuePair<TKey, TValue> GetRandomElement<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
        {
            return dictionary.ElementAt(Random.Range(0, dictionary.Count));
        }
    }
}
