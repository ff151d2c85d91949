/*
 * Reads and writes registry string values through a view that matches the operating system's
 * bitness. A 32-bit process on 64-bit Windows therefore uses the native keys rather than the
 * redirected ones.
 */
using Microsoft.Win32;
using System;

namespace JALVINO.SH.Service.Utils
{
    public static class RegistryHelper
    {
        public static string ReadRegistryValue(RegistryHive root, string registryRath, string nodeName, string defaultValue = "")
        {
            RegistryView view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            // Returns defaultValue when the value name is absent. The subkey itself must exist,
            // because OpenSubKey returns null for a missing key and the following call then throws.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(root, view))
            using (RegistryKey subKey = baseKey.OpenSubKey(registryRath))
            {
                return subKey.GetValue(nodeName, defaultValue).ToString();
            }
        }

        public static void SetRegistryKey(RegistryHive root, string registryRath, string nodeName, string value)
        {
            RegistryView view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            // Opens the subkey writable and stores the value as REG_SZ, replacing any existing
            // value of that name.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(root, view))
            using (RegistryKey subKey = baseKey.OpenSubKey(registryRath, true))
            {
                subKey.SetValue(nodeName, value, RegistryValueKind.String);
            }
        }
    }
}
