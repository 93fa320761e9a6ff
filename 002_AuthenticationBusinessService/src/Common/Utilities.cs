/*
 * Reads files located relative to the application's base directory, either deserializing their
 * JSON text into a requested type with Newtonsoft.Json or returning the raw text.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Newtonsoft.Json;

namespace Authentication.BusinessService.Common
{
    [ExcludeFromCodeCoverage]
    public class Utilities
    {
        public static T GetObjectFromJson<T>(string filePath)
        {
            // A relative filePath is joined to the base directory, while a rooted filePath
            // replaces it, as Path.Combine does.
            using (var reader = new StreamReader(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, filePath)))
            {
                var jsonText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<T>(jsonText);
            }
        }
        /// <summary>
        /// Returns the raw file text, with the path resolved the same way.
        /// </summary>
        public static string GetContentFromFile(string filePath)
        {
            using (var reader = new StreamReader(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, filePath)))
                return reader.ReadToEnd();
        }
    }

}
