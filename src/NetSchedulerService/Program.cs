/*
 * Entry point of the service executable. NoPCL is initialized first. An "install" or "uninstall"
 * argument, in any letter case, registers or removes the service and exits. Otherwise Service1 is
 * handed to the service control manager.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;

using NoPCL;
using NoPCLImp;
using ProgDVBPlatformDependedCode;
using CommonApplicationData;
using CommonWin32.ProgDvbExtAPI;


namespace NetSchedulerService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            NoPCLImplementation.Init(null);

            string[] args = Environment.GetCommandLineArgs(); 
            // args[0] is the executable path, so a length of 2 means exactly one user argument.
            if (args != null && args.Length == 2)
            {
                if (args[1].ToLower() == "install")
                {
                    {
                        Tools.Log log = new Tools.Log(null, "", false);
                    }
                    NtService.InstallProgService(false);
                    return;
                }
                else if (args[1].ToLower() == "uninstall")
                {
                    {
                        Tools.Log log = new Tools.Log(null, "", false);
                    }

                    NtService.InstallProgService(true);
                    return;
                }
            }
            
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new Service1() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
