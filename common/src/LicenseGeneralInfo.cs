using System;

namespace common
{
    /// <summary>
    /// Used by the LicensedProgram c'tor, to pass all the relevant data needed
    /// By the Prime Z license validation methods
    /// </summary>
    public struct LicenseGeneralInfo
    {
        /// <summary>
        /// The licence key and program id are handed on unchanged to LicensedProgram.
        /// </summary>
        public String initLicenseKey;
        public int programID;

        public LicenseGeneralInfo (String licenseKey, int progID)
        {
            initLicenseKey = licenseKey;
            programID = progID;
        }
    }
}
