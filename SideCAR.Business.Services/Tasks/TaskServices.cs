/*
 * Defines an empty task service whose no-argument constructor does nothing.
 */
namespace SideCAR.Business.Services.Tasks
{
    public class TaskServices
    {
        public TaskServices()
        {
            
        }
    }
}
