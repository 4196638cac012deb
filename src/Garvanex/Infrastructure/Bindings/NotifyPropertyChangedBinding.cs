/*
 * Binds a property path on a target to a property path on a source, both followed through
 * INotifyPropertyChanged wherever an object on the path raises it. The target takes format(source)
 * at once and on each change of the source path; the source takes parse(target) on each change of
 * the target path. A direction whose ControlUpdateMode is Never does not run. Disposing the binding
 * stops following both paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Garvanex.Infrastructure.Bindings
{
    public class NotifyPropertyChangedBinding : BindingBase
    {
        private readonly Func<object, object> _format;
        private readonly Func<object, object> _parse;
        private readonly PathObserver _sourcePath;
        private readonly PathObserver _targetPath;
        private bool _updating;

        public NotifyPropertyChangedBinding(object target, string targetDataMember, object source, string sourceDataMember,
            ControlUpdateMode targetUpdateMode, ControlUpdateMode sourceUpdateMode,
            Func<object, object> format = null, Func<object, object> parse = null)
            : base(target)
        {
            Source = source;
            TargetUpdateMode = targetUpdateMode;
            SourceUpdateMode = sourceUpdateMode;
            _format = format ?? (x => x);
            _parse = parse ?? (x => x);
            _targetPath = new PathObserver(target, targetDataMember, TargetChanged);
            _sourcePath = new PathObserver(source, sourceDataMember, SourceChanged);
            SourceChanged();
        }

        public object Source { get; }

        public ControlUpdateMode TargetUpdateMode { get; }

        public ControlUpdateMode SourceUpdateMode { get; }

        /// <summary>
        /// Writes the formatted source value into the target.
        /// </summary>
        public void WriteTarget()
        {
            Transfer(_sourcePath, _targetPath, _format);
        }

        /// <summary>
        /// Writes the parsed target value into the source.
        /// </summary>
        public void WriteSource()
        {
            Transfer(_targetPath, _sourcePath, _parse);
        }

        private void SourceChanged()
        {
            if (TargetUpdateMode != ControlUpdateMode.Never)
                WriteTarget();
        }

        private void TargetChanged()
        {
            if (SourceUpdateMode != ControlUpdateMode.Never)
                WriteSource();
        }

        private void Transfer(PathObserver from, PathObserver to, Func<object, object> convert)
        {
            if (_updating || IsDisposed || !from.TryGetValue(out var value))
                return;
            _updating = true;
            try
            {
                to.SetValue(convert(value));
            }
            finally
            {
                _updating = false;
            }
        }

        protected override void OnDisposing()
        {
            _targetPath.Dispose();
            _sourcePath.Dispose();
            base.OnDisposing();
        }

        /// <summary>
        /// Follows a dotted property path from a root object, listening to every object on it, and
        /// calls back when any member of the path changes.
        /// </summary>
        private sealed class PathObserver : IDisposable
        {
            private readonly Action _changed;
            private readonly string[] _names;
            private readonly object _root;
            private readonly List<INotifyPropertyChanged> _listened = new List<INotifyPropertyChanged>();

            public PathObserver(object root, string path, Action changed)
            {
                _root = root;
                _names = path.Split('.');
                _changed = changed;
                Listen();
            }

            public bool TryGetValue(out object value)
            {
                value = _root;
                foreach (var name in _names)
                {
                    if (value == null)
                        return false;
                    value = Property(value, name).GetValue(value);
                }
                return true;
            }

            public void SetValue(object value)
            {
                var owner = _root;
                for (var i = 0; i < _names.Length - 1 && owner != null; i++)
                    owner = Property(owner, _names[i]).GetValue(owner);
                if (owner != null)
                    Property(owner, _names[_names.Length - 1]).SetValue(owner, value);
            }

            public void Dispose()
            {
                Unlisten();
            }

            private static PropertyDescriptor Property(object owner, string name)
            {
                return TypeDescriptor.GetProperties(owner)[name]
                    ?? throw new ArgumentException($"{owner.GetType().Name} has no property {name}");
            }

            private void Listen()
            {
                var owner = _root;
                for (var i = 0; i < _names.Length && owner != null; i++)
                {
                    if (owner is INotifyPropertyChanged notifier)
                    {
                        notifier.PropertyChanged += Owner_PropertyChanged;
                        _listened.Add(notifier);
                    }
                    if (i < _names.Length - 1)
                        owner = Property(owner, _names[i]).GetValue(owner);
                }
            }

            private void Unlisten()
            {
                foreach (var notifier in _listened)
                    notifier.PropertyChanged -= Owner_PropertyChanged;
                _listened.Clear();
            }

            private void Owner_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.PropertyName) && Array.IndexOf(_names, e.PropertyName) < 0)
                    return;
                Unlisten();
                Listen();
                _changed();
            }
        }
    }
}
