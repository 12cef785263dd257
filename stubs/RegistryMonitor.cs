// Stand-in for the outside RegistryMonitor class, which waits on a Windows API that Mono lacks.
// This one watches a key's values through Microsoft.Win32.Registry (under Mono, the registry kept
// in ~/.mono/registry, where other processes' writes show up) a few times a second on a background
// thread. It raises RegChanged when a value changed, and Error (then stops) when the key can't be
// read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32;

public enum RegChangeNotifyFilter
{
    Key = 1,
    Attribute = 2,
    Value = 4,
    Security = 8
}

public class RegistryMonitor
{
    private const int c_pollMs = 250;

    private readonly RegistryHive m_hive;
    private readonly string m_subKey;
    private Thread m_thread;

    public event EventHandler RegChanged;
    public event ErrorEventHandler Error;

    public RegChangeNotifyFilter RegChangeNotifyFilter { get; set; }

    public RegistryMonitor(RegistryHive registryHive, string subKey)
    {
        m_hive = registryHive;
        m_subKey = subKey;
        RegChangeNotifyFilter = RegChangeNotifyFilter.Value;
    }

    public void Start()
    {
        if (m_thread != null) return;
        m_thread = new Thread(monitorThread);
        m_thread.IsBackground = true;
        m_thread.Start();
    }

    private void monitorThread()
    {
        try
        {
            Dictionary<string, string> last = readValues();
            while (true)
            {
                Thread.Sleep(c_pollMs);
                Dictionary<string, string> now = readValues();
                if (!sameValues(last, now))
                {
                    last = now;
                    EventHandler handler = RegChanged;
                    if (handler != null) handler(this, EventArgs.Empty);
                }
            }
        }
        catch (Exception ex)
        {
            ErrorEventHandler handler = Error;
            if (handler != null) handler(this, new ErrorEventArgs(ex));
        }
    }

    private Dictionary<string, string> readValues()
    {
        using (RegistryKey baseKey = RegistryKey.OpenBaseKey(m_hive, RegistryView.Default))
        using (RegistryKey key = baseKey.OpenSubKey(m_subKey))
        {
            if (key == null)
            {
                throw new IOException("can't read registry key " + m_subKey);
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string name in key.GetValueNames())
            {
                object value = key.GetValue(name);
                values[name] = value is string[] ? string.Join("\n", (string[])value)
                    : value is byte[] ? BitConverter.ToString((byte[])value) : Convert.ToString(value);
            }
            return values;
        }
    }

    private static bool sameValues(Dictionary<string, string> a, Dictionary<string, string> b)
    {
        if (a.Count != b.Count) return false;
        foreach (KeyValuePair<string, string> pair in a)
        {
            string other;
            if (!b.TryGetValue(pair.Key, out other) || other != pair.Value) return false;
        }
        return true;
    }
}
