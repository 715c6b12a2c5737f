namespace GARLEREX.HuntTag.ViewModels
{
    /// <summary>
    /// Customer sign-in values shared with the backend.
    /// </summary>
    public static class CustomerViewModel
    {
        /// <summary>
        /// Reason codes the backend sends in CustomerAuthenticationResponse.AuthenticationFailedReasonCode.
        /// </summary>
        public enum LoginFailedReasonCodes
        {
            AuthenticationFailed = 1
        }
    }
}
