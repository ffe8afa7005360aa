/*
 * Holds a service name and the status that ServiceRollback restores.
 */
using System.ServiceProcess;

namespace MideVia.Classes.Objects
{
    public class ServiceAction
    {
        public string ServiceName { get; set; }
        public ServiceControllerStatus Status { get; set; }
    }
}
