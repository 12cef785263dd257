namespace VirtuControlPanel.Custom_enums
{
    /// <summary>
    /// The GPU vendor as a bit position: vendor n stands for mask 1 &lt;&lt; n.
    /// </summary>
    public enum ESystemGpuConfiguration
    {
        e_sgc_vendor0 = 0,
        e_sgc_vendor1 = 1,
        e_sgc_vendor2 = 2
    }
}
