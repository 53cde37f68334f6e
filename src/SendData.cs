/*
 * Carries a data string and named parameters, both starting empty, not null.
 */
using System.Collections.Generic;

namespace LandeTec
{
    public class SendData
    {
        public string data = "";
        public Dictionary<string, string> Prams = new Dictionary<string, string>();
    }
}
