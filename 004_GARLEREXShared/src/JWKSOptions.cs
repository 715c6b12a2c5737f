namespace GARLEREX.Shared
{
    /// <summary>
    /// One signing key of the user pool's JSON Web Key Set, bound from the JWKS section. Only its
    /// key id is compared with the kid header of a token.
    /// </summary>
    public class JWKSOptions
    {
        public string kid { get; set; }
    }
}
