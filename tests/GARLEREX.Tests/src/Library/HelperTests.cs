/*
 * Exercises the library's helper classes through their public entry points: building connection
 * strings from configuration, generating random test data, formatting and JSON serialisation,
 * creating instances by type name, and the JsonFileData attribute that feeds xUnit theories from
 * JSON files. Each test builds its own inputs, so no state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GARLEREX.Library.Code.Helpers;
using GARLEREX.Library.Code.Testing;
using GARLEREX.Library.Helpers;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Xunit;

namespace GARLEREX.Tests.Library
{
    public class HelperTests
    {
        /// <summary>
        /// Builds a fresh in-memory configuration on every call, so the same dictionary can be
        /// changed between calls and each result reflects only its current contents.
        /// </summary>
        private static IConfiguration Config(Dictionary<string, string> values) =>
            new ConfigurationBuilder().AddInMemoryCollection(values).Build();

        [Fact]
        public void SqlConnectionStringTakesTheDbPasswordOverride()
        {
            var values = new Dictionary<string, string> { ["ConnectionStrings:Hunts"] = "Data Source=db.local;Initial Catalog=Hunts;User ID=app;Password=fromfile" };

            Assert.Contains("Password=fromfile", SqlServerHelper.GetConnectionString<HelperTests>(Config(values), "Hunts"));

            // Adding DbPassword after the first call shows that the helper replaces the Password
            // part of the stored string while keeping the other parts, such as Initial Catalog.
            values["DbPassword"] = "fromsecret";
            var overridden = SqlServerHelper.GetConnectionString<HelperTests>(Config(values), "Hunts");
            Assert.Contains("Password=fromsecret", overridden);
            Assert.Contains("Initial Catalog=Hunts", overridden);

            // When no connection string exists under the name, the helper throws
            // ArgumentNullException rather than returning an empty string.
            Assert.Throws<ArgumentNullException>(() => SqlServerHelper.GetConnectionString<HelperTests>(Config(new Dictionary<string, string>()), "Hunts"));
        }

        [Fact]
        public void RandomDataStaysWithinItsRanges()
        {
            // Two hundred draws give the range checks many chances to catch an out-of-range value,
            // where a single draw could pass by luck.
            for (var i = 0; i < 200; i++)
            {
                Assert.InRange(RandomDataHelper.RandomId(), 1, 499999);
                var amount = RandomDataHelper.RandomAmount();
                Assert.InRange(amount, 0m, 1000m);
                // Rounding to two places must leave the amount unchanged, so amounts never carry
                // more than cents.
                Assert.Equal(Math.Round(amount, 2), amount);
            }
            var email = RandomDataHelper.RandomEmail("Anne", "Smith");
            // The email prefix is the first and last name lower-cased and joined, so Anne and
            // Smith give annesmith.
            Assert.StartsWith("annesmith@", email);
            Assert.Contains(RandomDataHelper.RandomState(), new[] { "AZ", "CA", "NV", "CO", "UT", "NM" });
            Assert.Matches(@"^\d{3}-\d{3}-\d{4}$", RandomDataHelper.RandomPhoneNumber());
            Assert.Matches(@"^\d{5}$", RandomDataHelper.RandomAdrressPostalCode());
        }

        private class Node
        {
            public string Name { get; set; }
            public Node Parent { get; set; }
        }

        [Fact]
        public void GeneralHelperFormatsTheWayTheAppCallsIt()
        {
            var nl = Environment.NewLine;
            Assert.Equal(nl, GeneralHelper.FormatWithNewLineTabs());
            Assert.Equal(nl + nl, GeneralHelper.FormatWithNewLineTabs(2));
            Assert.Equal(nl + nl + "\t", GeneralHelper.FormatWithNewLineTabs(2, 1));

            var node = new Node { Name = "child" };
            // The node refers to itself, so serialising it succeeds only because the Parent loop
            // is skipped. The expected output holds Name alone, preceded by a new line.
            node.Parent = node;
            Assert.Equal(nl + "{\"Name\":\"child\"}", node.NewtonsoftJsonStringify());
            // Null serialises to the JSON literal null with no leading new line, unlike objects.
            Assert.Equal("null", GeneralHelper.NewtonsoftJsonStringify(null));
            Assert.StartsWith(nl + "{" + nl, GeneralHelper.NewtonsoftJsonStringify(new Node(), Formatting.Indented));
            Assert.StartsWith(nl + "{", GeneralHelper.JsonStringify(new Node { Name = "x" }));

            Assert.True(GeneralHelper.ToBool("YES"));
            Assert.True(GeneralHelper.ToBool(" True "));
            // Words such as YES and True count as true, with surrounding spaces and case ignored.
            // Both "1" and null are false.
            Assert.False(GeneralHelper.ToBool("1"));
            Assert.False(GeneralHelper.ToBool(null));

            // An unknown resource name yields an empty string rather than an exception.
            Assert.Equal(string.Empty, GeneralHelper.GetFileFromResource(Assembly.GetExecutingAssembly(), "no.such.resource"));
            Assert.Throws<DivideByZeroException>(() => GeneralHelper.ForceException());
        }

        [Fact]
        public void ClassHelperCreatesInstancesByName()
        {
            // The type is found by its full name and built with the given string as its
            // constructor argument, as the parsed Host shows. An unknown name returns null.
            var created = ClassHelper.GetInstanceInAssembly(typeof(Uri).FullName, "https://example.local/");
            Assert.Equal("example.local", ((Uri)created).Host);
            Assert.IsType<Node>(new ClassHelper().GetInstance<Node>(typeof(Node).AssemblyQualifiedName));
            Assert.Null(ClassHelper.GetInstanceInAssembly("No.Such.Type"));
        }

        /// <summary>
        /// Rows come from both files, and each row's three values bind to a, b and sum in that
        /// order.
        /// </summary>
        [Theory]
        [JsonFileData("data/sums.json")]
        [JsonFileData("data/sums-by-kind.json", "negative")]
        public void JsonFileDataFeedsTheory(long a, long b, long sum)
        {
            Assert.Equal(sum, a + b);
        }

        [Fact]
        public void JsonFileDataRejectsAMissingFile()
        {
            var method = typeof(HelperTests).GetMethod(nameof(JsonFileDataFeedsTheory));
            // ToList forces enumeration, so the ArgumentException for the missing file is raised
            // inside the lambda even if GetData yields its rows lazily.
            Assert.Throws<ArgumentException>(() => new JsonFileDataAttribute("data/absent.json").GetData(method).ToList());
        }
    }
}
