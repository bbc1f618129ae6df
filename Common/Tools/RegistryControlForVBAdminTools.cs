// Common: a small working replacement for the maker's shared library, written from the program's calls.
using System;
using System.Globalization;
using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Reads and writes values under HKEY_CURRENT_USER.
    /// </summary>
    public static class RegistryControlForVBAdminTools
    {
        /// <summary>
        /// Reads a value under HKEY_CURRENT_USER.
        /// </summary>
        /// <param name="subKeyName">Sub key below HKEY_CURRENT_USER.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <returns>The value; null when the key or value is missing or cannot be read.</returns>
        public static object ReadRegistryValue(string subKeyName, string valueName)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKeyName, false))
                {
                    return (key == null) ? null : key.GetValue(valueName);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a value under HKEY_CURRENT_USER, creating the key when needed.
        /// </summary>
        /// <param name="subKeyName">Sub key below HKEY_CURRENT_USER.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">Value to write; for <see cref="RegistryValueKind.DWord"/> converted with Convert.ToInt32 (bool and enum values allowed).</param>
        /// <param name="kind">Registry value kind.</param>
        public static void WriteRegistryValue(string subKeyName, string valueName, object value, RegistryValueKind kind)
        {
            object data = (kind == RegistryValueKind.DWord) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : value;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKeyName))
            {
                key.SetValue(valueName, data, kind);
            }
        }
    }
}
