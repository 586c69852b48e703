using System.Reflection;
using Microsoft.Win32;

namespace SelfUI.Handlers
{
    public static class BootHandler
    {
        /// <summary>
        /// Registers the program to start when the user signs in to Windows.
        /// </summary>
        public static void AutoBoot()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                key?.SetValue("SelfUI", "\"" + Assembly.GetExecutingAssembly().Location + "\"");
        }
    }
}
