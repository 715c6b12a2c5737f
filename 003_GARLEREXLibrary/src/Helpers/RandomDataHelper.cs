/*
 * Generates sample people, addresses, contact details, amounts and ids for test data. It either
 * picks from fixed arrays or draws random numbers. Each call creates its own Random, and all the
 * pickers go through GetRandomValue.
 */
using System;

namespace GARLEREX.Library.Helpers
{
    public class RandomDataHelper
    {
        static readonly string[] FirstNames = new []{"Michael", "Fred", "George", "Joe", "Susan", "Anne", "Abi", "Jon", "Angela", "Brandon", "Wendy"};
        static readonly string[] LastNames = new []{"Smith", "Jones", "Brown", "Johnson", "Miller", "Davis", "Wilson", "Taylor", "Moore", "Walker", "Harris"};
        static readonly string[] AddressLine1 = new []{"123 E. Fake Street1 St", "124 E. Fake Street1 St", "125 E. Fake Street2 St", "126 E. Fake Street2 St", "127 E. Fake Drive1 Dr","128 E. Fake Drive1 Dr", "129 E. Fake Lane1 Ln", "130 E. Fake Lane1 Ln", "131 E. Fake Bouldevard1 Bvld", "132 E. Fake Bouldevard1 Bvld", "133 E. Fake Bouldevard1 Bvld"}; 
        static readonly string[] CityNames = new []{"City1", "City2", "City3", "City4", "City5", "City6", "City7", "City8", "City9", "City10", "City11"}; 
        static readonly string[] StateNames = new []{"AZ", "CA", "NV", "CO", "UT", "NM"}; 
        static readonly string[] AddressPostalCodeNames = new []{"98765", "87654", "76543", "65432", "54321", "43210"};
        static readonly string[] PhoneNumbers = new []{"123-456-7890", "234-567-8901", "345-678-9012", "456-789-0123", "567-890-1234", "890-123-4567"}; 
        static readonly string[] DomainNames = new []{"@live.com","@gmail.com","@outlook.com","@yahoo.com","@protonmail.com"};
        public static string RandomEmail(string forename, string surname)
        {
            var domain = RandomDomain();
            return $"{forename.ToLowerInvariant()}{surname.ToLowerInvariant()}{domain}";
        }

        public static decimal RandomAmount()
        {
            var r = new Random();
            // NextDouble falls in [0, 1), so after scaling and rounding to two places the result
            // runs from 0.00 to 1000.00. A draw of 0.123456 gives 123.46.
            return (decimal)Math.Round(1000*r.NextDouble(), 2); 
        }

        public static int RandomId()
        {
            var r = new Random();
            // The upper bound is exclusive, so ids run from 1 to 499999.
            return r.Next(1, 500000); 
        }

        public static string RandomDomain()
        {
            return GetRandomValue(DomainNames);
        }

         public static string RandomPhoneNumber()
        {
            return GetRandomValue(PhoneNumbers);
        }

        public static string RandomForename()
        {
            return GetRandomValue(FirstNames);
        }

        public static string RandomAddressLine1()
        {
            return GetRandomValue(AddressLine1);
        }

        public static string RandomCity()
        {
            return GetRandomValue(CityNames);
        }

        public static string RandomState()
        {
            return GetRandomValue(StateNames);
        }

         public static string RandomAdrressPostalCode()
        {
            return GetRandomValue(AddressPostalCodeNames);
        }

        public static string RandomSurname()
        {
            return GetRandomValue(LastNames);
        }

        static string GetRandomValue(string[] values)
        {
            var r = new Random();

            // Next excludes its upper bound, so the index always falls inside the array. Every
            // array here is non-empty.
            var index = r.Next(0, values.Length);
            return values[index];
        }
    }
}
