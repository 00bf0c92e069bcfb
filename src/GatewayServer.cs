/*
 * Defines one saved server entry and the wrapper that holds the list in the file. IsUsable rejects
 * a blank address or an out-of-range port, while SafePort, Endpoint and DisplayName still give
 * usable values for invalid entries.
 */
using Newtonsoft.Json;

namespace BifrostGateway
{
    internal sealed class GatewayServer
    {
        public string Name = "";
        public string Address = "";
        public int Port = 2480;
        public string Password = "";

        internal bool IsUsable(out string problem)
        {
            if (string.IsNullOrWhiteSpace(Address)) { problem = "Address is required."; return false; }
            if (Port < 1 || Port > 65535) { problem = "Port must be between 1 and 65535."; return false; }
            problem = null;
            return true;
        }

        /// <summary>
        /// An invalid port falls back to 2480, e.g. 0 or 70000 both give an endpoint ending in
        /// ":2480".
        /// </summary>
        internal int SafePort { get { return (Port >= 1 && Port <= 65535) ? Port : 2480; } }
        internal string Endpoint { get { return (Address ?? "").Trim() + ":" + SafePort; } }
        internal string DisplayName { get { return string.IsNullOrWhiteSpace(Name) ? Endpoint : Name; } }

        internal GatewayServer Copy()
        {
            // Nulls become empty strings, so a copy holds no null text field.
            return new GatewayServer { Name = Name ?? "", Address = Address ?? "", Port = Port,
                Password = Password ?? "" };
        }
    }

    internal sealed class GatewayFile
    {
        public System.Collections.Generic.List<GatewayServer> Servers =
            new System.Collections.Generic.List<GatewayServer>();
    }
}
