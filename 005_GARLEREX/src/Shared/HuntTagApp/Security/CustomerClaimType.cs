/*
 * Claim type identifiers for a customer's identity and profile data. Each is a URI-form string
 * under one shared prefix and ends in a lowercase field name. Because every member is const, its
 * value is copied into each assembly that references it, so a changed value only takes effect in
 * callers that are rebuilt.
 */
namespace GARLEREX.Shared.HuntTagApp.Security
{
    public static class CustomerClaimType
    {
        /// <summary>
        /// Each value must stay unique within the class, since two identical identifiers would make
        /// their fields indistinguishable when claims are looked up by type.
        /// </summary>
        public const string Id = "http://garlerex.com/2021/12/hunttag/claims/id";
        public const string SportsmanId = "http://garlerex.com/2021/12/hunttag/claims/sportmanid";
        public const string UserName = "http://garlerex.com/2021/12/hunttag/claims/username";
        public const string FirstName = "http://garlerex.com/2021/12/hunttag/claims/firstname";
        public const string MiddleName = "http://garlerex.com/2021/12/hunttag/claims/middlename";
        public const string LastName = "http://garlerex.com/2021/12/hunttag/claims/lastname";
        public const string Suffix = "http://garlerex.com/2021/12/hunttag/claims/suffix";
        public const string BirthDate = "http://garlerex.com/2021/12/hunttag/claims/birthdate";
        public const string HairColor = "http://garlerex.com/2021/12/hunttag/claims/haircolor";
        public const string EyeColor = "http://garlerex.com/2021/12/hunttag/claims/eyecolor";
        public const string Gender = "http://garlerex.com/2021/12/hunttag/claims/gender";
        public const string Race = "http://garlerex.com/2021/12/hunttag/claims/race";
        /// <summary>
        /// The constant is only the key naming this field; the claim value itself is supplied
        /// wherever the claim is created.
        /// </summary>
        public const string SSN4 = "http://garlerex.com/2021/12/hunttag/claims/ssn4";
        public const string PhoneNumber = "http://garlerex.com/2021/12/hunttag/claims/phonenumber";
        public const string Email = "http://garlerex.com/2021/12/hunttag/claims/email";
        public const string HeightFt = "http://garlerex.com/2021/12/hunttag/claims/heightft";
        public const string HeightIn = "http://garlerex.com/2021/12/hunttag/claims/heightin";
        public const string Weight = "http://garlerex.com/2021/12/hunttag/claims/weight";
        public const string Resident = "http://garlerex.com/2021/12/hunttag/claims/residency";
        public const string DateOfResidency = "http://garlerex.com/2021/12/hunttag/claims/dateofresidency";
        public const string ActiveMilitary = "http://garlerex.com/2021/12/hunttag/claims/activemilitary";
    }
}
