/*
 * Turns each progress call received over the service channel into a ProgressChanged event. One
 * instance serves every caller and calls may overlap, so handlers can run on several threads at
 * once.
 */
using System;
using System.ServiceModel;

using Garvanex.Infrastructure.Services;

namespace Install.Updater
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class ProgressNotificationService : IProgressNotificationService
    {
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        #region IProgressNotificationService

        public void NotifyProgress(int progressPercentage, string progressMessage)
        {
            OnProgressChanged(new ProgressChangedEventArgs(progressPercentage, progressMessage));
        }

        #endregion


        #region 实现


        private void OnProgressChanged(ProgressChangedEventArgs e)
        {
            // The local copy keeps a handler that is removed after the null check from causing a
            // null call.
            EventHandler<ProgressChangedEventArgs> handle = this.ProgressChanged;

            if (handle != null)
            {
                handle(this, e);
            }
        }

        #endregion
    }
}
