/*
 * Addresses shared between programs: where the updater hosts the progress service that an
 * installer reports to (base address plus the endpoint's relative address).
 */
namespace Garvanex.Infrastructure
{
    public static class Constants
    {
        public const string NetPipeRootUri = "net.pipe://localhost/RalsaVel/Updater";

        public const string ProgressNotificationService = "ProgressNotificationService";
    }
}
