using System;
using System.Reactive.Disposables;
using EvsaLix.Configuration;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// A node of persisted settings at a path. Where the values are kept, and when a value
    /// read through a getter is stored, is up to the derived class.
    /// </summary>
    public abstract class SubscribableState : ISubscribableState
    {
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        protected SubscribableState(SettingPath path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        /// <summary>
        /// The path of this node; the root's has no parts.
        /// </summary>
        protected SettingPath Path { get; }

        public ISubscribableState Subscribe(SettingPath path)
        {
            return Track(CreateChild(Combine(Path, path)));
        }

        public IDisposable Subscribe<T>(string key, IObservable<T> source, Action<T> apply, T defaultValue)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var entry = new SourceEntry<T>(this, Path, key, apply, defaultValue);
            entry.Apply();

            // The stored value is applied before the source is listened to, so a source that
            // starts with its current value pushes the applied one.
            var pushes = source.Subscribe(value => Write(Path, key, value));
            return Track(new CompositeDisposable(Register(entry), pushes));
        }

        public IDisposable Subscribe<T>(SettingPath path, string key, Func<T> get, Action<T> set, T defaultValue)
        {
            if (get == null)
            {
                throw new ArgumentNullException(nameof(get));
            }

            var entry = new GetterEntry<T>(this, Combine(Path, path), key, get, set, defaultValue);
            entry.Apply();
            return Track(Register(entry));
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }

        protected abstract SubscribableState CreateChild(SettingPath path);

        protected abstract bool TryRead<T>(SettingPath path, string key, out T value);

        protected abstract void Write<T>(SettingPath path, string key, T value);

        /// <summary>
        /// Called with each value applied to a subscriber (stored or default).
        /// </summary>
        protected virtual void OnApplied<T>(SettingPath path, string key, T value)
        {
        }

        /// <summary>
        /// Keeps the entry for as long as the result is not disposed.
        /// </summary>
        protected abstract IDisposable Register(StateEntry entry);

        /// <summary>
        /// Reads a stored value as T: the value itself, an enum from its name or number, or a
        /// convertible value changed to T.
        /// </summary>
        protected static bool TryConvert<T>(object stored, out T value)
        {
            if (stored is T typed)
            {
                value = typed;
                return true;
            }

            try
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type.IsEnum && stored is string name)
                {
                    value = (T)Enum.Parse(type, name);
                    return true;
                }

                if (type.IsEnum && stored is IConvertible)
                {
                    value = (T)Enum.ToObject(type, stored);
                    return true;
                }

                if (stored is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    value = (T)Convert.ChangeType(stored, type, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
            {
            }

            value = default(T);
            return false;
        }

        private static SettingPath Combine(SettingPath parent, SettingPath child)
        {
            var combined = parent;
            foreach (var part in (child ?? throw new ArgumentNullException(nameof(child))).ToString().Split('/'))
            {
                combined = combined.Combine(part);
            }

            return combined;
        }

        private TDisposable Track<TDisposable>(TDisposable subscription) where TDisposable : IDisposable
        {
            _subscriptions.Add(subscription);
            return subscription;
        }

        /// <summary>
        /// One subscribed value.
        /// </summary>
        protected abstract class StateEntry
        {
            /// <summary>
            /// Applies the stored value, or the default, to the subscriber.
            /// </summary>
            public abstract void Apply();

            /// <summary>
            /// Stores the subscriber's current value, where it is read through a getter.
            /// </summary>
            public abstract void Refresh();
        }

        private sealed class SourceEntry<T> : StateEntry
        {
            private readonly SubscribableState _state;
            private readonly SettingPath _path;
            private readonly string _key;
            private readonly Action<T> _apply;
            private readonly T _defaultValue;

            public SourceEntry(SubscribableState state, SettingPath path, string key, Action<T> apply, T defaultValue)
            {
                _state = state;
                _path = path;
                _key = key ?? throw new ArgumentNullException(nameof(key));
                _apply = apply ?? throw new ArgumentNullException(nameof(apply));
                _defaultValue = defaultValue;
            }

            public override void Apply()
            {
                var value = _state.TryRead<T>(_path, _key, out var stored) ? stored : _defaultValue;
                _state.OnApplied(_path, _key, value);
                _apply(value);
            }

            public override void Refresh()
            {
            }
        }

        private sealed class GetterEntry<T> : StateEntry
        {
            private readonly SubscribableState _state;
            private readonly SettingPath _path;
            private readonly string _key;
            private readonly Func<T> _get;
            private readonly Action<T> _set;
            private readonly T _defaultValue;

            public GetterEntry(SubscribableState state, SettingPath path, string key, Func<T> get, Action<T> set, T defaultValue)
            {
                _state = state;
                _path = path;
                _key = key ?? throw new ArgumentNullException(nameof(key));
                _get = get;
                _set = set ?? throw new ArgumentNullException(nameof(set));
                _defaultValue = defaultValue;
            }

            public override void Apply()
            {
                var value = _state.TryRead<T>(_path, _key, out var stored) ? stored : _defaultValue;
                _state.OnApplied(_path, _key, value);
                _set(value);
            }

            public override void Refresh()
            {
                _state.Write(_path, _key, _get());
            }
        }
    }
}
