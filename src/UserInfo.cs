/*
 * Holds one gateway user's name and password hash as plain fields.
 */
namespace GatewayConfig
{
    internal class UserInfo
    {
        public string Name;
        public string PasswordHash;
    }
}
