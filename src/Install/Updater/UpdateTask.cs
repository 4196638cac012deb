/*
 * Runs a phased update and install that can resume after a reboot. Phase 0 relaunches itself as
 * phase 1. With a web interaction, phase 1 downloads a fresh updater and relaunches through it.
 * Later phases obtain the installer if no local file is usable, run it, and report each step to
 * the service. ProcessInternally only records what should happen next in _action and _result.
 * Process then performs those side effects: registry writes or cleanup, a boot-time scheduled
 * task, a reboot, or a relaunch. Arguments survive a reboot in a per-session registry key, and the
 * boot task passes only the session id, so the constructor rebuilds everything else from the
 * registry.
 */
using Garvanex.Data;
using Garvanex.Infrastructure;
using Garvanex.Infrastructure.CommandLine;
using Garvanex.Infrastructure.Extensions;
using Garvanex.Infrastructure.Services;
using Garvanex.Infrastructure.Utililities;
using Garvanex.Infrastructure.Web;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using Action = Microsoft.Win32.TaskScheduler.Action;
using DownloadProgressChangedEventArgs = Garvanex.Infrastructure.Web.DownloadProgressChangedEventArgs;

namespace Install.Updater
{
    /// <summary>
    /// Build with the parsed arguments, then call Process once. The constructor validates the
    /// input, ProcessInternally decides the outcome, and Process carries it out.
    /// </summary>
    class UpdateTask
    {
        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE. The Updater subkey holds SessionId and TimeStamp values
        /// plus one subkey per session that holds its saved arguments.
        /// </summary>
        public const string REGISTRY_ROOT = @"SOFTWARE\CYTETIX\RalsaVel";
        public const string REGISTRY_UPDATER_ROOT = REGISTRY_ROOT + @"\Updater";
        /// <summary>
        /// ScheduleTask and UnscheduleTask share this fixed name, so registering replaces any
        /// earlier task and each new run can find and remove it.
        /// </summary>
        const string RunUpdaterTaskName = @"{77162173-8D8F-4575-879C-22F79E82F572}";
        const string RunUpdaterTaskDescription = @"VMS installation task";
        /// <summary>
        /// Flags combine. A reboot-requiring install sets ScheduleTask, RebootServer and
        /// WriteRegistry together, and Process checks each flag in its own fixed order.
        /// </summary>
        [Flags]
        enum ActionKind
        {
            RestartWithSessionOnly = 1 << 0,
            ScheduleTask =           1 << 1,
            RebootServer =           1 << 2,
            WriteRegistry =          1 << 3,
            CleanRegistry =          1 << 4,
            Restart =                1 << 5,
        }
        /// <summary>
        /// Merged argument set. Values given on the command line take precedence over values
        /// restored from the registry for the same session.
        /// </summary>
        readonly IDictionary<ArgumentType, string> _arguments;
        readonly Uri _baseUri;
        readonly string _directory;
        /// <summary>
        /// A value of 0 means relaunch, 1 means the updater self-update step (web interaction
        /// only), and 2 or 3 mean install. Anything above 3 is rejected in ProcessInternally.
        /// </summary>
        readonly int _phase;
        readonly Uri _serviceUri;
        readonly string _session;
        /// <summary>
        /// Stays 0 when a step fails or is cancelled, and in that case Process performs no side
        /// effect.
        /// </summary>
        ActionKind _action;
        /// <summary>
        /// Starts as this executable. After phase 1 it becomes the downloaded updater, so
        /// relaunches and the boot task use the new file.
        /// </summary>
        string _path = System.Reflection.Assembly.GetEntryAssembly().Location;
        string _install;
        Interaction _interaction;
        /// <summary>
        /// Exit code returned by Process: 0, an exception HResult, or an installer exit code that
        /// is not treated as a reboot.
        /// </summary>
        int _result;
        internal UpdateTask(IDictionary<ArgumentType, string> arguments)
        {
            // Removes the boot task first, so a run started by that task does not start again on
            // the next boot.
            UnscheduleTask();
            Helpers.Log("UpdateTask parameters");
            foreach (var x in arguments)
                Helpers.Log($"{x.Key} = {x.Value}");
            Helpers.Log("");

            _arguments = arguments;

            // Without a session a new upper-case braced GUID is created. With a session, the
            // constructor restores arguments saved for it earlier.
            _arguments.TryGetValue(ArgumentType.Session, out _session);
            if (_session == null)
            {
                _session = Guid.NewGuid().ToString("B").ToUpper();
            }
            else
            {
                _session = _session.ToUpper();
                // Only keys missing from the command line are taken from the registry. A relaunch
                // at boot carries just Session and Unschedule, so Host, Service, Phase and the
                // rest come from the registry.
                foreach (var x in LoadFromRegistry(_session).Where(argument => !_arguments.ContainsKey(argument.Key)))
                    _arguments.Add(x);
            }

            _install = _arguments.GetValueOrDefault(ArgumentType.Install);
            // A path restored from the registry may be an empty string (WriteToRegistry stores
            // nulls that way). File.Exists fails for it, so it is reset to null here.
            if (_install != null && !File.Exists(_install))
            {
                Helpers.Log($"Install file {_install} not found. Resetting to null.");
                _install = null;
            }

            _baseUri = _arguments.GetValueOrDefault(ArgumentType.Host)?.Get(x => new Uri(x));
            _serviceUri = _arguments.GetValueOrDefault(ArgumentType.Service)?.Get(x => new Uri(x, UriKind.Relative));
            _directory = _arguments.GetValueOrDefault(ArgumentType.Directory);
            // Phase defaults to 0 when absent. int.Parse throws on a non-numeric value.
            _phase = _arguments.GetValueOrDefault(ArgumentType.Phase)?.Get(int.Parse) ?? 0;
            // Host and Service are required only when there is no usable install file. So if the
            // interaction is not web, _install is known to exist at this point.
            if (_install == null && _baseUri == null)
                throw new ArgumentNullException(ArgumentType.Host.ToString());
            if (_install == null && _serviceUri == null)
                throw new ArgumentNullException(ArgumentType.Service.ToString());
            // Downloads go to the temp folder by default. An explicit directory must already
            // exist.
            if (string.IsNullOrWhiteSpace(_directory))
                _directory = Path.GetTempPath();
            if (!Directory.Exists(_directory))
                throw new DirectoryNotFoundException();
        }
        internal int Process()
        {
            // Only exceptions that escape ProcessInternally (phase too large, interaction setup)
            // mark the registry for cleanup. Failures inside ProcessWithInteraction are handled
            // there.
            try { ProcessInternally(); } catch (Exception e) { _result = e.HResult; _action |= ActionKind.CleanRegistry; }
            Helpers.Log($"Processed. Action = {_action}");
            if (_action.HasFlag(ActionKind.CleanRegistry))
                CleanupRegistry();
            // Registry writes precede scheduling and rebooting because the boot task passes only
            // the session id. Phase is saved as the next value, e.g. phase 2 saves 3, and a reboot
            // from phase 3 saves 4, which the next run rejects and cleans up.
            if (_action.HasFlag(ActionKind.WriteRegistry))
            {
                int next = _phase + 1;
                var arguments =
                    _arguments.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value);
                arguments.Update(ArgumentType.Phase, next == 0 ? null : next.ToString());
                arguments.Update(ArgumentType.Session, _session);
                arguments.Update(ArgumentType.Install, _install);
                WriteToRegistry(_session, arguments);
            }
            // Registered with the possibly updated _path, so the boot relaunch uses the updater
            // downloaded in phase 1.
            if (_action.HasFlag(ActionKind.ScheduleTask))
                ScheduleTask(_path, _session);
            if (_action.HasFlag(ActionKind.RebootServer))
                Helpers.RebootServer();
            if (_action.HasFlag(ActionKind.RestartWithSessionOnly))
            {
                var arguments = new Dictionary<ArgumentType, string>
                {
                    { ArgumentType.Session, _session },
                };
                Helpers.SpawnNewInstance(_path, arguments);
            }
            // Relaunch with all non-null arguments and the next phase. For example, phase 0 yields
            // phase 1, and a successful phase 1 yields phase 2 under the new updater.
            if (_action.HasFlag(ActionKind.Restart))
            {
                int next = _phase + 1;
                var arguments =
                    _arguments.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value);
                arguments.Update(ArgumentType.Phase, next == 0 ? null : next.ToString());
                arguments.Update(ArgumentType.Session, _session);
                arguments.Update(ArgumentType.Install, _install);
                Helpers.SpawnNewInstance(_path, arguments);
            }
            return _result;
        }
        void ProcessInternally()
        {
            // Throws before the interaction exists. Process then catches it and clears the
            // registry, which ends a chain that kept asking for reboots.
            if (_phase > 3)
                throw new Exception("Phase too large");
            // Phase 0 does no work of its own and only arranges a relaunch as phase 1.
            if (_phase == 0)
            {
                _action = ActionKind.Restart;
                return;
            }
            using (_interaction = GetInteraction())
            {
                // Cancellation is swallowed and leaves _result unchanged. Any other failure keeps
                // its HResult, but _action is left as it was, so the registry is not cleaned.
                try
                {
                    ProcessWithInteraction();
                }
                catch (OperationCanceledException)
                {
                    // ignored
                }
                catch (Exception e)
                {
                    _result = e.HResult;
                }
            }
        }
        /// <summary>
        /// A web interaction is used only when both the host and the service path are known.
        /// Otherwise a plain Interaction is used, and SendMessage then does nothing. Initialize
        /// runs before the caller uses the interaction.
        /// </summary>
        Interaction GetInteraction()
        {
            Interaction interaction;
            if (_baseUri != null && _serviceUri != null)
                interaction = new WebInteraction(new Uri(_baseUri, _serviceUri));
            else
                interaction = new Interaction();
            interaction.Initialize();
            return interaction;
        }
        void ProcessWithInteraction()
        {
            // Self-update step. On every failure it reports the error and returns with _action
            // unset, so no relaunch follows.
            if (_phase == 1 && _interaction is WebInteraction)
            {
                DownloadTask downloadTask;
                using (var response = SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_GET_UPDATER_URL))
                {
                    if (Helpers.GetActionType(response) == ACTION.ACTION_CANCEL)
                        return;
                    // The service answers with a relative URL in the Url header, resolved against
                    // the host. The same directory is passed for both final and temporary files.
                    downloadTask = new DownloadTask(new Uri(_baseUri, new Uri(response.Headers["Url"], UriKind.Relative)), _directory, _directory);
                }
                try
                {
                    DownloadFileWithRetry(downloadTask, MESSAGE_TYPE.MESSAGE_TYPE_CHECKING, _interaction);
                }
                catch (Exception exception)
                {
                    // Each response is disposed at once through an empty using block. Here only
                    // the report matters.
                    using (SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_CHECKING, exception.HResult, 0, exception.Message))
                    {
                    }
                    return;
                }
                // The download can finish without error yet fail the length or MD5 check. It is
                // reported as a validation error instead of being used.
                if (!downloadTask.Validated)
                {
                    using (SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_CHECKING, ErrorCodes.DVRSC_E_FILE_VALIDATION_FAILED))
                    {
                    }
                    return;
                }
                using (var response = SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_CHECKING, progress: 100))
                {
                    if (Helpers.GetActionType(response) == ACTION.ACTION_CANCEL)
                        return;
                }
                // The new updater becomes the relaunch target, and Helpers.ExtractConfig is given
                // that file before the restart.
                _path = downloadTask.GetTargetPath();
                _action = ActionKind.Restart;
                Helpers.ExtractConfig(_path);
                return;
            }
            // Reached in phase 1 without a web interaction and in phases 2 and 3. The download is
            // skipped whenever the install file still exists.
            if (string.IsNullOrEmpty(_install) || !File.Exists(_install))
            {
                DownloadTask downloadTask;
                using (var response = SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_GET_INSTALL_URL))
                {
                    if (Helpers.GetActionType(response) == ACTION.ACTION_CANCEL)
                        return;
                    downloadTask = new DownloadTask(new Uri(_baseUri, new Uri(response.Headers["Url"], UriKind.Relative)), _directory, _directory);
                }
                try
                {
                    DownloadFileWithRetry(downloadTask, MESSAGE_TYPE.MESSAGE_TYPE_DOWNLOADING, _interaction);
                }
                catch (Exception exception)
                {
                    using (SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_DOWNLOADING, exception.HResult, 0, exception.Message))
                    {
                    }
                    
                    return;
                }
                if (!downloadTask.Validated)
                {
                    using (SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_DOWNLOADING, ErrorCodes.DVRSC_E_FILE_VALIDATION_FAILED))
                    {
                    }
                    return;
                }
                using (var response = SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_DOWNLOADING, progress: 100))
                {
                    if (Helpers.GetActionType(response) == ACTION.ACTION_CANCEL)
                        return;
                }
                // The downloaded file becomes the installer only if the service answers
                // ACTION_INSTALL. Cancel stops here.
                using (var response = SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_DOWNLOAD_COMPLETE, progress:100))
                {
                    var action = Helpers.GetActionType(response);
                    if (action == ACTION.ACTION_CANCEL)
                        return;
                    if (action == ACTION.ACTION_INSTALL)
                        _install = downloadTask.GetTargetPath();
                }
            }
            int result;
            try
            {
                // Installer launch failures are reported and end the step with _action unset.
                result = RunInstaller(_install, _interaction);
            }
            catch (Exception exception)
            {
                using (SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_INSTALLING, exception.HResult, 0, exception.Message))
                {
                }
                return;
            }
            switch (result)
            {
                // Success clears the saved session, so no later run resumes it.
                case 0:
                    _action = ActionKind.CleanRegistry;
                    using (SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_INSTALLATION_COMPLETE))
                    {
                    }
                    break;
                // 1641 and 3010 are the Windows Installer codes for a reboot initiated or
                // required. Together with the listed HRESULT they cause a reboot followed by the
                // next phase at boot.
                case 1641:
                case 3010:
                case unchecked((int)0x80131509):
                    _action = ActionKind.ScheduleTask | ActionKind.RebootServer | ActionKind.WriteRegistry;
                    using (SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_REBOOTING))
                    {
                    }
                    break;
                // Other exit codes are only reported. _action stays unset, so the session key is
                // kept.
                default:
                    using (SendMessage(MESSAGE_TYPE.MESSAGE_TYPE_INSTALLATION_COMPLETE, result))
                    {
                    }
                    break;
            }
        }
        /// <summary>
        /// Returns null when the interaction is not web. Callers dispose the response, and a using
        /// on null is allowed.
        /// </summary>
        WebResponse SendMessage(MESSAGE_TYPE messageType, int result = 0, int progress = 0, string resultText = null)
        {
            if (_interaction is WebInteraction == false)
                return null;
            Helpers.Log($"SendMessage {messageType} {result:X} {progress} {resultText}");
            // Uses the interaction's token, so cancelling the interaction also aborts messages
            // that are still pending.
            var response = Helpers.SendMessage(new Uri(_baseUri, _serviceUri), messageType, _interaction.CancellationToken, result, progress, resultText);
            Helpers.Log($"SendMessage {messageType} completed");
            return response;
        }
        void WriteToRegistry(string sessionId, IDictionary<ArgumentType, string> arguments)
        {
            Helpers.Log($"WriteToRegistry sessionId={sessionId}");
            Misc.SetRegistryValue(RegistryHive.LocalMachine, REGISTRY_UPDATER_ROOT, "SessionId",
                RegistryView.Default, sessionId, RegistryValueKind.String);
            Misc.SetRegistryValue(RegistryHive.LocalMachine, REGISTRY_UPDATER_ROOT, "TimeStamp",
                RegistryView.Default, DateTime.UtcNow.ToString(), RegistryValueKind.String);
            // The session subkey is deleted before rewriting, so arguments dropped since the last
            // save do not come back on load.
            Misc.DeleteRegistryKey(RegistryHive.LocalMachine, REGISTRY_UPDATER_ROOT + @"\" + sessionId,
                RegistryView.Default);
            // Null values are saved as empty strings because registry string values cannot be
            // null.
            foreach (var argument in arguments)
            {
                Misc.SetRegistryValue(RegistryHive.LocalMachine, REGISTRY_UPDATER_ROOT + @"\" + sessionId,
                    argument.Key.ToString(), RegistryView.Default, argument.Value ?? string.Empty,
                    RegistryValueKind.String);
            }
        }
        /// <summary>
        /// Probes one value per ArgumentType name and returns only those present. A missing key
        /// gives an empty dictionary.
        /// </summary>
        IDictionary<ArgumentType, string> LoadFromRegistry(string sessionId)
        {
            Helpers.Log($"LoadFromRegistry sessionId={sessionId}");
            var arguments = new Dictionary<ArgumentType, string>();
            foreach (ArgumentType argument in Enum.GetValues(typeof(ArgumentType)))
            {
                if (Misc.TryGetRegistryValue<string>(RegistryHive.LocalMachine,
                    REGISTRY_UPDATER_ROOT + @"\" + sessionId,
                    argument.ToString(), RegistryView.Default, out var value))
                {
                    arguments.Add(argument, value);
                    Helpers.Log($"{argument} = {value}");
                }
            }
            return arguments;
        }

        /// <summary>
        /// Deletes the whole Updater key, including SessionId, TimeStamp and every session subkey,
        /// not just the current session.
        /// </summary>
        void CleanupRegistry()
        {
            Misc.DeleteRegistryKey(RegistryHive.LocalMachine, REGISTRY_UPDATER_ROOT, RegistryView.Default);
        }
        /// <summary>
        /// Resumes the same DownloadTask across attempts. Only attempts that add no bytes count
        /// toward the limit. For example, writing 500, then 0, 0 and 0 bytes throws after the
        /// fourth attempt, while any progress resets the count to 0.
        /// </summary>
        static void DownloadFileWithRetry(DownloadTask downloadTask, MESSAGE_TYPE messageType, Interaction interaction, int maxRetryCount = 3)
        {
            var retry = 0;
            do
            {
                Helpers.Log($"Retry count {retry}.");
                downloadTask.Exception = null;
                var bytesWrittenPrev = downloadTask.BytesWritten;
                DownloadFile(downloadTask,messageType, interaction);
                if (downloadTask.BytesWritten == bytesWrittenPrev)
                {
                    Helpers.Log("No bytes downloaded. Increase retry count.");
                    retry++;
                }
                else
                {
                    Helpers.Log($"{downloadTask.BytesWritten - bytesWrittenPrev} bytes downloaded. Reset retry count.");
                    retry = 0;
                }
                // No error means the attempt ended normally, and the caller still checks
                // Validated. A validated file is accepted even if cancellation left an exception.
                if (downloadTask.Exception == null || downloadTask.Validated)
                {
                    Helpers.Log("Download finished.");
                    return;
                }
                // More bytes than the first response announced means the data cannot be trusted,
                // so the download stops without retrying.
                if (downloadTask.BytesWritten > downloadTask.FileLength)
                {
                    Helpers.Log("Downloaded more than requested.");
                    throw new WebException();
                }
            }
            while (retry < maxRetryCount);
            Helpers.Log("Retry count reached maximim");
            // Rethrows the last attempt's exception. The caller reports it as a download error.
            throw downloadTask.Exception;
        }
        /// <summary>
        /// Runs one attempt from BytesWritten and stores the outcome in downloadTask rather than
        /// throwing. The exception is a cancellation requested before the start, which propagates
        /// to the caller.
        /// </summary>
        static void DownloadFile(DownloadTask downloadTask, MESSAGE_TYPE messageType, Interaction interaction)
        {
            Helpers.Log($"DownloadFile {downloadTask.Uri} from {downloadTask.BytesWritten}");
            var cancellationToken = interaction.CancellationToken;
            cancellationToken.ThrowIfCancellationRequested();
            var download = new Download { IgnoreCertificateErrors = false };
            // Bytes already on disk before this attempt. The progress handler adds them so the
            // percentage covers the whole file.
            var range = downloadTask.BytesWritten;

            var syncLock = new object();
            EventHandler<ResponseReceivedEventArgs> responseReceivedEventHandler = (o, e) =>
            {
                Helpers.Log("Response received");
                // The name is taken from Content-Disposition with the inline prefix and quotes
                // stripped. A response without that header fails inside the handler.
                var name = e.WebResponse.Headers["Content-Disposition"].Replace("inline; filename=", string.Empty).Replace("\"", string.Empty);
                Helpers.Log($"Response: Filename={name} OriginalFilename={e.WebResponse.Headers["Original-Filename"]} Md5={e.WebResponse.Headers["MD5"]} ContentLenght={e.WebResponse.ContentLength}");
                // The first response fixes the expected name, MD5 and length. Resumed attempts
                // only compare the MD5, and a mismatch means the server now sends a different
                // file, so the transfer is cancelled.
                if (downloadTask.Started == false)
                {
                    downloadTask.Started = true;
                    downloadTask.Filename = name;
                    downloadTask.OriginalFilename = e.WebResponse.Headers["Original-Filename"];
                    downloadTask.Md5 = e.WebResponse.Headers["MD5"];
                    downloadTask.FileLength = e.WebResponse.ContentLength;
                    Helpers.Log($"Filename={downloadTask.Filename} OriginalFilename={downloadTask.OriginalFilename} Md5={downloadTask.Md5} FileLength={downloadTask.FileLength} ContentLenght={e.WebResponse.ContentLength}");
                }
                else
                {
                    if (downloadTask.Md5 != e.WebResponse.Headers["MD5"])
                    {
                        e.Cancel = true;
                        Helpers.Log("Different file. Cancelling download...");
                        return;
                    }
                    Helpers.Log($"Filename={downloadTask.Filename} OriginalFilename={downloadTask.OriginalFilename} Md5={downloadTask.Md5} FileLength={downloadTask.FileLength} ContentLenght={e.WebResponse.ContentLength}");
                }
                var fileInfo = new FileInfo(downloadTask.GetTargetPath());
                // If the final file is already there with the expected length and hash, the
                // transfer is cancelled and marked validated, so no data is fetched.
                if (fileInfo.Exists && fileInfo.Length == downloadTask.FileLength && ValidateFile(downloadTask.GetTargetPath(), downloadTask.Md5))
                {
                    downloadTask.Validated = true;
                    e.Cancel = true;
                    Helpers.Log("Already downloaded. Cancelling download...");
                }
                else
                {
                    // Data always goes to the temporary path. The final path is replaced only
                    // after validation.
                    e.Path = downloadTask.GetTempPath();
                    Helpers.Log($"Download to {e.Path}");
                }
            };
            download.ResponseReceived += responseReceivedEventHandler;
            EventHandler<DownloadCompletedEventArgs> downloadCompletedEventHandler = (o, e) =>
            {
                downloadTask.BytesWritten = e.BytesWritten;
                downloadTask.Exception = e.Exception;
                Helpers.Log($"Bytes written {e.BytesWritten} Cancelled {e.Cancelled} Exception {e.Exception}");
                // A cancellation after validation removes the unused temporary file. Any other
                // cancellation leaves it for the next resume.
                if (e.Cancelled)
                {
                    if (downloadTask.Validated)
                        File.Delete(downloadTask.GetTempPath());
                    else
                        Helpers.Log("Cancelled");
                    return;
                }
                if (e.Exception != null)
                {
                    Helpers.Log("Download failed. " + e.Exception);
                    return;
                }
                var fileInfo = new FileInfo(downloadTask.GetTempPath());
                // A temporary file of the right length and MD5 replaces any earlier final file and
                // marks the task validated. A mismatch leaves Validated false, and the caller
                // reports it.
                if (fileInfo.Exists && fileInfo.Length == downloadTask.FileLength && ValidateFile(downloadTask.GetTempPath(), downloadTask.Md5))
                {
                    File.Delete(downloadTask.GetTargetPath());
                    File.Move(downloadTask.GetTempPath(), downloadTask.GetTargetPath());
                    downloadTask.Validated = true;
                }
            };

            download.DownloadCompleted += downloadCompletedEventHandler;
            EventHandler<DownloadProgressChangedEventArgs> downloadProgressChangedEventHandler = (o, e) =>
            {
                lock(syncLock)
                {
                    // ContentLength covers only the remaining range here. For example, 400 bytes
                    // already held, 600 remaining and 300 received gives (300+400)/(600+400)*100 =
                    // 70.
                    var percent = (float)(e.TotalBytesReceived + range) / (e.ContentLength + range) * 100;
                    interaction.ReportProgress(new ProgressMessage
                    {
                        MessageType = messageType,
                        ProgressPercentage = (int)percent
                    });
                }
            };
            download.DownloadProgressChanged += downloadProgressChangedEventHandler;
            Exception interactionException = null;
            // Cancels the download when the interaction reports a failure. That error is used only
            // if the download itself recorded none.
            EventHandler<Interaction.FailedEventArgs> failedEventHandler = (o, e) =>
            {
                Helpers.Log($"Failed. Cancelling download. {e.Exception}");
                interactionException = e.Exception;
                download.Cancel();
            };
            interaction.Failed += failedEventHandler;

            try
            {
                // The registration cancels the transfer when the token fires. Wait then throws,
                // and the catch below records that as the attempt's exception.
                using (cancellationToken.Register(() => { download.Cancel(); }))
                {
                    download.Start(downloadTask.Uri, downloadTask.BytesWritten).Wait(interaction.CancellationToken);
                }
                if(downloadTask.Exception == null && interactionException != null)
                    downloadTask.Exception = interactionException;
            }
            catch (Exception e)
            {
                downloadTask.Exception = e;
            }
            finally
            {
                download.ResponseReceived -= responseReceivedEventHandler;
                download.DownloadCompleted -= downloadCompletedEventHandler;
                download.DownloadProgressChanged -= downloadProgressChangedEventHandler;
                interaction.Failed -= failedEventHandler;
                // Handlers are detached after every attempt because the interaction outlives it. A
                // null progress message is then reported.
                interaction.ReportProgress(null);
            }
        }
        /// <summary>
        /// Any read or hashing error counts as a mismatch, so a missing or locked file gives false
        /// instead of throwing.
        /// </summary>
        static bool ValidateFile(string path, string md5)
        {
            try
            {
                return HashHelper.GetMd5HashFromFile(path) == md5;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the installer's exit code. Progress reports are wrapped in empty catches so a
        /// reporting failure cannot stop the installation.
        /// </summary>
        internal static int RunInstaller(string path, Interaction interaction)
        {
            try
            {
                try
                {
                    interaction.ReportProgress(new ProgressMessage {
                        MessageType = MESSAGE_TYPE.MESSAGE_TYPE_INSTALLING,
                        ProgressPercentage = 0,
                    });
                }
                catch { }
                EventHandler<ProgressChangedEventArgs> progressChangedEventHandler = (sender, args) =>
                {
                    try
                    {
                        interaction.ReportProgress(new ProgressMessage
                        {
                            MessageType = MESSAGE_TYPE.MESSAGE_TYPE_INSTALLING,
                            ProgressPercentage = args.ProgressPercentage,
                        });
                    }
                    catch { }
                };
                // Progress pushed to this service over a named pipe is forwarded to the
                // interaction as installing progress.
                var progressNotificationService = new ProgressNotificationService();
                try
                {
                    progressNotificationService.ProgressChanged += progressChangedEventHandler;
                    using (var serviceHost = new ServiceHost(progressNotificationService, new Uri(Constants.NetPipeRootUri)))
                    {
                        serviceHost.AddServiceEndpoint(typeof(Garvanex.Infrastructure.Services.IProgressNotificationService), new NetNamedPipeBinding(), Constants.ProgressNotificationService);
                        try
                        {
                            // A failure to open is only logged, and the installer still runs
                            // without progress updates.
                            serviceHost.Open();
                            Helpers.Log($"Service host opened at {Constants.NetPipeRootUri}");
                        }
                        catch (Exception ex)
                        {
                            Helpers.Log($"Service host failed to open {ex}");
                        }
                        try
                        {
                            Helpers.Log($"Service host state = {serviceHost.State}");
                            // The installer runs with the arguments /quiet INSTALLMODE=1.
                            var processStartInfo = new ProcessStartInfo(path, "/quiet INSTALLMODE=1");
                            Helpers.Log($"Start process {processStartInfo.FileName} {processStartInfo.Arguments}");
                            using var process = System.Diagnostics.Process.Start(processStartInfo);
                            // Process.Start returns null when it starts no new process. That is
                            // treated as a launch failure.
                            if (process == null)
                                throw new InvalidOperationException();
                            Helpers.Log($"process started {process.Id}");
                            // Waits without a time limit and logs every 5 seconds while the
                            // installer is still running.
                            while (!process.WaitForExit(5000))
                                Helpers.Log($"process {process.Id} is still alive");
                            Helpers.Log($"Process exited with {process.ExitCode}");
                            return process.ExitCode;
                        }
                        finally
                        {
                            try
                            {
                                try
                                {
                                    // Closes only a host that opened. A close timeout falls back
                                    // to Abort, and other errors are swallowed so they cannot
                                    // replace the exit code.
                                    if (serviceHost.State == CommunicationState.Opened || serviceHost.State == CommunicationState.Opening)
                                    {
                                        serviceHost.Close();
                                        Helpers.Log("Service host closed");
                                    }
                                }
                                catch (TimeoutException)
                                {
                                    serviceHost.Abort();
                                    Helpers.Log("Service host abored");
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                finally
                {
                    // Detaches the handler even when the host or the process fails.
                    progressNotificationService.ProgressChanged -= progressChangedEventHandler;
                }
            }
            finally
            {
                try
                {
                    interaction.ReportProgress(null);
                }
                catch { }
            }
        }
        /// <summary>
        /// Registers a boot-triggered task that runs path as SYSTEM at the highest run level. It
        /// passes only the session id and Unschedule, and the constructor restores the rest from
        /// the registry.
        /// </summary>
        public static void ScheduleTask(string path, string sessionId)
        {
            var argSession = new Argument<ArgumentType>(ArgumentType.Session) { Value = sessionId };
            var argUnschedule = new Argument<ArgumentType>(ArgumentType.Unschedule);
            // Each argument is converted to command-line tokens and encoded before the tokens are
            // joined with spaces.
            var arguments = string.Join(" ", new[] { argSession, argUnschedule }.SelectMany(x => x.ToArguments()
                .Select(CommandLineHelpers.EncodeParameterArgument)));
            Helpers.Log($"Schedule a task {path} {arguments}");
            using (var taskService = new TaskService())
            {

                var task = taskService.NewTask();
                if (!string.IsNullOrEmpty(RunUpdaterTaskDescription))
                    task.RegistrationInfo.Description = RunUpdaterTaskDescription;
                task.Triggers.Add(new BootTrigger());
                task.Actions.Add(new ExecAction(path, arguments, null));
                task.Principal.RunLevel = TaskRunLevel.Highest;
                // CreateOrUpdate overwrites an existing task with the same name instead of
                // failing.
                taskService.RootFolder.RegisterTaskDefinition(RunUpdaterTaskName, task,
                    TaskCreation.CreateOrUpdate,
                    "SYSTEM", null, TaskLogonType.ServiceAccount, null);
            }
        }
        /// <summary>
        /// Deletes the task only when it is found. Passing false also keeps DeleteTask from
        /// throwing if the task vanished in between.
        /// </summary>
        static void UnscheduleTask()
        {
            using (var taskService = new TaskService())
            {
                var exists = taskService.RootFolder.AllTasks.Any(x => x.Name == RunUpdaterTaskName);
                Helpers.Log($"Scheduled tasks exists? Result={exists}");
                if (exists)
                    taskService.RootFolder.DeleteTask(RunUpdaterTaskName, false);
            }
        }
    }
}
