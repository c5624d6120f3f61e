/*
 * Windows service whose start and stop go to one static ServiceSchedulerManager. OnStart calls
 * Start(false) and OnStop calls Stop2.
 */
using System.ServiceProcess;
using ProgDVBPlatformDependedCode;

namespace NetSchedulerService
{
    // Служба меняет токен доступа на  LocalService . (в проектер )
    
    public partial class Service1 : ServiceBase
    {
        static ServiceSchedulerManager _service = new ServiceSchedulerManager();
        public Service1()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            _service.Start(false);
        }

        protected override void OnStop()
        {
            _service.Stop2();
        }

    }
}
