/*
 * Adds a parameter whose value comes from a callback, storing an empty string when the callback
 * returns null so the key is always present.
 */
using System;
using System.Collections.Generic;

namespace Moonlit.FzCloudPrint
{
    public static class DictionaryUtility
    {
        public static void AddKeyOrDefault(this Dictionary<string, string> parameters, string key, Func<string> getValue)
        {
            var val = getValue();
            if (val != null)
            {
                parameters.Add(key, val);
            }
            else
            {
                parameters.Add(key, "");
            }
        }
    }
}
