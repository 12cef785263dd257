using System;
using System.IO;
using System.Net;

namespace common
{
    /// <summary>
    /// A plain HTTP GET; the body of the last response is kept for getResponseString.
    /// </summary>
    public class HttpClient
    {
        private string m_response = "";

        /// <summary>
        /// Returns the HTTP status code, or -1 on any failure.
        /// </summary>
        public int doRequest(string url)
        {
            m_response = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    m_response = reader.ReadToEnd();
                    return (int)response.StatusCode;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.write("HttpClient.doRequest failed: " + ex.Message);
                return -1;
            }
        }

        public string getResponseString()
        {
            return m_response;
        }
    }
}
