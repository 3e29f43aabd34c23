/*
 * An empty implementation of IJWSTokenAuthentication, with no members or state.
 */
namespace Brimerel.IXVERIO.Authentication.KeyVerification
{
    public class JWSTokenAuthentication : IJWSTokenAuthentication
    {
    }
}
