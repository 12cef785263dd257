using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class KillGui3Tests
    {
        /// <summary>
        /// A process is named after its executable file: a copy of sleep named like the product.
        /// </summary>
        private static Process startSleep(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string exe = Path.Combine(folder, name);
            File.Copy("/bin/sleep", exe);
            Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
            return Process.Start(exe, "60");
        }

        [Fact]
        public void EndsTheProductsProcessesAndNoOther()
        {
            Process product = startSleep("UniversalVirtuControlPanel2");
            Process other = startSleep("ControlPanel");
            try
            {
                Assert.Equal(0, Programs.Run("killGui3.exe", ""));
                Assert.True(product.WaitForExit(10000));
                Assert.False(other.HasExited);
            }
            finally
            {
                Programs.Stop(product);
                Programs.Stop(other);
            }
        }
    }
}
