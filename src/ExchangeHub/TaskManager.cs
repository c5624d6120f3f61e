/*
 * Holds one process-wide TaskManager instance whose Start call only stores the parameters it
 * receives.
 */
namespace ExchangeHub
{
    public class TaskManagerStartParams
    {
    }

    public class TaskManager
    {
        public static TaskManager _m = new TaskManager();

        TaskManagerStartParams m_Params;

        public void Start(TaskManagerStartParams prm)
        {
            m_Params = prm;
        }
    }
}
