namespace LandeTec.Tests
{
    /// <summary>Starting the Extras client's app (stubs/Server/data/jobd) and signing in, as the Extras client's tests begin.</summary>
    public static class ExtrasSession
    {
        public const string Code = "EXTRAS1";

        /// <summary>Installs the Extras app in a fresh HOME and signs in as demo; returns on the Main page.</summary>
        public static HostSession SignedIn(ServerFixture server)
        {
            var host = server.StartHost("activation_code=" + Code);
            SignIn(host);
            return host;
        }

        public static void SignIn(HostSession host)
        {
            host.WaitFor("(Page Login)", System.TimeSpan.FromSeconds(60));
            host.Send("type txtUser demo");
            host.Send("type txtPass demo1");
            host.Do("tap Login", "(Page Main)");
        }
    }
}
