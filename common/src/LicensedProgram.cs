using Ekc;
using System;
using System.Collections.Generic;

namespace common
{
    /// <summary>
    /// Responsible to check the state of current program license. Receive on construction the license key, that was received from the license portal,
    /// and hold internally one or more modules (if the program is composed from several executable files), needed to be performed for the check.
    /// License state can be : Disabled, Not-Activated or Activated.
    /// </summary>
    public class LicensedProgram
    {
        /// <summary>
        /// The maximum expected number of module for a program.
        /// </summary>
        private const uint c_maxModuleNum = 5;

        private String m_initLicenseKey;    // The license key received through the program configuration
        private int m_programId;    // The program ID received from the license portal

        /// <summary>
        /// Bios id
        /// </summary>
        private int m_bulkID;

        private AutoActivation m_activation; 

        // One or more internal modules are holded on a list container.
        private List<LicensedModule> m_modules;

        private int m_moduleNum;    // Number of modules currently holded
        private bool m_initialized;

        private Custom_enums.EError m_err;

        /// <summary>
        /// The state of the license - determines if the program will be enabled
        /// to work. 
        /// </summary>
        public enum LICENSE_STATUS
        {
            /// <summary>
            /// The current license key is not valid. No registration was made yet, or the key is revoked. Program will be disabled.
            /// </summary>
            DISABLED,

            /// <summary>
            /// The current license is a not-activated one. Program will be enabled, but activation is recommended.
            /// </summary>
            NOT_ACTIVATED,

            /// <summary>
            /// The current license is activated. Full-use of the program is allowed.
            /// </summary>
            ACTIVATED
        }

 
        /// <summary>
        /// Construction only stores the inputs and marks the object initialized. At least one
        /// module must be added before any query, because every getter reads the first module in
        /// the list.
        /// </summary>
        public LicensedProgram(int pId, int bulkID, String initLicenseKey, Custom_enums.EError err)
        {
            m_initLicenseKey    = initLicenseKey;
            m_programId = pId;
            m_modules   = new List<LicensedModule>();
            m_moduleNum = 0;
            m_bulkID = bulkID;
            m_err = err;
            m_activation = new AutoActivation();
            m_initialized = true;
        }

        public bool isInitialized()
        {
            return m_initialized;
        }

        /// <summary>
        /// Adds a module bound to this program's id, bulk id and error value, and initializes it
        /// with the configured licence key. If that init fails, the program is marked uninitialized
        /// and the module count is not advanced.
        /// </summary>
        public void addModule(int mId, String mExePath)
        {
            m_modules.Add(new LicensedModule(m_programId, mId, mExePath, m_bulkID, m_err));
            if (!m_modules[0].init(m_initLicenseKey))
            {
                m_initialized = false;
                return;
            }
            
            m_moduleNum++;
        }

        /// <summary>
        /// Decides the licence status and, when asked, activates or re-activates first. A null key
        /// is passed straight through to the module calls.
        /// </summary>
        public LICENSE_STATUS checkLicense(bool tryToActivate, bool forceActivate, String key)
        {
            // The manual key is logged only as set or unset, so its value never reaches the log.
            Logger.Instance.write(String.Format("LicensedProgram.checkLicense(tryToActivate={0}, forceActivate={1}, manualKey={2}",
                tryToActivate, forceActivate, key != null ? "<set>" : "<null>"));
            if (!m_initialized)
            {
                return LICENSE_STATUS.DISABLED;
            }

            // A registered but invalid licence is either activated or reported DISABLED at once. A
            // registered valid licence is re-activated when activation was requested.
            if (m_modules[0].isRegistered())
            {
                Logger.Instance.write("module is registered");

                if (!m_modules[0].checkValidLicense())
                {
                    Logger.Instance.write("module is not valid");
                    if (tryToActivate)
                    {
                        Logger.Instance.write("activating key 1 ");
                        m_modules[0].activateLicense(m_activation, key);
                        // Clearing the flag stops the re-activation and second activation steps
                        // below from running again in this call. forceActivate can still trigger
                        // another activation.
                        tryToActivate = false;
                    }
                    else
                    {
                        Logger.Instance.write("tryToActivate=false , DISABLED");
                        return LICENSE_STATUS.DISABLED;
                    }
                }

                // Still true here only when the licence was valid, so a valid registered licence
                // goes through re-activation instead of a fresh activation.
                if (tryToActivate)
                {
                    Logger.Instance.write("re-activating key");
                    m_modules[0].reActivateLicense(m_activation, key);
                    tryToActivate = false;
                }
            }

            // Unregistered licences reach this step with tryToActivate unchanged. forceActivate
            // runs activation even after an attempt above.
            if (tryToActivate || forceActivate)
            {
                Logger.Instance.write("activating key 2");
                m_modules[0].activateLicense(m_activation, key);
            }

            // The order matters: an evaluation licence is reported NOT_ACTIVATED before
            // registration and validity are tested, so it never becomes DISABLED or ACTIVATED
            // here.
            if (m_modules[0].isEvalLicense())
            {
                Logger.Instance.write("key is in evaluation, NOT_ACTIVATED");
                return LICENSE_STATUS.NOT_ACTIVATED;
            }

            if (!m_modules[0].isRegistered())
            {
                Logger.Instance.write("key is not registered , DISABLED");
                return LICENSE_STATUS.DISABLED;
            }

            if (!m_modules[0].checkValidLicense())
            {
                Logger.Instance.write("key is not valid , DISABLED");
                return LICENSE_STATUS.DISABLED;
            }

            Logger.Instance.write("key is ACTIVATED");
            return LICENSE_STATUS.ACTIVATED;

        }

        public string getKeyData()
        {
            if (!m_initialized)
            {
                return null;
            }

            return m_modules[0].getKeyData();
        }

        /// <summary>
        /// Returns -1 when uninitialized, the same value the module returns when key properties
        /// cannot be read.
        /// </summary>
        public int evalDaysLeft()
        {
            if (!m_initialized)
                return -1;

            return m_modules[0].evalDaysLeft();
        }

        public int getDaysLeft()
        {
            if (!m_initialized)
                return -1;

            return m_modules[0].getDaysLeft();
        }

        public bool isUnlimitedLicense()
        {
            if (!m_initialized)
                return false;

            return m_modules[0].isUnlimitedLicense();
            
        }

        /// <summary>
        /// Reset the PM object.
        /// </summary>
        public void close()
        {
            if (m_modules != null &&
                m_modules[0] != null)
            {
                m_modules[0].close();
            }

            m_modules.Clear();
            
            m_initialized = false;
        }

        /// <summary>
        /// These getters skip the initialized check and read the first module directly, so they
        /// need a module in the list.
        /// </summary>
        public int getBulkID()
        {
            return m_modules[0].getBulkID();
        }

        public bool isHWChanged()
        {
            return m_modules[0].isHWChanged();
        }

        public int getExpYear()
        {
            return m_modules[0].getExpYear();
        }

        public int getExpMonth()
        {
            return m_modules[0].getExpMonth();

        }
        public int getExpDay()
        {
            return m_modules[0].getExpDay();
        }

        public int getLastErrorCode()
        {
            return m_modules[0].getLastErrorCode();
        }
    }
}
