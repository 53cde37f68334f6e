using System.Linq;

namespace LandeTec.Tests
{
    /// <summary>
    /// Client JOBB1 of stubs/Server/data/jobb: apps Home (the list of apps), Care and Tasks; user
    /// nurse / care1. The start installs the three apps and shows the home app's list.
    /// </summary>
    public static class CareApp
    {
        public const string Code = "JOBB1";

        /// <summary>Starts the program on client JOBB1 and waits for the list of apps.</summary>
        public static HostSession Start(ServerFixture server)
        {
            var host = server.StartHost("activation_code=" + Code);
            host.WaitFor("(Page Apps)", System.TimeSpan.FromSeconds(60));
            return host;
        }

        /// <summary>Opens Care from the list of apps and signs in; returns Care's home page.</summary>
        public static string SignIn(HostSession host)
        {
            // The tile's tap target is the second view named after the app (the first is its icon).
            host.Do("tap Care#2", "(Page Login)");
            host.Send("type txtUser nurse");
            host.Send("type txtPass care1");
            return host.Do("tap Login", "(Page Main)");
        }

        /// <summary>
        /// The screen name (VC_Label#N) of the unnamed label that follows the label showing text,
        /// e.g. the tap target laid over an icon's caption.
        /// </summary>
        public static string TapTargetAfter(string screen, string text)
        {
            var labels = Screens.Lines(screen, "label VC_Label ").ToList();
            int caption = labels.IndexOf("label VC_Label \"" + text + "\"");
            return "VC_Label#" + (caption + 2);
        }
    }
}
