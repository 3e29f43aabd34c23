namespace Brimerel.IXVERIO.Authentication.KeyVerification
{
    /// <summary>
    /// Registered by the identity server as a singleton.
    /// </summary>
    public interface IJWSTokenAuthentication
    {
    }
}
