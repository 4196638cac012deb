/*
 * WCF service contract through which progress is reported as a percentage plus a message.
 */
namespace Garvanex.Infrastructure.Services;

using System.ServiceModel;

[ServiceContract]
public interface IProgressNotificationService
{
    [OperationContract]
    void NotifyProgress(int progressPercentage, string progressMessage);
}
