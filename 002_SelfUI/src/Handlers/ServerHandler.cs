/*
 * Manages a helper process named "server" and the files and firewall rules it depends on, all
 * relative to the current working directory. RunProcess kills the first running instance via
 * GetProcess and KillProcess, then starts server.exe elevated. CheckOnnx copies two model files
 * into a .u2net folder under the user profile. PolicyControl adds allow rules for selfui.exe and
 * server.exe. Every method but PolicyControl carries LogAspect, so a nested call, such as
 * IsProcessRunning calling GetProcess, logs its own lines too.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WindowsFirewallHelper;

namespace SelfUI.Handlers
{
    public static class ServerHandler
    {
        [LogAspect]
        public static Process GetProcess()
        {

            // ProcessName has no ".exe" and Equals is case-sensitive, so only a process named
            // exactly "server" matches; of several, the first enumerated is returned.
            return Process.GetProcesses().FirstOrDefault(p => p.ProcessName.Equals("server"));

        }

        [LogAspect]
        public static void KillProcess()
        {
            // Only that one instance is killed; other processes with the same name keep running.
            var process = GetProcess();
            if (process != null)
                process.Kill();
        }


        [LogAspect]
        public static void RunProcess()
        {
            KillProcess();

            Process p = new Process();
            p.StartInfo.WorkingDirectory = Directory.GetCurrentDirectory();
            p.StartInfo.FileName = "server.exe";
            p.StartInfo.Arguments = "";
            // The "runas" verb asks Windows for elevation, which works only through the shell,
            // hence UseShellExecute.
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.Verb = "runas";
            p.Start();
            // Only the handle is released; the server goes on running.
            p.Dispose();
        }

        [LogAspect]
        public static bool IsProcessRunning()
        {
            if (GetProcess() != null)
                return true;
            else
                return false;
        }


        [LogAspect]
        public static void CheckOnnx()
        {
            var onnxPath = Directory.GetCurrentDirectory() + "\\" + "u2net.onnx";

            string profilePath = Environment.GetFolderPath(
                    System.Environment.SpecialFolder.UserProfile);

            string dotU2netPath = Path.Combine(profilePath, ".u2net");

            if (!Directory.Exists(dotU2netPath))
                Directory.CreateDirectory(dotU2netPath);
       
            var copyToPath = dotU2netPath + @"\";

            // Overwrite is true, so the file in .u2net is replaced on every call; a missing source
            // file makes File.Copy throw, and the second model is then not copied.
            File.Copy(onnxPath, copyToPath + Path.GetFileName(onnxPath), true);

            var onnxPath2 = Directory.GetCurrentDirectory() + "\\" + "u2net_human_seg.onnx";
            var copyToPath2 = dotU2netPath + @"\";

            File.Copy(onnxPath2, copyToPath2 + Path.GetFileName(onnxPath2), true);
        }

        public static void PolicyControl()
        {
          
                // Rules are read once. A name that already exists in any direction skips both of
                // its rules, so a lone inbound or outbound rule is never completed.
                var rulesArray = WindowsFirewallHelper.FirewallManager.Instance.Rules.ToArray();
                if (rulesArray.FirstOrDefault(a => a.Name == "selfui") == null)
                {
                    IFirewallRule rule1 = WindowsFirewallHelper.FirewallManager.Instance.CreateApplicationRule("selfui", FirewallAction.Allow, Path.Combine(Directory.GetCurrentDirectory(), "selfui.exe"));
                    rule1.Direction = FirewallDirection.Outbound;
                    WindowsFirewallHelper.FirewallManager.Instance.Rules.Add(rule1);

                    IFirewallRule rule2 = WindowsFirewallHelper.FirewallManager.Instance.CreateApplicationRule("selfui", FirewallAction.Allow, Path.Combine(Directory.GetCurrentDirectory(), "selfui.exe"));
                    rule2.Direction = FirewallDirection.Inbound;
                    WindowsFirewallHelper.FirewallManager.Instance.Rules.Add(rule2);
                }


                if (rulesArray.FirstOrDefault(a => a.Name == "server") == null)
                {
                    IFirewallRule rule3 = WindowsFirewallHelper.FirewallManager.Instance.CreateApplicationRule("server", FirewallAction.Allow, Path.Combine(Directory.GetCurrentDirectory(), "server.exe"));
                    rule3.Direction = FirewallDirection.Outbound;
                    WindowsFirewallHelper.FirewallManager.Instance.Rules.Add(rule3);

                    IFirewallRule rule4 = WindowsFirewallHelper.FirewallManager.Instance.CreateApplicationRule("server", FirewallAction.Allow, Path.Combine(Directory.GetCurrentDirectory(), "server.exe"));
                    rule4.Direction = FirewallDirection.Inbound;
                    WindowsFirewallHelper.FirewallManager.Instance.Rules.Add(rule4);
                }

        }
    }
}
