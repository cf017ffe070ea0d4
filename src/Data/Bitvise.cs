namespace Garrino.Mobile.Data
{
    // Base64 of the firewall and sync-server addresses, from the environment.
    public static class Bitvise
    {
        public static string Key => System.Environment.GetEnvironmentVariable("BITVISE_KEY");
        public static string Key4 => System.Environment.GetEnvironmentVariable("BITVISE_KEY4");
    }
}
