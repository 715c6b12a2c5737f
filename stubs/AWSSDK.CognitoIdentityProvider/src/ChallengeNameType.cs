// Stands in for Amazon.CognitoIdentityProvider.ChallengeNameType of AWSSDK.CognitoIdentityProvider.
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider
{
    public class ChallengeNameType : ConstantClass
    {
        public static readonly ChallengeNameType SMS_MFA = new ChallengeNameType("SMS_MFA");
        public static readonly ChallengeNameType NEW_PASSWORD_REQUIRED = new ChallengeNameType("NEW_PASSWORD_REQUIRED");

        private ChallengeNameType(string value) : base(value)
        {
        }

        /// <summary>The known constant for a name, a new one for another name, null for none.</summary>
        internal static ChallengeNameType Find(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            if (value == SMS_MFA.Value)
            {
                return SMS_MFA;
            }
            if (value == NEW_PASSWORD_REQUIRED.Value)
            {
                return NEW_PASSWORD_REQUIRED;
            }
            return new ChallengeNameType(value);
        }
    }
}
