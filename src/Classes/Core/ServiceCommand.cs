/*
 * Stops and starts the Windows services listed in the patch, and brings a service back to a
 * recorded status on rollback. StopPatchServices and StartPatchServices walk Common.Patch.Services
 * in list order. After each service reaches its status, they add a service execution to
 * Common.BackupExecutionCommand, so a service whose stop or start throws or times out is not
 * recorded. All three public methods go through SetServiceStatus, which returns early when the
 * service already has the wanted status.
 */
using System;
using System.ServiceProcess;
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;

namespace MideVia.Classes.Core
{
    public class ServiceCommand
    {
        /// <summary>
        /// This is the longest wait for a service to reach its new status; after it, WaitForStatus
        /// throws a System.ServiceProcess.TimeoutException.
        /// </summary>
        private static readonly TimeSpan serviceTimeout = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Stops the services of the patch, recording each for the rollback.
        /// </summary>
        public void StopPatchServices()
        {
            foreach (string serviceName in Common.Patch.Services)
            {
                SetServiceStatus(serviceName, ServiceControllerStatus.Stopped);
                Common.BackupExecutionCommand.AddServiceExecution(serviceName, ServiceControllerStatus.Stopped);
            }
        }

        /// <summary>
        /// Starts the services of the patch again, recording each for the rollback.
        /// </summary>
        public void StartPatchServices()
        {
            foreach (string serviceName in Common.Patch.Services)
            {
                SetServiceStatus(serviceName, ServiceControllerStatus.Running);
                Common.BackupExecutionCommand.AddServiceExecution(serviceName, ServiceControllerStatus.Running);
            }
        }

        /// <summary>
        /// Brings the service to the status of the action.
        /// </summary>
        public void ServiceRollback(ServiceAction action)
        {
            SetServiceStatus(action.ServiceName, action.Status);
        }

        /// <summary>
        /// Only a Stopped target calls Stop; every other target status calls Start and then waits
        /// for that exact status.
        /// </summary>
        private void SetServiceStatus(string serviceName, ServiceControllerStatus status)
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                // Returning here skips the Stop or Start and the wait, so repeating a call with
                // the same status only logs.
                if (service.Status == status)
                {
                    Common.LogInThread("Service {0} is already {1}", serviceName, status);
                    return;
                }

                Common.LogInThread("Service {0}: {1} -> {2}", serviceName, service.Status, status);
                if (status == ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                }
                else
                {
                    service.Start();
                }

                service.WaitForStatus(status, serviceTimeout);
                Common.LogInThread("Service {0} is {1}", serviceName, status);
            }
        }
    }
}
