// Stand-in for the outside licensing kit "Ekc" and its activation server, which can't be had here.
// It always refuses: no key is ever registered, valid or in evaluation, and every activation,
// re-activation, destroy and status query fails with an error code. Nothing makes it accept.
using System;
using System.Collections.Generic;

namespace Ekc
{
    public class EkcClient
    {
        public enum TactivationMode
        {
            amOnline,
            amOffline,
            amOfflineDestroy
        }
    }

    public class KeyCheck
    {
        public enum TErrType
        {
            errNone,
            errNotRegistered,
            errSystemChange
        }

        /// <summary>
        /// The one error this stand-in gives: no key is registered.
        /// </summary>
        public const int c_errNotRegistered = 100;

        public KeyCheck(uint keyId, int programId, int moduleId, int flags, String initLicenseKey, String exePath)
        {
            RegistrationID = "";
        }

        public int ErrCode { get; private set; }
        public String ErrStr { get; private set; }
        public TErrType ErrType { get; private set; }
        public String RegistrationID { get; private set; }
        public int MaxDay { get { return 0; } }
        public int DayCount { get { return 0; } }
        public int ExpYear { get { return 0; } }
        public int ExpMonth { get { return 0; } }
        public int ExpDay { get { return 0; } }

        public bool OpenKeySrv(int flags)
        {
            return true;
        }

        public void CloseKeySrv(int flags)
        {
        }

        public bool InitLicKey()
        {
            return refuse();
        }

        public void RemakeLicense(int flags)
        {
            refuse();
        }

        public bool IsRegistered()
        {
            return false;
        }

        public bool GetKeyProperties()
        {
            return refuse();
        }

        public bool UpdateLimitKey()
        {
            return refuse();
        }

        public String GetKeyData(int offset, int length)
        {
            refuse();
            return null;
        }

        private bool refuse()
        {
            ErrCode = c_errNotRegistered;
            ErrStr = "no licence key is registered";
            ErrType = TErrType.errNotRegistered;
            return false;
        }
    }

    public class AutoActivation
    {
        /// <summary>
        /// The one error this stand-in gives: the activation server can't be reached.
        /// </summary>
        public const int c_errNoServer = 200;

        private List<String> m_log = new List<String>();

        public int ErrCode { get; private set; }
        public EkcClient.TactivationMode ActivationMode { get { return EkcClient.TactivationMode.amOnline; } }

        public bool GetActivationStatus(String actStr)
        {
            return refuse("GetActivationStatus");
        }

        public bool AutoActivate(KeyCheck keyCheck, String actStr)
        {
            return refuse("AutoActivate");
        }

        public bool AutoReactivate(KeyCheck keyCheck, String actStr)
        {
            return refuse("AutoReactivate");
        }

        public bool AutoDestroy(KeyCheck keyCheck, String actStr)
        {
            return refuse("AutoDestroy");
        }

        public void SendInformation(String info)
        {
            refuse("SendInformation");
        }

        public String[] getAndClearInternalLog()
        {
            String[] log = m_log.ToArray();
            m_log.Clear();
            return log;
        }

        private bool refuse(String call)
        {
            ErrCode = c_errNoServer;
            m_log.Add(call + " failed: no activation server (code " + c_errNoServer + ")");
            return false;
        }
    }
}
