/*
 * Supplies xUnit theory rows from a JSON file, where each inner array of a JSON array of arrays
 * becomes the argument list for one test run. Either the whole file holds that array or a named
 * top-level property does.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit.Sdk;

namespace GARLEREX.Library.Code.Testing
{
    public class JsonFileDataAttribute : DataAttribute
    {
        private readonly string _filePath;
        private readonly string _propertyName;

        /// <summary>
        /// Chains to the two-argument constructor with no property name, so the whole file is used
        /// as the data.
        /// </summary>
        public JsonFileDataAttribute(string filePath) : this(filePath, null)
        { }

        public JsonFileDataAttribute(string filePath, string propertyName = null)
        {
            _filePath = filePath;
            _propertyName = propertyName;
        }

        public override IEnumerable<object[]> GetData(MethodInfo testMethod)
        {
            if (testMethod == null)
            {
                throw new ArgumentNullException(nameof(testMethod));
            }

            // Ammend path as relative if needed
            var path = Path.IsPathRooted(_filePath) ? _filePath : Path.GetRelativePath(Directory.GetCurrentDirectory(), _filePath);

            if (!File.Exists(path))
            {
                // A missing file fails data gathering with ArgumentException instead of producing
                // no rows.
                throw new ArgumentException($"Could not find file at path: {path}");
            }

            var fileData = File.ReadAllText(_filePath);
            if (string.IsNullOrEmpty(_propertyName))
            {
                //whole file is the data
                return JsonConvert.DeserializeObject<List<object[]>>(fileData);
            }

            //only use the specified property as the data
            var allData = JObject.Parse(fileData);
#pragma warning disable CA1307 // Specify StringComparison for clarity
            // Looks up the top-level property by its exact name.
            var data = allData[_propertyName];
#pragma warning restore CA1307 // Specify StringComparison for clarity
            return data.ToObject<List<object[]>>();
        }
    }
}
