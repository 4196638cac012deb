/*
 * Carries a message type, a percentage and text for progress reporting.
 */
namespace Install.Updater
{
    public class ProgressMessage
    {
        public MESSAGE_TYPE MessageType { get; set; }

        public int ProgressPercentage { get; set; }

        public string ProgressText { get; set; }
    }
}
