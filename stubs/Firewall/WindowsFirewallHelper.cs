// Stand-in for WindowsFirewallHelper (not served; there is no Windows Firewall here): rules added
// through FirewallManager.Instance are kept in its Rules list.
using System.Collections.Generic;

namespace WindowsFirewallHelper
{
    public enum FirewallAction { Block, Allow }

    public enum FirewallDirection { Inbound, Outbound }

    public interface IFirewallRule
    {
        string Name { get; }
        string ApplicationName { get; }
        FirewallAction Action { get; }
        FirewallDirection Direction { get; set; }
    }

    public class FirewallRule : IFirewallRule
    {
        public string Name { get; set; }
        public string ApplicationName { get; set; }
        public FirewallAction Action { get; set; }
        public FirewallDirection Direction { get; set; }
    }

    public class FirewallManager
    {
        public static FirewallManager Instance { get; } = new FirewallManager();

        /// <summary>
        /// A plain list: adding here changes no system firewall, unlike the library, whose
        /// Rules.Add creates the Windows Firewall rule.
        /// </summary>
        public List<IFirewallRule> Rules { get; } = new List<IFirewallRule>();

        public IFirewallRule CreateApplicationRule(string name, FirewallAction action, string filename)
        {
            return new FirewallRule { Name = name, Action = action, ApplicationName = filename, Direction = FirewallDirection.Inbound };
        }
    }
}
