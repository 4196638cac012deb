/*
 * Tracks, per UI thread, which commands belong to which owner control and raises their
 * CanExecuteChanged so bound controls re-query availability. Owners and commands are held only
 * through weak references, so registration never keeps them alive, and dead entries are pruned
 * before each full refresh. Refreshes come from three paths: every Application.Idle while the idle
 * hook is on, a one-shot deferred idle handler, and an owner's VisibleChanged when it turns
 * visible. All paths end in RaiseCanExecuteChangedForOwnerCommands, with a shared tracker so each
 * command is raised at most once per pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Garvanex.Infrastructure.Bindings.Commands
{
    /// <summary>
    /// 自动管理命令CanExecute状态变更通知的管理器
    /// </summary>
    public sealed class CommandManager
    {
        /// <summary>
        /// 是否立即响应 Owner 的 VisibleChanged 事件并刷新命令状态。
        /// 设为 false 时，刷新将被延迟到下一个空闲时点。
        /// </summary>
        public bool ImmediatelyRespondVisibilityChanged { get; set; } = true;

        /// <summary>
        /// Application.Idle and ThreadExit are raised per UI thread, so each thread gets its own
        /// manager and its own registrations through the lazy Instance below.
        /// </summary>
        [ThreadStatic]
        private static CommandManager _instance;

        private readonly Thread _thread = Thread.CurrentThread;

        private CommandManager()
        {
            // Lets the manager take its idle handlers off when this thread's message loop ends.
            Application.ThreadExit += OnThreadExit;
        }

        public static CommandManager Instance => _instance ?? (_instance = new CommandManager());

        private bool _isDeferredPending;
        private bool _isIdleHooked;

        private readonly List<OwnerRegistration> _ownerRegistrations =
            new List<OwnerRegistration>();

        private bool _runOnApplicationIdle = true;

        public bool RunOnApplicationIdle
        {
            get => _runOnApplicationIdle;
            set
            {
                // Skips the hook update when nothing changed.
                if (_runOnApplicationIdle == value) return;
                _runOnApplicationIdle = value;
                // Turning this off unhooks the idle refresh at once. Deferred and visibility
                // refreshes still work.
                UpdateHookOnIdle();
            }
        }

        /// <summary>
        /// Removes every application-level subscription this instance holds and clears the thread's
        /// slot, so the next Instance access on the same thread builds a fresh manager.
        /// </summary>
        private void CleanupInstance()
        {
            if (_isIdleHooked)
            {
                _isIdleHooked = false;
                Application.Idle -= OnIdle;
            }

            if (_isDeferredPending)
            {
                _isDeferredPending = false;
                Application.Idle -= OnDeferredIdle;
            }

            Application.ThreadExit -= OnThreadExit;
            _instance = null;
        }

        private void OnThreadExit(object sender, EventArgs e)
        {
            // ThreadExit is raised to every thread's manager; only this thread's own exit ends it.
            if (Thread.CurrentThread == _thread) CleanupInstance();
        }

        /// <summary>
        /// 注册命令和其关联的Owner
        /// </summary>
        public void Register(IRaiseCanExecuteChanged command, Control owner)
        {
            // 查找是否已有该Owner的注册
            var existingRegistration = _ownerRegistrations.FirstOrDefault(or =>
                or.TryGetOwner(out var ownerControl) && ownerControl == owner);

            // A null owner matches an existing null-owner registration, because TryGetOwner
            // reports success with a null control. All owner-less commands therefore share one
            // registration.
            if (existingRegistration == null)
            {
                // Create a new registration
                existingRegistration = new OwnerRegistration(owner);
                // VisibleChanged is subscribed only here, once per new registration. Repeated
                // Register calls for the same owner add no duplicate handlers.
                _ownerRegistrations.Add(existingRegistration);

                // 当新Owner注册时，开始监听它的VisibleChanged事件
                if (owner != null) owner.VisibleChanged += OnOwnerVisibleChanged;
            }

            // Registering the same command twice under one owner raises its count to 2, so it
            // takes two Unregister calls to remove it.
            existingRegistration.AddCommand(command);

            // 确保Hook已启用
            UpdateHookOnIdle();
        }

        /// <summary>
        /// 当注册的Owner控件可见性发生变化时处理
        /// </summary>
        private void OnOwnerVisibleChanged(object sender, EventArgs e)
        {
            // 如果Owner变为可见，则调用RaiseCanExecuteChangedForVisibleOwners
            // 传入特定Owner减少不必要的更新，例如WinForm打开子窗体时刷新调用命令的控件都不可见的Parent窗体中的命令
            var ownerControl = (Control)sender;
            // Hiding an owner triggers nothing. Only the change to visible refreshes its commands.
            if (ownerControl.Visible)
            {
                var ownerRegistration = _ownerRegistrations.FirstOrDefault(or =>
                    or.TryGetOwner(out var ownerControlRef) && ownerControlRef == ownerControl);

                if (ownerRegistration != null)
                {
                    if (ImmediatelyRespondVisibilityChanged)
                    {
                        // The immediate path runs no full Cleanup, so it prunes this owner's
                        // collected commands itself before raising.
                        ownerRegistration.CleanupCommands();
                        // A fresh tracker means every live command of this owner is raised, even
                        // if another owner's refresh just raised it.
                        ownerRegistration.RaiseCanExecuteChangedForOwnerCommands(
                            new HashSet<IRaiseCanExecuteChanged>()
                        );
                    }
                    else
                    {
                        // Coalesces into one refresh of all visible owners on the next idle,
                        // instead of only this owner's commands.
                        DeferredRaiseAllCanExecuteChanged();
                    }
                }
            }
        }

        /// <summary>
        /// 取消注册命令和关联的Owner
        /// </summary>
        public void Unregister(IRaiseCanExecuteChanged command, Control owner)
        {
            // A command that was already collected can't be matched here. Its entry stays until
            // Cleanup finds the dead weak reference.
            var existingRegistration = _ownerRegistrations.FirstOrDefault(or =>
                or.TryGetOwner(out var ownerControl) && ownerControl == owner);

            if (existingRegistration != null)
            {
                existingRegistration.RemoveCommand(command);
                // The registration and its VisibleChanged handler are dropped only when the owner
                // has no counted commands left.
                if (existingRegistration.IsEmpty)
                {
                    _ownerRegistrations.Remove(existingRegistration);

                    // 当Owner的最后一个命令被移除时，取消对Owner的关注
                    if (owner != null) owner.VisibleChanged -= OnOwnerVisibleChanged;
                }
            }

            // 可能没有命令需要监听了，停止Hook
            UpdateHookOnIdle();
        }

        /// <summary>
        /// 强制更新所有命令的CanExecute状态
        /// </summary>
        public void RaiseAllCanExecuteChanged()
        {
            // Pruning first drops collected owners and commands, and may unhook the idle handler
            // when nothing is left.
            Cleanup();

            // Shared across owners so a command registered under two visible owners is raised once
            // per pass. For example, command C under owners A and B is raised for A, then skipped
            // for B.
            var raisedCommandsTracker = new HashSet<IRaiseCanExecuteChanged>();

            // Iterates a snapshot, because raising CanExecuteChanged can run handlers that call
            // Register or Unregister and change the list.
            foreach (var ownerRegistration in _ownerRegistrations.ToList())
            {
                if (ownerRegistration.TryGetOwner(out var ownerControl))
                {
                    // 跳过不可见的Owner
                    if (ownerControl == null || ownerControl.Visible)
                    {
                        // A null owner always passes the visibility test, so global commands
                        // refresh on every pass.
                        ownerRegistration.RaiseCanExecuteChangedForOwnerCommands(raisedCommandsTracker);
                    }
                }
            }
        }

        /// <summary>
        /// 延迟刷新所有命令的CanExecute状态
        /// </summary>
        public void DeferredRaiseAllCanExecuteChanged()
        {
            // Several requests before the next idle collapse into one subscription and one
            // refresh.
            if (_isDeferredPending) return;
            _isDeferredPending = true;
            Application.Idle += OnDeferredIdle;
        }

        private void OnIdle(object sender, EventArgs e)
        {
           // Runs each time the message queue empties while hooked, so every live command of a
           // visible owner is re-queried then.
           RaiseAllCanExecuteChanged();
        }

        private void OnDeferredIdle(object sender, EventArgs eventArgs)
        {
            // The handler removes itself and clears the flag before refreshing. A request made
            // during the refresh then schedules a new deferred pass instead of being lost.
            Application.Idle -= OnDeferredIdle;
            _isDeferredPending = false;
            RaiseAllCanExecuteChanged();
        }

        private void UpdateHookOnIdle()
        {
            // 条件：RunOnApplicationIdle为true 且 _ownerRegistrations非空
            var shouldHook = _runOnApplicationIdle && _ownerRegistrations.Any(or => !or.IsEmpty);

            // The flag keeps Application.Idle from holding OnIdle twice, which would raise every
            // command twice per idle.
            if (shouldHook && !_isIdleHooked)
            {
                Application.Idle += OnIdle;
                _isIdleHooked = true;
            }
            else if (!shouldHook && _isIdleHooked)
            {
                Application.Idle -= OnIdle;
                _isIdleHooked = false;
            }
        }

        /// <summary>
        /// 清理已释放的命令和Owner
        /// </summary>
        private void Cleanup()
        {
            // A registration goes when its owner was collected. Otherwise CleanupCommands prunes
            // its dead or zero-count entries and it goes if that left it empty.
            // A live owner's VisibleChanged handler goes with its registration, so registering it
            // again subscribes once.
            _ownerRegistrations.RemoveAll(r =>
            {
                if (r.TryGetOwner(out var owner) && !r.CleanupCommands()) return false;
                if (owner != null) owner.VisibleChanged -= OnOwnerVisibleChanged;
                return true;
            });
            UpdateHookOnIdle();
        }

        /// <summary>
        /// 打印调试信息
        /// </summary>
        [Conditional("DEBUG")]
        public void PrintDebugInfo()
        {
        }

        /// <summary>
        /// Groups commands under one weakly held owner. A null weak reference stands for a global
        /// owner that is never reported as collected.
        /// </summary>
        private class OwnerRegistration
        {
            private readonly WeakReference<Control> _ownerWeakReference;

            private readonly List<CommandReferenceEntry>
                _commandReferences = new List<CommandReferenceEntry>();

            public OwnerRegistration(Control owner)
            {
                // 确保在传入null时，_ownerWeakReference不为TryGetTarget找不到的引用对象
                _ownerWeakReference = owner == null ? null : new WeakReference<Control>(owner);
            }

            public bool IsEmpty => _commandReferences.Count == 0;

            /// <summary>
            /// 尝试获取Owner的状态：是否还存活，是否不为null
            /// </summary>
            public bool TryGetOwner(out Control control)
            {
                if (_ownerWeakReference == null)
                {
                    control = null;
                    return true; // 表示"static/global" Owner没有问题
                }

                // Returns false only when a real owner has been garbage-collected.
                return _ownerWeakReference.TryGetTarget(out control);
            }

            [Conditional("DEBUG")]
            public void PrintDebugInfo()
            {
                if (TryGetOwner(out var owner) && (owner == null || owner.Visible))
                {
                    var ownerName = owner?.Name;
                    var ownerType = owner?.GetType().Name;
                    var ownerVisible = owner?.Visible;
                    var hasValidCommands = false;
                    foreach (var commandReferenceEntry in _commandReferences)
                    {
                        if (commandReferenceEntry.TryGetCommand(out var command))
                        {
                            if (!hasValidCommands)
                            {
                                hasValidCommands = true;
                            }
                        }
                        else
                        {
                            if (!hasValidCommands)
                            {
                                hasValidCommands = true;
                            }
                        }
                    }
                }
            }

            public void AddCommand(IRaiseCanExecuteChanged command)
            {
                // The interface comparison is by reference, so two distinct command objects never
                // share an entry.
                var existingReference = _commandReferences.FirstOrDefault(e =>
                    e.TryGetCommand(out var ec) && ec == command);
                if (existingReference != null)
                {
                    existingReference.Count++; // 增加引用次数
                }
                else
                {
                    _commandReferences.Add(new CommandReferenceEntry(command));
                }
            }

            public void RemoveCommand(IRaiseCanExecuteChanged commandToRemove)
            {
                var existingReference = _commandReferences.FirstOrDefault(e =>
                    e.TryGetCommand(out var ec) && ec == commandToRemove);
                if (existingReference != null)
                {
                    existingReference.Count--;
                    // At zero the entry is removed, so a later Register starts the count at 1
                    // again.
                    if (existingReference.Count <= 0)
                    {
                        _commandReferences.Remove(existingReference);
                    }
                }
            }

            public void RaiseCanExecuteChangedForOwnerCommands(HashSet<IRaiseCanExecuteChanged> raisedCommandsTracker)
            {
                // Skips commands whose CanRaiseCanExecuteChanged is false. A command is added to
                // the tracker only after it was raised.
                foreach (var commandReference in _commandReferences.ToList()) // 使用.ToList()安全迭代
                {
                    if (commandReference.TryGetCommand(out var command))
                    {
                        // 只对可以Command触发事件 且未被触发过的Command调用委托
                        if (command.CanRaiseCanExecuteChanged && !raisedCommandsTracker.Contains(command))
                        {
                            command.RaiseCanExecuteChanged();
                            raisedCommandsTracker.Add(command);
                        }
                    }
                }
            }

            public bool CleanupCommands()
            {
                // The return value tells Cleanup whether the whole registration can be discarded.
                _commandReferences.RemoveAll(e =>
                    (!e.TryGetCommand(out _)) || e.Count <= 0 // 移除失效或计数器归零的引用
                );
                return IsEmpty;
            }

            public int GetActiveCommandCount()
            {
                return _commandReferences.Count(e =>
                    e.TryGetCommand(out var command) && command.CanRaiseCanExecuteChanged && e.Count > 0);
            }
        }

        /// <summary>
        /// Holds the command weakly. The command must be referenced elsewhere, such as by a binding
        /// or view model, or it is collected and silently dropped from refreshes.
        /// </summary>
        private class CommandReferenceEntry
        {
            private readonly WeakReference<IRaiseCanExecuteChanged> _commandWeakReference;

            public CommandReferenceEntry(IRaiseCanExecuteChanged command)
            {
                _commandWeakReference = new WeakReference<IRaiseCanExecuteChanged>(command);
                // The first registration counts as 1. Later registrations of the same command
                // under the same owner increment this.
                Count = 1;
            }

            public int Count { get; set; }

            public bool TryGetCommand(out IRaiseCanExecuteChanged command)
            {
                return _commandWeakReference.TryGetTarget(out command);
            }
        }
    }
}
