/*
 * Fills placeholders in a text by replacing every occurrence of each dictionary key with its
 * value's ToString(), key by key; null or empty text comes back unchanged.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Authentication.BusinessService.Common
{
    [ExcludeFromCodeCoverage]
    public static class StringExtension
    {
        public static string FindandReplace(this string inputText, IDictionary<string, object> placeHolderValues)
        {
            if (string.IsNullOrEmpty(inputText))
                return inputText;

            return placeHolderValues.Keys.Aggregate(inputText, (current, key) => current.Replace(key, placeHolderValues[key].ToString()));
        }
    }

}
