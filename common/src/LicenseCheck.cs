/*
 * Wraps a single LicensedProgram built for the DX9 module and exposes license status, activation,
 * expiry and feature-bit queries to the rest of the application. After construction, init must run
 * before anything else: it creates the program and the OEMLicenseInfo cache and sets
 * m_initialized, and most queries check that flag and return a fallback instead of touching the
 * program. getLicenseStatus and the activate methods store their result in m_licenseStatus and
 * refresh the cached key data on ACTIVATED, and isLogoAlwaysOn and isVVSyncOnimodeEnabled read
 * that stored status. The static pair checkScheduledUpdate and scheduleNextCheck persist the next
 * due check time, independent of any instance.
 */
using Ekc;
using System;
using System.IO;
using System.Linq;

namespace common
{
    /// <summary>
    /// UIM License check module.
    /// 
    /// Checks license authorization against the activation servers.
    /// If scheduled check that was set on previous check sessions hasn't arrived yet it won't connect to the server.
    /// When no changes to license status are performed, the next check is sheduled to:
    /// LicenseCheck.c_intervalOnFullLicense if license is full.
    /// LicenseCheck.c_intervalOnEvaluation if license is trial.
    /// LicenseCheck.c_intervalOnDisabled if license is disabled.
    /// LicenseCheck.c_intervalOnError if there was communication error.
    /// </summary>
    public class LicenseCheck
    {
        /// <summary>
        /// All interval constants are in seconds, since scheduleNextCheck passes its argument to
        /// DateTime.AddSeconds; for example c_intervalOnFullLicense is 604800 seconds.
        /// </summary>
        public const int c_intervalOnError = 60 * 60;    // 60 minutes	        
        public const int c_intervalOnStart = 60 * 5;    // 5 minutes

        public const int c_updateBaloonTipDuration = 60000;   // 60 seconds


        public const int c_intervalNextCheck = 60 * 60;      // 60 minutes
        public const int c_intervalOnEvaluation = 60 * 60 * 24;  // 1 day
        public const int c_intervalOnFullLicense = 60 * 60 * 24 * 7;  // 7 days
        public const int c_intervalOnDisabled = 60 * 60 * 24;  // 1 day

        /// <summary>
        /// The {0} placeholders in these strings are composite-format slots meant to be filled with
        /// a day count by String.Format.
        /// </summary>
        public const String c_evalLicense = "License Not Activated - {0} days left.";
        public const String c_fullLicense = "License Activated";
        public const String c_fullLicenseTimeLimit = "License Activated - {0} days left.";
        public const String c_noLicense = "Disabled License";
        
        public const String c_evalLicense_toolTip = "Click on \"Activate\" to acquire a license";
        public const String c_fullLicense_toolTip = "";
        public const String c_noLicense_toolTip = "Click on \"Activate\" to acquire a license";

        public const String c_disabledVirtuMsg = "Virtu is disabled until license activation";

        /// <summary>
        /// Name under which the next due check time is read and written by utils.readTimeFromXML
        /// and utils.writeTimeToXML.
        /// </summary>
        private const String c_xmlStrName = "cp_value2";

        /* UNI */
        private const int DX9_DLL_MODULE_ID = 1;
        private const String DX9_DLL_EXE_PATH = "./lucidd3d9u.dll";
        
        /* UNI */
        private const int DX10_DLL_MODULE_ID = 2;
        private const String DX10_DLL_EXE_PATH = "./lucidd3d10u.dll";

        private int m_programID;
        private string m_licenseKey;
        /// <summary>
        /// Holds the bios id and key data; the key data is refreshed only by init and whenever a
        /// check returns ACTIVATED, so getKeyData may return data from an earlier check.
        /// </summary>
        private OEMLicenseInfo m_licenseInfo;
        /// <summary>
        /// Copied from LicensedProgram.isInitialized after the module is added; it is false until
        /// init succeeds and false again after destroy.
        /// </summary>
        private bool m_initialized;

	    private LicensedProgram m_program;

        /// <summary>
        /// Result of the latest getLicenseStatus or activate call; it stays DISABLED until one of
        /// them runs, and the feature queries below read it rather than checking again.
        /// </summary>
        private LicensedProgram.LICENSE_STATUS m_licenseStatus;

        // for the activation window 
        private bool m_isUserActivationKey;
        /// <summary>
        /// Manual activation key passed to every checkLicense call; when null, LicensedModule
        /// leaves it out of the activation string.
        /// </summary>
        private string m_activationKey;
        /// <summary>
        /// Resolved from GeneralData.m_installDirectory each time an instance is constructed.
        /// </summary>
        private string m_actKeyFileName = GeneralData.m_installDirectory + "/user_act_key.txt";

        public LicenseCheck(LicenseGeneralInfo lgi, bool userActivationKey)
        {
            m_programID = lgi.programID;
            m_licenseKey = lgi.initLicenseKey;

            m_program = null;
            m_initialized = false;

            m_licenseStatus = LicensedProgram.LICENSE_STATUS.DISABLED;

            m_isUserActivationKey = userActivationKey;
            m_activationKey = null;
        }

        /// <summary>
        /// The finalizer releases the key service through destroy if the caller never did.
        /// </summary>
        ~LicenseCheck()
        {
            destroy();
        }

        /// <summary>
        /// destroys the current object.
        /// we give the option for destory/init when trying to re-activate the offline key
        /// </summary>
        public void destroy()
        {
            // The null check makes repeated calls, including the finalizer after an explicit
            // destroy, do nothing; init can then be called again to rebuild the program.
            if (m_program != null)
            {
                m_program.close();
                m_program = null;
                m_initialized = false;
            }
        }

        /// <summary>
        /// init the license
        /// </summary>
        public void init(int biosId, Custom_enums.EError err)
        {

            m_licenseInfo = new OEMLicenseInfo(biosId);
            // Constructing the program and adding the module opens the key service; if opening
            // fails, isInitialized reports false and every guarded query returns its fallback.
            m_program = new LicensedProgram(m_programID, biosId, m_licenseKey, err);

            m_program.addModule(DX9_DLL_MODULE_ID, DX9_DLL_EXE_PATH);
            m_initialized = m_program.isInitialized();

            // Seeds the cache; when the program is not initialized this stores null.
            m_licenseInfo.setKeyData(m_program.getKeyData());


            if (m_isUserActivationKey)
            {
                // Any failure here, such as a missing file, is swallowed and leaves
                // m_activationKey null; a key read successfully is validated and written back
                // trimmed by setUserActivationKey.
                try
                {
                    String key = System.IO.File.ReadAllText(m_actKeyFileName);
                    key = key.Trim();
                    setUserActivationKey(key);
                }
                catch (System.Exception)
                {
                }
            }
        }

        public String getUserActivationKey()
        {
            return m_activationKey;
        }

        public bool setUserActivationKey(String key)
        {
            // Returns false without touching the stored key when the format check fails; the file
            // is written only for instances constructed with userActivationKey true.
            if (!validateActKey(key))
            {
                return false;
            }
            if (key != null)
            {
                m_activationKey = key;
                if (m_isUserActivationKey)
                {
                    System.IO.File.WriteAllLines(m_actKeyFileName, new string[] { m_activationKey });
                }
            }

            return true;
        }


        /// <summary>
        /// gets the license status of all modules that compose the program
        /// </summary>
        /// <returns></returns>
        public LicensedProgram.LICENSE_STATUS getLicenseStatus()
        {
            if (!m_initialized)
            {
                return LicensedProgram.LICENSE_STATUS.DISABLED;
            }

            // With both flags false, checkLicense only evaluates the current license and calls no
            // activation method.
            m_licenseStatus = m_program.checkLicense(false, false, m_activationKey);

            if (m_licenseStatus == LicensedProgram.LICENSE_STATUS.ACTIVATED)
            {
                m_licenseInfo.setKeyData(m_program.getKeyData());
            }

            return m_licenseStatus;
        }

        public LicensedProgram.LICENSE_STATUS activateLicense()
        {
            return    activateLicenseEx(false);
        }

        public LicensedProgram.LICENSE_STATUS forceActivateLicense()
        {
            return activateLicenseEx(true);
        }


        /// <summary>
        /// Try to activate the license
        /// </summary>
        /// <param name="forceActivate"> if true, and there is no need to activate,  will call m_modules[0].activateLicense anyway
        ///     if false and there is no need to activate, will not call m_modules[0].activateLicense </param>
        /// <returns></returns>
        private LicensedProgram.LICENSE_STATUS activateLicenseEx(bool forceActivate)
        {
            if (!m_initialized)
            {
                return LicensedProgram.LICENSE_STATUS.DISABLED;
            }

            // With tryToActivate true, an unregistered or invalid license triggers activation and
            // a valid registered one triggers reactivation; forceActivate also runs activation
            // after that.
            m_licenseStatus = m_program.checkLicense(true, forceActivate, m_activationKey);

            if (m_licenseStatus == LicensedProgram.LICENSE_STATUS.ACTIVATED)
            {
                m_licenseInfo.setKeyData(m_program.getKeyData());
            }

            return m_licenseStatus;
        }

        public int evalDaysLeft()
        {
            // -1 matches the failure value the module returns, so callers handle a single
            // sentinel.
            if (!m_initialized)
                return -1;

            return m_program.evalDaysLeft();
        }

        public int getDaysLeft()
        {
            if (!m_initialized)
                return -1;

            return m_program.getDaysLeft();
        }

        public bool isUnlimitedLicense()
        {
            if (!m_initialized)
                return false;

            return m_program.isUnlimitedLicense();
        }

        public String getKeyData()
        {
            if (!m_initialized)
            {
                return null;
            }

            return m_licenseInfo.getKeyData();
        }

        /// <summary>
        /// Check if scheduled time for update has arrived. 
        /// </summary>
        /// <returns>True iff time has arrived and update should be checked.</returns>
        public static bool checkScheduledUpdate()
        {
            try
            {
                // A missing or unreadable stored time throws into the empty catch, so the method
                // returns true and a check takes place.
                DateTime checkTime = utils.readTimeFromXML(c_xmlStrName);
                DateTime now = DateTime.Now;
                int comparison = now.CompareTo(checkTime); // if now is greater than checkTime comparison > 0
                // Equal times count as not yet due.
                return (comparison > 0);
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Set next call for license check.
        /// </summary>
        /// <param name="timeInterval"></param>
        public static void scheduleNextCheck(int timeInterval)
        {
            // Example: an interval of c_intervalOnEvaluation, 86400, stores the current time plus
            // one day.
            DateTime dueCheck = DateTime.Now;
            dueCheck = dueCheck.AddSeconds(timeInterval);
            utils.writeTimeToXML(c_xmlStrName, dueCheck);
        }

        public LicensedProgram.LICENSE_STATUS checkBulkID()
        {

            // Requires init to have run, since m_licenseInfo is created there; the value is the
            // bios id that was passed to init.
            int biosIdThisPC = m_licenseInfo.getBulkID();
            if (biosIdThisPC == -1)
            {
                return LicensedProgram.LICENSE_STATUS.DISABLED;
            }

            Logger.Instance.write("**** bulkID on this computer: " + biosIdThisPC.ToString());
            // Decoded from the first four key data characters as characters 0-1 plus 100 times
            // characters 2-3, so "12" followed by "03" gives 312.
            int biosIdInLicenseString = m_program.getBulkID();
            Logger.Instance.write("**** bulkID from the license string given by the server: " + biosIdInLicenseString.ToString());

            // A key whose bulk id cannot be parsed yields -1 and never matches here, because a
            // local id of -1 already returned above.
            if (biosIdThisPC != biosIdInLicenseString)
                return LicensedProgram.LICENSE_STATUS.DISABLED;

            return LicensedProgram.LICENSE_STATUS.ACTIVATED;
        }

        public bool isHWChanged()
        {
            if (!m_initialized)
            {
                return false;
            }

            // True when the module's last key init failed with a system-change error and no remake
            // was done.
            return m_program.isHWChanged();
        }

        public int getExpYear()
        {
            if (!m_initialized)
            {
                return -1;
            }

            return m_program.getExpYear();
        }

        public int getExpMonth()
        {
            if (!m_initialized)
            {
                return -1;
            }

            return m_program.getExpMonth();
        }

        public int getExpDay()
        {
            if (!m_initialized)
            {
                return -1;
            }

            return m_program.getExpDay();
        }



        /// <summary>
        /// Converts one hex digit to its value: '7' gives 7, 'C' and 'c' give 12, and
        /// non-alphanumeric characters give 0.
        /// </summary>
        private byte hexChartoInt(char c)
        {

            if (!Char.IsLetterOrDigit(c))
                return 0;

            if (Char.IsDigit(c))
                return (byte)(c - '0');

            if (Char.IsUpper(c))
            {


                // capital letters can be only A-F
                byte ret = (byte)(c - 'A');
                if (ret > 15)
                    return 0;

                ret += 10;

                return ret;
            }

            if (Char.IsLower(c))
            {
                // lower case letters can be only a-f
                byte ret = (byte)(c - 'a');

                if (ret > 15)
                    return 0;
                ret += 10;

                return ret;
            }

            return 0;
        }

        public bool isLogoAlwaysOn(bool isSoftKeyLicense)
        {
            if (!m_initialized)
                return true;

            switch (m_licenseStatus)
            {
                case LicensedProgram.LICENSE_STATUS.DISABLED:
                    return true;

                case LicensedProgram.LICENSE_STATUS.NOT_ACTIVATED:
                    // only user activated key license control this option.
                    // keep in mind that eval key is not enabled to be used as a soft-key
                    if (isSoftKeyLicense)
                    {
                        return true;
                    }
                    return false;

                case LicensedProgram.LICENSE_STATUS.ACTIVATED:
                    string keyData = m_program.getKeyData();
                    // keyData[4] is the fifth character of the key data, and bit 0x08 of its hex
                    // value controls the logo, so '9' (1001) returns true and '2' (0010) returns
                    // false.
                    byte firstByte = hexChartoInt(keyData[4]);
                    bool logoOn = !((firstByte & 0x08) == 0);
                    return logoOn;


            }
            return true;
        }

        public bool isVVSyncOnimodeEnabled()
        {
            // Uninitialized or DISABLED gives false, while every NOT_ACTIVATED license gets the
            // feature.
            if (!m_initialized)
                return false;

            switch (m_licenseStatus)
            {
                case LicensedProgram.LICENSE_STATUS.DISABLED:
                    return false;


                case LicensedProgram.LICENSE_STATUS.NOT_ACTIVATED:
                    return true;

                case LicensedProgram.LICENSE_STATUS.ACTIVATED:
                    string keyData = m_program.getKeyData();
                    // Same character as isLogoAlwaysOn but bit 0x02: '2' or 'A' enables the
                    // feature, while '8' does not.
                    byte firstByte = hexChartoInt(keyData[4]);
                    bool enabled = !((firstByte & 0x02) == 0);
                    return enabled;

            }
            return false;


        }

        private bool validateActKey(string actKey)
        {
            // Needs a non-null key, and an empty string passes because the loop body never runs;
            // otherwise the first character must be a letter or digit, the length at least 20, and
            // dashes must sit at indexes 4, 9, 14 and 19, as in ABCD-1234-EFGH-5678-IJKL.
            for (int i = 0; i < actKey.Length; i++)
            {
                if (!Char.IsLetterOrDigit(actKey[0]))
                {
                    return false;
                }

                // we expect actkey to be xxxx-xxxx-xxxx-xxxx-xxxx
                if (actKey.Length < 20)
                {
                    return false;
                }

                if (actKey[4] != '-' || actKey[9] != '-' || actKey[14] != '-' || actKey[19] != '-')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Not guarded by m_initialized and needs init first; the module sets this code to 0 after
        /// a successful activation and to the activation client's error code after a failed one.
        /// </summary>
        public int getLastErrorCode()
        {
            return m_program.getLastErrorCode();
        }
    }
}
