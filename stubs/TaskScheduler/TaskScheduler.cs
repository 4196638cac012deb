/*
 * Stand-in for the Task Scheduler library (NuGet TaskScheduler, Microsoft.Win32.TaskScheduler),
 * whose TaskService cannot start on Mono. Compiled into the updater only when it is not built on
 * Windows. It keeps each registered task as a text file "<name>.task" in the folder that
 * TASKSCHEDULER_DIR names (default: TaskScheduler in the local application data folder), so a
 * registered boot task, its action and its deletion can be seen. Only the members that the updater
 * and src/Microsoft/Win32/TaskScheduler/Fluent call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskCreation { Create = 2, Update = 4, CreateOrUpdate = 6 }

    public enum TaskLogonType { None, Password, S4U, InteractiveToken, Group, ServiceAccount, InteractiveTokenOrPassword }

    public enum TaskRunLevel { LUA, Highest }

    [Flags]
    public enum DaysOfTheWeek : short
    {
        Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64, AllDays = 127
    }

    public sealed class TaskService : IDisposable
    {
        public TaskService()
        {
            var folder = Environment.GetEnvironmentVariable("TASKSCHEDULER_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler");
            Directory.CreateDirectory(folder);
            RootFolder = new TaskFolder(folder);
        }

        public TaskFolder RootFolder { get; }

        public TaskDefinition NewTask() => new TaskDefinition();

        /// <summary>
        /// Does nothing in this stub, whereas the real TaskService releases its connection to the
        /// Task Scheduler service.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class TaskFolder
    {
        private readonly string _folder;

        internal TaskFolder(string folder)
        {
            _folder = folder;
        }

        public IEnumerable<Task> AllTasks =>
            Directory.GetFiles(_folder, "*.task").Select(x => new Task(Path.GetFileNameWithoutExtension(x)));

        /// <summary>
        /// This stub ignores createType, password and sddl, and overwrites any existing
        /// "&lt;path&gt;.task" file. The real library registers through the Task Scheduler service,
        /// where TaskCreation.Create fails for a task that already exists.
        /// </summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType,
            string userId, string password = null, TaskLogonType logonType = TaskLogonType.S4U, string sddl = null)
        {
            var text = new StringBuilder();
            text.AppendLine("Description: " + definition.RegistrationInfo.Description);
            text.AppendLine($"User: {userId} ({logonType}), run level {definition.Principal.RunLevel}");
            foreach (var trigger in definition.Triggers)
                text.AppendLine("Trigger: " + trigger);
            foreach (var action in definition.Actions)
                text.AppendLine("Action: " + action);
            File.WriteAllText(Path.Combine(_folder, path + ".task"), text.ToString());
            return new Task(path);
        }

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            var file = Path.Combine(_folder, name + ".task");
            if (!File.Exists(file) && exceptionOnNotExists)
                throw new FileNotFoundException("No such task", name);
            File.Delete(file);
        }
    }

    public sealed class Task
    {
        internal Task(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();

        public List<Trigger> Triggers { get; } = new List<Trigger>();

        public List<Action> Actions { get; } = new List<Action>();

        public TaskPrincipal Principal { get; } = new TaskPrincipal();
    }

    public sealed class RegistrationInfo
    {
        public string Description { get; set; }
    }

    public sealed class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
    }

    public abstract class Trigger
    {
    }

    public sealed class BootTrigger : Trigger
    {
        public override string ToString() => "at system startup";
    }

    public sealed class WeeklyTrigger : Trigger
    {
        public WeeklyTrigger(DaysOfTheWeek daysOfWeek = DaysOfTheWeek.Sunday, short weeksInterval = 1)
        {
            DaysOfWeek = daysOfWeek;
            WeeksInterval = weeksInterval;
        }

        public DaysOfTheWeek DaysOfWeek { get; set; }

        public short WeeksInterval { get; set; }

        public override string ToString() => $"weekly on {DaysOfWeek}, every {WeeksInterval} week(s)";
    }

    public abstract class Action
    {
    }

    public sealed class ExecAction : Action
    {
        public ExecAction(string path, string arguments = null, string workingDirectory = null)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public string Path { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }

        public override string ToString() => $"run \"{Path}\" {Arguments}";
    }
}

namespace Microsoft.Win32.TaskScheduler.Fluent
{
    internal sealed class BuilderInfo
    {
        public TaskDefinition td;
    }

    public class TriggerBuilder
    {
        internal readonly BuilderInfo tb;
        internal Trigger trigger;

        internal TriggerBuilder(BuilderInfo taskBuilder)
        {
            tb = taskBuilder;
        }

        internal TaskDefinition TaskDef => tb.td;
    }
}
