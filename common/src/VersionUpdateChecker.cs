using System;

namespace common
{
    /// <summary>
    /// Perform version update check from server.
    /// 
    /// The server is queried for the latest version number, which is compared with the installed version.
    /// The time of the next check is kept and can be queried with checkScheduledUpdate.
    /// 
    /// Note that a valid server response must contain a valid version number.
    /// </summary>
    public class VersionUpdateChecker
    {
        public const String c_updateNeeded = "There is a new version available. Please download it from: http://www.synozo.com/";
        public const String c_updateUrl = "http://www.synozo.com/";

        private const String c_xmlStrName = "cp_value1";
        
        public const String c_noUpdateNeeded = "The version installed is the most recent.";
        public const String c_updateError = "Error happened when trying to check for updates. Please check the Internet connection.";

        /// <summary>
        /// The next check will be made after this many miliseconds
        /// if the last check was not successful (meaning no communication) 
        /// </summary>
        public const int c_intervalOnError = 3600000;  // 60 minutes

        /// <summary>
        /// The first check on tray startup is done after this many miliseconds
        /// </summary>
        public const int c_intervalOnStart = 60000;    // 60 seconds

        /// <summary>
        /// The next check will be made after this many miliseconds
        /// if the last check was successful but update was not needed 
        /// </summary>
        public const int c_intervalOnNoUpdateNeeded = 604800000;  // 1 week

        /// <summary>
        /// The next check will be made after this many miliseconds
        /// if the last check was successful and an update is needed 
        /// </summary>
        public const int c_intervalOnUpdateNeeded = 120000;  // 2 minutes (this check is used to make sure the popup
        // balloon will be shown during the tray applicatoin is open
        // before it closes

        /// <summary>
        /// The update requst message will stay on screen for these many miliseconds
        /// </summary>
        public const int c_updateBaloonTipDuration = 60000;   // 60 seconds

        /// <summary>
        /// Unlike the next two values, this one is in milliseconds, 86,400,000 for one day.
        /// </summary>
        public const int c_intervalNextCheck = 1000 * 60 * 60 * 24;    // 24 hours
        /// <summary>
        /// In seconds, for scheduleNextCheck: 86,400 seconds is one day and 604,800 seconds is
        /// seven days.
        /// </summary>
        public const int c_nextCheckOnUpdate = 60 * 60 * 24;     // 24 hours
        public const int c_nextCheckOnNoUpdate = 60 * 60 * 24 * 7; // 7 days

        /// <summary>
        /// Result codes returned by checkForUpdate.
        /// </summary>
        public const int e_error = 0;
        public const int e_noUpdate = 1;
        public const int e_update = 2;

        /// <summary>
        /// Check if scheduled time for update has arrived. 
        /// </summary>
        /// <returns>True iff time has arrived and update should be checked.</returns>
        public static bool checkScheduledUpdate()
        {
            // Any failure to read the stored time, such as nothing having been written yet, counts
            // as due, so a first run always checks.
            try
            {
                DateTime checkTime = utils.readTimeFromXML(c_xmlStrName);
                DateTime now = DateTime.Now;
                // Only a strictly later time counts as due; an exactly equal time does not.
                int comparison = now.CompareTo(checkTime); // if now is greater than checkTime comparison > 0
                return (comparison > 0);
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Set next call for update check.
        /// </summary>
        /// <param name="timeInterval"></param>
        public static void scheduleNextCheck(int timeInterval)
        {
            // The interval is in seconds. For example, 604800 stores a due time one week from now
            // under this class's own storage name.
            DateTime dueCheck = DateTime.Now.AddSeconds(timeInterval);
            utils.writeTimeToXML(c_xmlStrName, dueCheck);
        }

        /// <summary>
        /// Check for updates against update server.
        /// </summary>
        /// <returns>e_noUpdate if check was successful but got response saying no update needed.
        /// e_update if check was successful and got response saying update is needed.
        /// e_error if check had a communication error.</returns>
        public static int checkForUpdate(String serverUrl)
        {
            // A return of -1 from doRequest leaves the response empty. An empty or null body maps
            // to e_error, not to "no update".
            HttpClient client = new HttpClient();
            String xmlResponse = "";  // xml update check response from server

            // do GET request for latest version number (if reply == null - it has error before)
            if (-1 != client.doRequest(serverUrl))
            {
                xmlResponse = client.getResponseString();
            }

            if (xmlResponse == null || xmlResponse.Length == 0)
            {
                return e_error;
            }
            else if (updateNeeded(xmlResponse))
            {
                return e_update;
            }
            else
            {
                return e_noUpdate;
            }
        }

        /// <summary>
        /// Check if a new version was found
        /// </summary>
        /// <param name="updatedVer">Version string from server</param>
        /// <returns>True if a new version is found otherwise false.</returns>
        private static bool updateNeeded(String updatedVer)
        {
            // At most 11 characters are accepted, which fits "999.999.999". Anything longer, or
            // anything not exactly three dot-separated parts, counts as no update rather than as
            // an error.
            if (updatedVer.Length == 0 || updatedVer.Length > 11)
            {
                return false;
            }
            // split the string into 3 parts by . char
            string[] parts = updatedVer.Split('.');
            if(parts.Length != 3)
            {
                return false;
            }
            
            // The installed version is 1.2.111. Parts are compared left to right and the first
            // difference decides. For example, "1.3.0" means an update, while "1.2.110" and
            // "1.2.111" mean none.
            int[] versionSent = new int[3];
            int[] version = new int[3];
            // A non-numeric part makes Convert throw. The exception is caught and treated as no
            // update.
            try
            {                
                // convert string pars to integer values
                versionSent[0] = Convert.ToInt32(parts[0]);
                versionSent[1] = Convert.ToInt32(parts[1]);
                versionSent[2] = Convert.ToInt32(parts[2]);

                version[0] = 1;
                version[1] = 2;
                version[2] = 111;
            }
            catch
            {
                return false;
            }

            for (int i = 0; i < 3; ++i)
            {
                if (versionSent[i] > version[i])
                {
                    return true;
                }
                else if (versionSent[i] < version[i])
                {
                    return false;
                }
            }

            return false;
        }
    }
}
