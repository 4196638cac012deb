/*
 * Command-line switches, progress message kinds, task kinds and user actions shared by the
 * updater.
 */
namespace Install.Updater;

using Garvanex.Infrastructure.CommandLine;

/// <summary>
/// Each member is paired with its switch string by the CommandArgument attribute, so renaming a
/// member leaves the switch unchanged.
/// </summary>
enum ArgumentType
{
    [CommandArgument("-host", false)]
    Host,

    [CommandArgument("-url", false)]
    Service,

    [CommandArgument("-cdir", false)]
    Directory,

    [CommandArgument("-phase", false)]
    Phase,

    [CommandArgument("-help", false)]
    Help,

    [CommandArgument("-session", false)]
    Session,

    [CommandArgument("-install", false)]
    Install,

    [CommandArgument("-unschedule", false)]
    Unschedule,
    
    [CommandArgument("-task", false)]
    Task,

    [CommandArgument("-vmsport", false)]
    VmsPort,
}

/// <summary>
/// Implicit values run from 0 to 9 in declaration order, so inserting a member shifts every later
/// value.
/// </summary>
public enum MESSAGE_TYPE
{
    MESSAGE_TYPE_NONE,

    MESSAGE_TYPE_GET_INSTALL_URL,

    MESSAGE_TYPE_DOWNLOADING,

    MESSAGE_TYPE_DOWNLOAD_COMPLETE,

    MESSAGE_TYPE_INSTALLING,

    MESSAGE_TYPE_INSTALLATION_COMPLETE,

    MESSAGE_TYPE_REBOOTING,

    MESSAGE_TYPE_GET_UPDATER_URL,

    MESSAGE_TYPE_CHECKING,

    MESSAGE_TYPE_PLATFORM_UNSUPPORTED,
}

/// <summary>
/// Upgrade is the zero default value.
/// </summary>
enum TaskType
{
    Upgrade,

    ResetConfiguration,
}

/// <summary>
/// Values 0 through 4 follow declaration order, and ACTION_NONE is the zero default.
/// </summary>
public enum ACTION
{
    ACTION_NONE,

    ACTION_CANCEL,

    ACTION_WAIT,

    ACTION_INSTALL,

    ACTION_RESTART,
}
