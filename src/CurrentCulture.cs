/*
 * Reads a culture name from the local-machine registry key given and, if found, sets it as the
 * current thread's UI culture.
 */
using System;
using System.Threading;
using System.Globalization;
using Microsoft.Win32;

namespace WeldaVia
{
    internal class CurrentCulture
    {
        /// <summary>
        /// Method that changes the app's
        ///  culture just before execution.
        /// </summary>
        public static void GetCurrentCulture(string keyname)
        {
            // A denied read or unknown culture name is swallowed, leaving the default UI culture.
            try
            {
                string selectedCulture = string.Empty;

                RegistryKey ukey = Registry.LocalMachine.OpenSubKey(keyname);
                if (ukey != null)
                {
                    // A missing or non-string value yields null, treated like empty below.
                    selectedCulture = ukey.GetValue("SelectedCulture") as string;
                    ukey.Close();
                }
                if (!string.IsNullOrEmpty(selectedCulture))
                {
                    // Set CurrentUICulture
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(selectedCulture, false);
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
