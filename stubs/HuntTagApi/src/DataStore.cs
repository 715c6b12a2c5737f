// Part of the HuntTag servers' stand-in: the one JSON data file (users, customers with dependents, licences, tags, saved tag responses).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace HuntTagApi
{
    /// <summary>
    /// Customers are kept in the very JSON shape the app reads from customerdata, so they are served
    /// as stored. The file is read once and written back when a tag response is saved.
    /// </summary>
    public class DataStore
    {
        private static readonly JsonSerializerOptions Indented = new JsonSerializerOptions { WriteIndented = true };
        private readonly string _path;
        private readonly JsonObject _root;
        private readonly object _gate = new object();

        public DataStore(string path)
        {
            _path = path;
            _root = JsonNode.Parse(File.ReadAllText(path)).AsObject();
        }

        /// <summary>The user by name, case-insensitively as Cognito matches usernames: (name as stored, password, MFA code, customer id).</summary>
        public (string username, string password, string mfaCode, int customerId)? FindUser(string username)
        {
            lock (_gate)
            {
                var user = Items("users").FirstOrDefault(u => string.Equals((string)u["username"], username, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                {
                    return null;
                }
                return ((string)user["username"], (string)user["password"], (string)user["mfaCode"], (int?)user["customerId"] ?? 0);
            }
        }

        /// <summary>A copy of the account holder's record with its dependents, or null.</summary>
        public JsonObject Customer(int id)
        {
            lock (_gate)
            {
                return FindCustomer(id)?.DeepClone().AsObject();
            }
        }

        /// <summary>Whether the tag is the customer's or one of its dependents'.</summary>
        public bool HasTag(int customerId, string tagId)
        {
            lock (_gate)
            {
                return FindTag(customerId, tagId) != null;
            }
        }

        /// <summary>Replaces the response with the same id (or adds it), marks the tag used when an animal was tagged, and writes the file.</summary>
        public void SaveTagResponse(int customerId, string tagId, JsonObject response)
        {
            lock (_gate)
            {
                var responses = _root["tagResponses"] as JsonArray;
                if (responses == null)
                {
                    _root["tagResponses"] = responses = new JsonArray();
                }
                var old = responses.FirstOrDefault(r => (string)r["id"] == tagId);
                if (old != null)
                {
                    responses.Remove(old);
                }
                responses.Add(response);
                if ((bool?)response["didTagAnimal"] == true)
                {
                    FindTag(customerId, tagId)["isTagUsed"] = true;
                }
                File.WriteAllText(_path, _root.ToJsonString(Indented));
            }
        }

        private IEnumerable<JsonObject> Items(string name, JsonNode parent = null)
        {
            return ((parent ?? _root)[name] as JsonArray ?? new JsonArray()).OfType<JsonObject>();
        }

        private JsonObject FindCustomer(int id)
        {
            return Items("customers").FirstOrDefault(c => (int?)c["id"] == id);
        }

        private JsonObject FindTag(int customerId, string tagId)
        {
            var customer = FindCustomer(customerId);
            if (customer == null)
            {
                return null;
            }
            return Items("dependents", customer).Prepend(customer)
                .SelectMany(c => Items("tags", c))
                .FirstOrDefault(t => (string)t["id"] == tagId);
        }
    }
}
