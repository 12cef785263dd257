using System;
using Ekc;
using System.Management;
using System.Text.RegularExpressions;

namespace common
{
    class LicensedModule
    {
        // Key ID for Prime Z
        private const uint c_keyId = 1611944767; 

        /// <summary>
        /// A MaxDay of 30 marks an evaluation key. Evaluation days are counted against a limit of
        /// 7, so a DayCount of 3 leaves 4 days.
        /// </summary>
        private const int c_evalMaxDay      = 30;
        private const int c_evalMaxLimit    = 7;
        /// <summary>
        /// Key data is accepted only when it has exactly this many characters.
        /// </summary>
        public const int c_keyDataSize      = 64;

        public enum RETURN_STATUS
        {
            ERROR ,
            FAILURE,
            SUCCESS
        }

        private int m_programId;    // The program ID received from the license portal
        private int m_moduleId;     // Module ID as specified in the Prime Z (the executable ID that should be protected)
        private String m_exePath;   // Full path to the executable file that is needed to be protected
	
        private int m_bulkID;       

        private String m_lucidCPUsignature;  // The processor ID
        private String m_lucidHDsignature;   // The HD serial number

        private Ekc.KeyCheck    m_keyCheck;  // licensing object
        private Custom_enums.EError   m_err;

        private int  m_lastErrorCode;
        private bool m_hwChangeHappened;  // true if there was a hw change on the last license check


        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="pId">Program Id input from the custom build process</param>
        /// <param name="mId">Module Id input from the custom build process</param>
        /// <param name="exePath">Path to the protected executable file</param>
        public LicensedModule (int pId, int mId, String exePath, int bulkID, Custom_enums.EError err)
        {
            m_programId = pId;
            m_moduleId  = mId;
            m_exePath   = exePath;
		
            m_bulkID        = bulkID;

            m_keyCheck      = null;

            m_err = err;

            // query hard disk signature
            m_lucidHDsignature = getHDSign();
            // query processor signature
            m_lucidCPUsignature = getCPUSign();

            m_hwChangeHappened  = false;
            m_lastErrorCode = 0;
        }

        /// <summary>
        /// This function builds the activation string that allows the server-side to identify the
        ///     requester host: it adds the processor ID, the hard disk ID, etc
        /// </summary>
        /// <returns></returns>
        private String buildActString(String manualActKey)
        {

            // Now build the activation string
            System.Text.StringBuilder tmp = new System.Text.StringBuilder();
            tmp.Append(m_bulkID.ToString());
            tmp.Append("#");
            tmp.Append(m_programId);
            tmp.Append("#");
            tmp.Append(m_lucidHDsignature);
            tmp.Append("#");
            tmp.Append(m_lucidCPUsignature);

            if (manualActKey != null)
            {
                tmp.Append("#");
                tmp.Append(manualActKey);
            }

            return tmp.ToString();
        } 


        /// <summary>
        /// Send a log of the activation to a web server
        /// </summary>
        /// <param name="aa"></param>
        private void sendInformation(AutoActivation aa, bool actSuccessful)
        {
            System.Text.StringBuilder logStr = new System.Text.StringBuilder(m_lucidCPUsignature);
            logStr.Append(";");
            logStr.Append(m_lucidHDsignature);
            logStr.Append(";");
            logStr.Append(m_keyCheck.RegistrationID);
            logStr.Append(";");
            logStr.Append(UserInfo.getUserInfoString());
            logStr.Append(";");
            logStr.Append(m_err.ToString());
            logStr.Append(";");
            logStr.Append(actSuccessful ? "1" : "0");

            common.Logger.Instance.write("sendInformation: " + logStr.ToString());

            aa.SendInformation(logStr.ToString());
            common.Logger.Instance.writeArray(aa.getAndClearInternalLog());

        }


        /// <summary>
        /// responsable to call activation functions
        /// </summary>
        /// <param name="key">the key to use in activation; if key is null - will be used the one extracted from the registry </param>
        /// <returns></returns>
        public RETURN_STATUS activateLicense(AutoActivation aa,String key)
        {
            String actStr = buildActString(key);

            // Called with remake enabled, so a hardware change or a format error is remade before
            // activation is attempted.
            initLicKey(true);

            // fast escape for really -1 bio-id
            if (m_bulkID == -1)
            {
                aa.AutoActivate(m_keyCheck, actStr);
                common.Logger.Instance.writeArray(aa.getAndClearInternalLog());
                sendInformation(aa, false);
                return RETURN_STATUS.ERROR;
            }

            RETURN_STATUS retVal = RETURN_STATUS.ERROR;

            // start to perform activation process:
            if (aa.GetActivationStatus(actStr))
            {
                // A registered key in offline mode is re-activated instead of activated.
                if (m_keyCheck.IsRegistered() && aa.ActivationMode == Ekc.EkcClient.TactivationMode.amOffline)
                {
                    if (aa.AutoReactivate(m_keyCheck, actStr) == true)
                    {
                        m_lastErrorCode = 0;
                        retVal = RETURN_STATUS.SUCCESS;
                    }
                    else
                    {
                        m_lastErrorCode = aa.ErrCode;
                        retVal = RETURN_STATUS.FAILURE;
                    }
                }
                else if (aa.AutoActivate(m_keyCheck, actStr) == true)
                {
                    m_lastErrorCode = 0;
                    retVal = RETURN_STATUS.SUCCESS;
                }
                else
                {
                    m_lastErrorCode = aa.ErrCode;
                    retVal = RETURN_STATUS.FAILURE;
                }
            }
            else
            {
                // The status query failed, so the last error code comes from the activation
                // object, not from the key check.
                m_lastErrorCode = aa.ErrCode;
                retVal = RETURN_STATUS.ERROR;
            }

            common.Logger.Instance.writeArray(aa.getAndClearInternalLog());
            common.Logger.Instance.write("activateLicense returned code=" + m_keyCheck.ErrCode + " msg=" + m_keyCheck.ErrStr);

            if (retVal == RETURN_STATUS.SUCCESS)
            {
                sendInformation(aa, true);
            }
            else
            {
                sendInformation(aa, false); 
            }

            common.Logger.Instance.write("**** activateLicense returning " + System.Enum.GetName(retVal.GetType(), retVal));
            return retVal;
        }

        // Compute HW signature - CPU
        private String getCPUSign()
        {
            String cl = "Win32_Processor" ;
            var mc = new ManagementObjectSearcher("select * from " + cl) ;

            try
            {
                var moc = mc.Get() ;
                foreach ( ManagementObject mo in moc ) 
                {
                    foreach ( var po in mo.Properties ) {
                        if ( po.Name.Equals("ProcessorId") ) {
                            return po.Value.ToString().Trim() ;
                        }
                    }
                }
            }
            catch(System.Exception )
            {
            }
            
            return "";
        }

        // Makes sure that the hard disk signature contains only
        // letters and digits. Otherwise, return null, signalling 
        // that another method of computing will be used
        private String isValidSignature(String signature)
        {
            if (signature == null)
            {
                return null;
            }

            signature = Regex.Replace(signature, @"\s", "");
            signature = Regex.Replace(signature, "_", "");
            signature = Regex.Replace(signature, "-", "");
            
            if (signature.Length < 7)
            {
                Console.WriteLine(signature);
                return null;
            }
            if (Regex.IsMatch(signature, @"^[a-zA-Z]*$"))
            {
                Console.WriteLine(signature);
                return null;
            }
            if (!Regex.IsMatch(signature, @"^[a-zA-Z0-9]*$"))
            {
                Console.WriteLine(signature);
                return null;
            }
            if (signature.ToLower().StartsWith("volume"))
            {
                return null;
            }
            return signature;
        }

        // HD signature
        private String getHDSign()
        {
            String physicalHD_SN= string.Empty;

            // The first two characters of the System folder path give the system drive, for
            // example "C:".
            String systemDrive = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System).Substring(0, 2);

            String Volume_SN = "";
            /*
             * Sample SQL query to get from Win32_LogicalDisk the VolumeSerialNumber
             * "SELECT * FROM Win32_LogicalDisk WHERE DeviceID='C:'"
             */
            using (ManagementObjectSearcher logicalDisks =
                new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk WHERE DeviceID='" + systemDrive + "'"))
            {
                foreach (ManagementObject ld in logicalDisks.Get())
                {
                    Volume_SN = ld["VolumeSerialNumber"].ToString();
                    /*
                     * Sample SQL query to get from Win32_DiskPartition the childs of DeviceID found before:
                     * 
                     * ASSOCIATORS OF {Win32_LogicalDisk.DeviceID="C:"} WHERE AssocClass=Win32_LogicalDiskToPartition
                     */
                    foreach (ManagementObject disks in ld.GetRelated("Win32_DiskPartition"))
                        /*
                         * Sample SQL query to get Win32_DiskDrive the childs of DeviceID found in Partition:
                         * 
                         * ASSOCIATORS OF {Win32_DiskPartition.DeviceID="Disk #0, Partition #0"} WHERE AssocClass=Win32_DiskDriveToDiskPartition
                         */
                        foreach (ManagementObject partitions in disks.GetRelated("Win32_DiskDrive"))
                        /*
                         * Sample SQL query to get Win32_PhysicalMedia the childs of DeviceID found in PhysicalDrive:
                         * 
                         * ASSOCIATORS OF {Win32_DiskDrive.DeviceID="\\\\.\\DRIVE0"} WHERE AssocClass=Win32_DiskDriveToDiskPartition
                         */
                        foreach (ManagementObject physicalDisks in partitions.GetRelated("Win32_PhysicalMedia"))
                        {
                            // When several physical media are found, the last one's serial is
                            // used.
                            physicalHD_SN = physicalDisks["SerialNumber"].ToString();
                        }
                }
             }

            Volume_SN = Volume_SN.Trim(); // removing spaces
            physicalHD_SN = physicalHD_SN.Trim(); // removing spaces

            // The physical serial comes first, then the volume serial, for example "ABC1234" plus
            // "5E6F" gives "ABC12345E6F".
            String ret = physicalHD_SN + Volume_SN; 

            String s = isValidSignature(ret);
            
            if (s == null)
            {

                // The fallback is the second dash-separated part of the registration id. The
                // method returns null when there are fewer than two parts.
                String[] parts = m_keyCheck.RegistrationID.Split('-');

                if (parts.Length < 2)
                {
                    return null;
                }

                s = parts[1];
            }

            return s;
        }


        /// <summary>
        /// responsable to call re-activation functions
        /// depending on the activation mode - will try to un-activate or re-activate the license
        /// </summary>
        /// <param name="key">the key to use in activation; if key is null - will be used the one extracted from the registry </param>
        /// <returns></returns>
        public RETURN_STATUS reActivateLicense(AutoActivation aa, String key)
        {

            String actStr = buildActString(key);

            initLicKey(true);

            // fast escape for really -1 bio-id
            if (m_bulkID == -1)
            {
                aa.AutoActivate(m_keyCheck, actStr);
                common.Logger.Instance.writeArray(aa.getAndClearInternalLog());
                return RETURN_STATUS.ERROR;
            }

            RETURN_STATUS retVal = RETURN_STATUS.ERROR;

            // start to perform activation process:
            if (aa.GetActivationStatus(actStr))
            {
                // If the mode requires it, destroy the license information in the registry 
                // and resend since user input the new key 
                if (m_keyCheck.IsRegistered() && aa.ActivationMode == Ekc.EkcClient.TactivationMode.amOfflineDestroy)
                {
                    if (aa.AutoDestroy(m_keyCheck, actStr) == true)
                    {
                        retVal = RETURN_STATUS.SUCCESS;
                    }
                    else
                    {
                        retVal = RETURN_STATUS.FAILURE;
                    }
                }
                else
                {
                    if (m_keyCheck.IsRegistered() && aa.ActivationMode == Ekc.EkcClient.TactivationMode.amOffline)
                    {
                        if (aa.AutoReactivate(m_keyCheck, actStr) == true)
                        {
                            retVal = RETURN_STATUS.SUCCESS;
                        }
                        else
                        {
                            retVal = RETURN_STATUS.FAILURE;
                        }
                    }
                    else
                    {
                        // else - nothing to do
                        retVal = RETURN_STATUS.SUCCESS;
                    }
                }
            }
            else
            {
                retVal = RETURN_STATUS.ERROR;
            }

            common.Logger.Instance.writeArray(aa.getAndClearInternalLog());

            return retVal;
        }

        public bool isRegistered()
        {
            return m_keyCheck.IsRegistered();
        }

        /// <summary>
        /// An evaluation key needs a MaxDay of 30 and a DayCount of at most 7. A DayCount of 8
        /// means the key is no longer treated as evaluation.
        /// </summary>
        public bool isEvalLicense()
        {
            if (!m_keyCheck.GetKeyProperties())
            {
                return false;
            }

            if (m_keyCheck.MaxDay != c_evalMaxDay)
            {
                return false;
            }

            if (!m_keyCheck.UpdateLimitKey())
            {
                return false;
            }

            // if dayCount==7 it should have been sent 8 by the server (see test case e_eval8_activate_done)
            if (m_keyCheck.DayCount > c_evalMaxLimit)
            {
                return false;
            }

            return true;
        }

        public bool isUnlimitedLicense()
        {
            if (!m_keyCheck.GetKeyProperties())
            {
                return false;
            }

            if (!m_keyCheck.UpdateLimitKey())
            {
                return false;
            }

            if (m_keyCheck.MaxDay != 999)   // magic number representing activation length of several years
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the days left in a license. This function returns the number of days left on any license that has a limited 
        /// number of days, such as eval (30 days) or full license with time limit
        /// </summary>
        /// <returns>days left, or -1 if an error occured </returns>
        public int getDaysLeft()
        {

            if (!m_keyCheck.GetKeyProperties())
            {
                return -1;
            }

            if (!m_keyCheck.UpdateLimitKey())
            {
                return -1;
            }
            // For example, a MaxDay of 30 and a DayCount of 12 give 18 days left.
            return m_keyCheck.MaxDay - m_keyCheck.DayCount;

        }

        /// <summary>
        /// Valid means the key properties load and the limit update succeeds.
        /// </summary>
        public bool checkValidLicense()
        {
            if (!m_keyCheck.GetKeyProperties())
            {
                return false;
            }

            if (!m_keyCheck.UpdateLimitKey())
            {
                return false;
            }

            return true;
        }

        public bool isHWChanged()
        {
            return m_hwChangeHappened;
        }


        public int evalDaysLeft()
        {
            if (!m_keyCheck.GetKeyProperties())
            {
                return -1;
            }

            if (m_keyCheck.MaxDay != c_evalMaxDay)
            {
                return -1;
            }

            if (!m_keyCheck.UpdateLimitKey())
            {
                return -1;
            }

            return (c_evalMaxLimit - m_keyCheck.DayCount);

        }

        /// <summary>
        /// With remake enabled, a system change or error code 315, 316, 317 or 6 remakes the
        /// licence. m_hwChangeHappened is set only for a system change that is not remade. Every
        /// path returns true.
        /// </summary>
        private bool initLicKey(bool remakeEnabled)
        {
            if (!m_keyCheck.InitLicKey())
            {
                if (remakeEnabled && m_keyCheck.ErrType == Ekc.KeyCheck.TErrType.errSystemChange)
                {
                    common.Logger.Instance.write("System hw change");

                    m_keyCheck.RemakeLicense(0);

                    m_hwChangeHappened = false;
                    common.Logger.Instance.write("LicensedModule.initLicKey succeeded! current reg id (after remake) is " + m_keyCheck.RegistrationID);

                    return true;
                }

                //HARDCODED ERROR CODES FROM KEYCHECK.CS
                // we force remake when user activation code doesnt match
                if (remakeEnabled)
                {
                    if (m_keyCheck.ErrCode == 315      // errWrongRegistrationID
                        || m_keyCheck.ErrCode == 316    // errWrongFormat
                        || m_keyCheck.ErrCode == 317    // errWrongRegistrationFormat
                        || m_keyCheck.ErrCode == 6      // wrong checksum
                        )
                    {
                        m_keyCheck.RemakeLicense(0);
                            m_hwChangeHappened = false;
                            common.Logger.Instance.write("LicensedModule.initLicKey succeeded! current reg id (after remake) is " + m_keyCheck.RegistrationID);
                            return true;
                    }
                }

                // Reached only when no remake was done, so a hardware change is recorded for
                // isHWChanged.
                if (m_keyCheck.ErrType == Ekc.KeyCheck.TErrType.errSystemChange)
                {
                    m_hwChangeHappened = true;
                }

                common.Logger.Instance.write("LicensedModule.initLicKey failed, returned code=" + m_keyCheck.ErrCode + " msg=" + m_keyCheck.ErrStr);
                return true;
            }
            else
            {
                common.Logger.Instance.write("LicensedModule.initLicKey succeeded! current reg id is " + m_keyCheck.RegistrationID);

                return true;
            }
        }

        /// <summary>
        /// Open service connection, load keys and if necessary remake license
        /// </summary>
        /// <param name="initLicenseKey"></param>
        /// <returns></returns>
        public bool init (String initLicenseKey)
        {
            m_keyCheck = new Ekc.KeyCheck(c_keyId, m_programId, m_moduleId, 0,initLicenseKey,m_exePath);

            if (!m_keyCheck.OpenKeySrv(0))
            {
                common.Logger.Instance.write("LicensedModule.init failed on OpenKeySrv, returned code=" + m_keyCheck.ErrCode + " msg=" + m_keyCheck.ErrStr);
                return false;
            }

            return initLicKey(false);
        }

        /// <summary>
        /// Free resources
        /// </summary>
        public void close()
        {
            if (m_keyCheck != null)
            {
                m_keyCheck.CloseKeySrv(0);
            }

            m_keyCheck = null;
        }


        public int getExpYear()
        {
            return m_keyCheck.ExpYear;
        }

        public int getExpMonth()
        {
            return m_keyCheck.ExpMonth;
        }

        public int getExpDay()
        {
            return m_keyCheck.ExpDay;
        }

        public String getKeyData()
        {
            if (!m_keyCheck.GetKeyProperties())
            {
                return null;

            }

            String keyData = m_keyCheck.GetKeyData(0, c_keyDataSize);

            if (keyData == null || keyData.Length != c_keyDataSize)
            {
                return null;
            }

            return keyData;
        }

        /// <summary>
        /// Get the bulk id saved in the license key data;
        /// depending on the implementation in GetBulkID and in Ekc impl
        /// </summary>
        /// <returns></returns>
        public int getBulkID()
        {
            int ret = -1;
            
            if (m_keyCheck == null)
            {
                return -1;
            }

            if (!m_keyCheck.GetKeyProperties())
            {
                return -1;
            }

            String keyData0 =   m_keyCheck.GetKeyData(0, 2);
            String keyData1 = m_keyCheck.GetKeyData(2, 2).Trim();

            try
            {
                ret = Convert.ToInt32(keyData0.ToString());
                if (keyData1 != null && keyData1 != "")
                {
                    int ret1 = Convert.ToInt32(keyData1.ToString());
                    ret += (ret1 * 100);
                }
                return ret;
            }
            catch (System.Exception)
            {
                return -1;
            }
        }

        internal int getLastErrorCode()
        {
            return m_lastErrorCode;
        }
    }
}
