/*
 * Keeps update-check state in two per-user registry values: the next-check time stored as
 * invariant-format text, and a check-now flag. The getters create either value with a default when
 * it is missing. checkForUpdate downloads a version string over HTTP and compares it part by part
 * with the compiled-in local version, returning error, no update or update. StartRegMonitoring
 * lets the caller react to value changes under the same key that these methods read and write.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Timers;
using System.IO;
using System.Globalization;

namespace common {
    public class VersionUpdateChecker {
        public enum EShouldUpdate { e_su_error, e_su_noUpdate, e_su_update };

        /// <summary>
        /// The writer and the reader share this format, including the two spaces between date and
        /// time, and the invariant culture; ParseExact depends on the exact match.
        /// </summary>
        public const string c_dateTimeFormat = "dd'/'MM'/'yyyy  HH':'mm':'ss";
        public const string c_updateNeeded = "There is a new version available. Please download it from: http://www.vendor.example/";
        public const string c_updateUrl = "http://www.vendor.example/";
        const string c_xmlStrName = "cp_value1";
        public const string c_noUpdateNeeded = "The version installed is the most recent.";
        public const string c_updateError = "Error happened when trying to check for updates. Please check the Internet connection.";
        public const int c_updateBaloonTipDuration = 60000; //60 seconds
        /// <summary>
        /// Intervals are in milliseconds; the largest, 604,800,000, still fits in an int, whose
        /// maximum is about 2.147 billion.
        /// </summary>
        public const int c_nextCheckOnUpdate = 24 * 60 * 60 * 1000; // every 24 hours if there's an update
        public const int c_nextCheckOnNoUpdate = 7 * 24 * 60 * 60 * 1000; // every 7 days if there's no update
        public const int c_nextCheckOnError = 60 * 60 * 1000; // every 1 hour in case of error
        public const string c_updateServerUrlFormat = "http://www.vendor.example/virtu-version/version.txt";
        public const string c_timeToCheckUpdate_RegKey = "TimeToCheckUpdate";
        public const string c_checkUpdateNow_RegKey = "CheckUpdateNow";

        private static RegistryMonitor s_regMonitor;
        public static void StartRegMonitoring(EventHandler regChangedEH) { 
            s_regMonitor = new RegistryMonitor(RegistryHive.CurrentUser, @"SOFTWARE\SynoZo\LucidDriver");
            s_regMonitor.RegChanged += regChangedEH;
            s_regMonitor.Error += new ErrorEventHandler(s_regMonitor_Error);
            // Only value changes are reported, not subkey changes; monitoring errors are logged
            // and not passed on.
            s_regMonitor.RegChangeNotifyFilter = RegChangeNotifyFilter.Value ;
            s_regMonitor.Start();
        }
        static void s_regMonitor_Error(object sender, ErrorEventArgs e) {
            Logger.Instance.write(e.GetException().Message);
        }

        public static void openUpdateVersionUrl() {
            Process.Start(c_updateUrl);
        }

        public static Double getNextTimeToCheckForUpdateInSecs() {
            // CreateSubKey opens the key, or creates it when missing, so a fresh profile gets a
            // key instead of a null.
            RegistryKey myKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SynoZo\LucidDriver");
            String readStr = (string)myKey.GetValue(c_timeToCheckUpdate_RegKey);
            // With no stored time, now is written, so a first run checks after the 1-second
            // minimum.
            if (readStr == null) {
                readStr = DateTime.Now.ToString(c_dateTimeFormat, CultureInfo.InvariantCulture);
                myKey.SetValue(c_timeToCheckUpdate_RegKey, readStr);
            }
            myKey.Close();

            DateTime nextCheckTime = DateTime.ParseExact(readStr, c_dateTimeFormat, CultureInfo.InvariantCulture);
            // return at least second for check, in case if reg date is invalid (in the past)
            double seconds = 1;
            // Example: a stored time 90 seconds ahead returns about 90, and a time in the past
            // returns 1.
            if (nextCheckTime > DateTime.Now) {
                seconds = (nextCheckTime - DateTime.Now).TotalSeconds;
            }
            Logger.Instance.write("getNextTimeToCheckForUpdateInSecs, next time in " + seconds + " secs");
            return seconds;
        }

        public static void setNextTimeToCheckForUpdate(Double msNextTime) {
            // Input is milliseconds: 3,600,000 becomes 3,600 seconds, one hour from now, stored as
            // text.
            DateTime newNextCheckedTime = DateTime.Now.AddSeconds(msNextTime / 1000);
            RegistryKey myKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SynoZo\LucidDriver");
            myKey.SetValue(c_timeToCheckUpdate_RegKey, newNextCheckedTime.ToString(c_dateTimeFormat, CultureInfo.InvariantCulture));
            myKey.Close();
            Logger.Instance.write("setting next time to : " + newNextCheckedTime.ToString(c_dateTimeFormat, CultureInfo.InvariantCulture));
        }

        public static void setCheckUpdateNowKey(bool val) {
            RegistryKey myKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SynoZo\LucidDriver");
            myKey.SetValue(c_checkUpdateNow_RegKey, utils.boolToString(val));
            myKey.Close();
            Logger.Instance.write("setCheckUpdateNowKey="+utils.boolToString(val));
        }

        public static bool getCheckUpdateNowKey() {
            RegistryKey myKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SynoZo\LucidDriver");

            bool returnVal = false;
            // A missing value is created holding false's string form and false is returned;
            // otherwise only the exact text "1" counts as true.
            string readStr = (string)myKey.GetValue(c_checkUpdateNow_RegKey);
            if (readStr == null) {
                myKey.SetValue(c_checkUpdateNow_RegKey, utils.boolToString(returnVal));
            }
            else {
                returnVal = (readStr == "1" );
            }
            myKey.Close();
            Logger.Instance.write("getCheckUpdateNowKey will return: " + returnVal);
            return returnVal;
        }


        public static EShouldUpdate checkForUpdate(string serverUrl) {
            HttpClient httpClient = new HttpClient();
            string updatedVer = "";
            // A doRequest result of -1 leaves the version empty, which maps to e_su_error, as does
            // an empty response body.
            if (-1 != httpClient.doRequest(serverUrl)) {
                updatedVer = httpClient.getResponseString();
            }
            if(updatedVer == null || updatedVer.Length == 0){
                return EShouldUpdate.e_su_error;
            }
            else if (updateNeeded(updatedVer)) {
                return EShouldUpdate.e_su_update;
            }
            else {
                return EShouldUpdate.e_su_noUpdate;
            }
        }

        private static bool updateNeeded(string updatedVer){
            // Strings longer than 11 characters, the length of "999.999.999", are rejected, as is
            // anything without exactly three dot-separated parts.
            if(updatedVer.Length == 0 || updatedVer.Length > 11){
                return false;
            }
            string[] updatedVerParts = updatedVer.Split('.');
            if(updatedVerParts.Length != 3){
                return false;
            }
            int[] updatedVerInt = new int[3];
            int[] localIntVer = new int[3];
            // A non-numeric part in either the remote or the local version throws in
            // Convert.ToInt32 and is caught, giving false.
            try{
                updatedVerInt[0]=Convert.ToInt32(updatedVerParts[0]);
                updatedVerInt[1]=Convert.ToInt32(updatedVerParts[1]);
                updatedVerInt[2]=Convert.ToInt32(updatedVerParts[2]);
                localIntVer[0] = Convert.ToInt32(VersionValues.versionMajor);
                localIntVer[1] = Convert.ToInt32(VersionValues.versionMinor);
                localIntVer[2] = Convert.ToInt32(VersionValues.versionBuild);
            }catch{
                return false;
            }
            // Compares major, then minor, then build, and the first differing part decides.
            // Example: remote 3.2.0 against local 3.1.9 returns true at the minor part, while
            // equal versions fall through to false.
            for (int i = 0; i < 3; i++ ) {
                if (updatedVerInt[i] > localIntVer[i]) {
                    return true;
                }
                if (updatedVerInt[i] < localIntVer[i]) {
                    return false;
                }
            }
            return false;
        }
    }
}
