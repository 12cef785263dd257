/*
 * Holds the bios id given at construction and the latest key data string set by its owner,
 * returning both unchanged through plain getters.
 */
using System;
using System.Management; 

namespace common
{
    class OEMLicenseInfo
    {
        public int m_biosId;
        public String m_keyData;

        public OEMLicenseInfo(int biosId)
        {
            m_biosId = biosId;
        }
        public int getBulkID()
        {
            return m_biosId;
        }
        public void setKeyData(String keyData)
        {
            m_keyData = keyData;
        }
        public String getKeyData()
        {
            return m_keyData;
        }
    }
}
