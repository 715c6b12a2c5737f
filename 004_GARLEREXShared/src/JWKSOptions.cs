namespace GARLEREX.Shared
{
    /// <summary>
    /// One signing key of the user pool's JSON Web Key Set, bound from the JWKS section: its key id,
    /// key type and RSA modulus (n) and exponent (e), with which a token's signature is checked.
    /// </summary>
    public class JWKSOptions
    {
        public string kid { get; set; }
        public string kty { get; set; }
        public string n { get; set; }
        public string e { get; set; }
    }
}
