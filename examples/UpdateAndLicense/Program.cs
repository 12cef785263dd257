using System;
using common;

namespace UpdateAndLicense
{
    /// <summary>
    /// A caller of the common library: checks for an update when one is due, then keeps a user
    /// activation key and asks for the licence status.
    /// Usage: UpdateAndLicense.exe version-url [activation-key]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: UpdateAndLicense.exe version-url [activation-key]");
                return -1;
            }

            if (VersionUpdateChecker.checkScheduledUpdate())
            {
                int result = VersionUpdateChecker.checkForUpdate(args[0]);
                switch (result)
                {
                    case VersionUpdateChecker.e_update:
                        Console.WriteLine(VersionUpdateChecker.c_updateNeeded);
                        VersionUpdateChecker.scheduleNextCheck(VersionUpdateChecker.c_nextCheckOnUpdate);
                        break;
                    case VersionUpdateChecker.e_noUpdate:
                        Console.WriteLine(VersionUpdateChecker.c_noUpdateNeeded);
                        VersionUpdateChecker.scheduleNextCheck(VersionUpdateChecker.c_nextCheckOnNoUpdate);
                        break;
                    default:
                        Console.WriteLine(VersionUpdateChecker.c_updateError);
                        VersionUpdateChecker.scheduleNextCheck(VersionUpdateChecker.c_intervalOnError / 1000);
                        break;
                }
            }
            else
            {
                Console.WriteLine("The next update check is not due yet.");
            }

            LicenseCheck license = new LicenseCheck(new LicenseGeneralInfo("", 1), true);
            if (args.Length > 1)
            {
                Console.WriteLine(license.setUserActivationKey(args[1])
                    ? "Activation key kept." : "Activation key refused: expected xxxx-xxxx-xxxx-xxxx-xxxx.");
            }
            Console.WriteLine("Licence status: " + license.getLicenseStatus());
            return 0;
        }
    }
}
