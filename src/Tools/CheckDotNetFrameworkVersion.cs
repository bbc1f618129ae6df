namespace Angle.Tools
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    /// <summary>
    /// A CheckDotNetFrameworkVersion class that provides functionality for check the .net framework version.
    /// </summary>
    public class CheckDotNetFrameworkVersion
    {
        /// <summary>
        /// registry sub key .net framework 3.5
        /// </summary>
        private const string REGISTRY_SUB_KEY_3_5 = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5";

        /// <summary>
        /// registry key install
        /// </summary>
        private const string REGISTRY_KEY_INSTALL = "Install";

        /// <summary>
        /// registry key service pack
        /// </summary>
        private const string REGISTRY_KEY_SP = "SP";

        /// <summary>
        /// Check .net framework is 3.5 SP1 later?
        /// </summary>
        /// <returns>Result</returns>
        public static bool IsInstalled3_5SP1Later()
        {
            // Check .Net Framework 4.0
            string systemVersion = RuntimeEnvironment.GetSystemVersion();

            // The runtime version string has the form "v4.0.30319"; the leading "v" is removed to
            // read the major number, and int.Parse throws if the string has fewer than three
            // parts.
            string[] versionInfo = systemVersion.Split(new char[] { '.' });
            int major = int.Parse(versionInfo[0].Remove(0, 1));
            int build = int.Parse(versionInfo[2]);
            
            // Any runtime 4 or later counts as new enough without looking at the 3.5 registry
            // keys.
            if (4 <= major)
            {
                return true;
            }

            // The registry values are DWORDs, which arrive boxed as int; a missing key or any
            // other type becomes null here.
            int? net3_5installed = ReadRegistryValue(REGISTRY_SUB_KEY_3_5, REGISTRY_KEY_INSTALL) as int?;
            int? net3_5sp = ReadRegistryValue(REGISTRY_SUB_KEY_3_5, REGISTRY_KEY_SP) as int?;

            // Check .NetFramework 3.5
            if (net3_5installed.HasValue)
            {
                // 3.5 counts only when Install is 1 and the SP value is above 0.
                if (1 == net3_5installed)
                {
                    // check SP1
                    if ((net3_5sp.HasValue) && (0 < net3_5sp))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Read registry value.
        /// </summary>
        /// <param name="registrySubKeyName">registry Sub KeyName</param>
        /// <param name="registryKeyName">registry KeyName</param>
        /// <returns>registry value</returns>
        public static object ReadRegistryValue(string registrySubKeyName, string registryKeyName)
        {
            // Returns null when the key or value is missing or when reading fails; all exceptions
            // are swallowed.
            RegistryKey registrykey = null;
            object registryValue = null;
            try
            {
                registrykey = Registry.LocalMachine.OpenSubKey(registrySubKeyName);
                if (registrykey != null)
                {
                    registryValue = registrykey.GetValue(registryKeyName);
                }
            }
            catch
            {
            }
            finally
            {
                // The key is closed even when reading throws.
                if (registrykey != null)
                {
                    registrykey.Close();
                }
            }
     
            return registryValue;
        }
    }
}
