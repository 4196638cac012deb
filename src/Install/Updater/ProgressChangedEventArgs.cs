/*
 * Event data pairing a progress percentage with a message, both set once at construction and
 * read-only afterwards.
 */
using System;

namespace Install.Updater
{
    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(int progressPercentage, string progressMessage)
        {
            ProgressPercentage = progressPercentage;
            ProgressMessage = progressMessage;
        }

        public int ProgressPercentage { get; }
        public string ProgressMessage { get; }
    }
}
