/*
 * Tracks the licence state in a key under the current user's registry. isFullVersion reports a
 * full version when a FullVersion value exists there, and register writes that value when the
 * given registration key matches the computer key. checkTrial records the install date on first
 * run. It sets Expired and DaysRemaining from that date and from the last-used date, which it
 * rewrites on every run.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace WelveLio.Versioning
{
    public class VersionManager
    {
        private string keyString = "Software\\WelveLio";

        int trialDays = 30;
        
        /// <summary>
        /// Starts true, so an instance on which checkTrial has not run reports itself expired.
        /// </summary>
        bool expired = true;
        bool trialMode = true;
        bool fullVersion = false;
        bool firstUse = false;
        int daysRemaining;

        string dateFormat = "MM/dd/yyyy";
        string salt = "SALT_PLACEHOLDER";
        string error = "";

        public bool TrialMode { get { return trialMode; } }
        public bool FullVersion { get { return fullVersion; } }
        public bool FirstUse { get { return firstUse; } }
        public int DaysRemaining { get { return daysRemaining; } }
        public bool Expired { get { return expired; } }
        public string Error { get { return error; } }

        public VersionManager()
        {

        }

        public void remove()
        {
            if(Registry.CurrentUser.OpenSubKey(keyString) != null)
                Registry.CurrentUser.DeleteSubKey(keyString);
        }

        private RegistryKey createEntry(string keyString)
        {
            return Registry.CurrentUser.CreateSubKey(keyString);
        }

        public bool isFullVersion()
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(keyString);
            if(regKey != null)
            {
                if(regKey.GetValueNames().Contains("FullVersion"))
                {
                    fullVersion = true;
                    return true;
                }
                return false;
            }
            return false;
        }

        public bool register(string computerKey, string regKey)
        {
            // Dashes are removed from the computer key before hashing, so keys with or without
            // dashes give the same result.
            computerKey = computerKey.Replace("-", "");

            MD5CryptoServiceProvider checksum = new MD5CryptoServiceProvider();
            byte[] data = System.Text.Encoding.Default.GetBytes(computerKey + salt);
            data = checksum.ComputeHash(data);
            string hash = Regex.Replace(BitConverter.ToString(data), "-", "");

            // The registration key must equal, ignoring case, the first 16 hex characters of the
            // digest computed above.
            if(hash.Substring(0, 16).ToUpper() == regKey.ToUpper())
            {
                RegistryKey registry = Registry.CurrentUser.OpenSubKey(keyString, true);
                // Registration needs the key to exist already, as checkTrial creates it; without
                // the key, nothing is written and false is returned.
                if(registry != null)
                {
                    registry.SetValue("FullVersion", "True");
                    return true;
                }
                return false;
            }
            error = hash;
            return false;
        }

        public void checkTrial()
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(keyString, true);
            if(regKey == null)
                regKey = createEntry(keyString);
            if(regKey.GetValue("DateInstalled") == null)
            {
                regKey.SetValue("DateInstalled", DateTime.Today.ToString(dateFormat));
                regKey.SetValue("DateLastUsed", DateTime.Today.ToString(dateFormat));
                firstUse = true;
            }

            DateTime lastUsed = DateTime.Parse(regKey.GetValue("DateLastUsed").ToString());

            DateTime installed = DateTime.Parse(regKey.GetValue("DateInstalled").ToString());


            DateTime current = DateTime.Today;
            // Whole days since install are subtracted from the trial length. Installed 10 days ago
            // leaves 20; 30 days ago leaves 0 and still runs; 31 days ago gives -1 and expires.
            daysRemaining = trialDays - current.Subtract(installed).Days;

            // A last-used date later than today ends the trial at once, however many days remain.
            if(lastUsed > current)
            {
                expired = true;
                trialMode = true;
                daysRemaining = 0;
                error = "Date Changed";
            }
            else if(daysRemaining < 0)
            {
                expired = true;
                trialMode = true;
                daysRemaining = 0;
                error = "Trial Expired";
            }
            else
            {
                expired = false;
                trialMode = true;
            }
            // Rewritten on every check, expired or not, so the next run compares against today.
            regKey.SetValue("DateLastUsed", DateTime.Today.ToString(dateFormat));

        }
    }
}
