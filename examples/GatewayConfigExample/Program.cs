/*
 * Loads the gateway settings, optionally adds or replaces one user from the command line and
 * saves, then prints the data path, both ports, the anonymous-login flag and every stored user.
 */
namespace GatewayConfig
{
    using System;

    internal class Program
    {
        private static void Main(string[] args)
        {
            Config.Load();
            // Only exactly two arguments (name, then hash) change the stored users; any other
            // count just prints the loaded state.
            if (args.Length == 2)
            {
                UserInfo info = new UserInfo();
                info.Name = args[0];
                info.PasswordHash = args[1];
                Config.users[info.Name] = info;
                Config.Save();
            }
            Console.WriteLine("Data path: " + Config.GetDataPath());
            Console.WriteLine("TCP port: " + Config.AcceptTCPPort);
            Console.WriteLine("UDP port: " + Config.AcceptUDPPort);
            Console.WriteLine("AnonymousLogin: " + Config.AnonymousLogin);
            foreach (UserInfo user in Config.users.Values)
            {
                Console.WriteLine("User " + user.Name + ": " + user.PasswordHash);
            }
        }
    }
}
