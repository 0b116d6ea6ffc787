// Stand-in for MvvmCross 5's platform services (JSON converter, main-thread dispatcher, resource loader interface, weak PropertyChanged subscriptions).
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;

namespace MvvmCross.Platform.Platform
{
    public interface IMvxJsonConverter
    {
        T DeserializeObject<T>(string inputText);

        string SerializeObject(object toSerialise);
    }

    /// <summary>
    /// Implemented by the platform: reads the app's bundled resources (assets).
    /// </summary>
    public interface IMvxResourceLoader
    {
        bool ResourceExists(string resourcePath);

        string GetTextResource(string resourcePath);
    }
}

namespace MvvmCross.Plugins.Json
{
    using MvvmCross.Platform.Platform;

    /// <summary>
    /// Json.NET with ObjectCreationHandling.Replace, so collections built by a constructor are
    /// replaced rather than appended to.
    /// </summary>
    public class MvxJsonConverter : IMvxJsonConverter
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public T DeserializeObject<T>(string inputText)
        {
            return JsonConvert.DeserializeObject<T>(inputText, Settings);
        }

        public string SerializeObject(object toSerialise)
        {
            return JsonConvert.SerializeObject(toSerialise, Settings);
        }
    }
}

namespace MvvmCross.Platform.Core
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action, bool maskExceptions = true);
    }
}

namespace MvvmCross.Platform.WeakSubscription
{
    public static class MvxWeakSubscriptionExtensionMethods
    {
        /// <summary>
        /// Calls eventHandler when the named property of source changes, while the handler's
        /// target is alive. The source keeps only a weak reference to the handler's target.
        /// </summary>
        public static MvxNamedNotifyPropertyChangedEventSubscription WeakSubscribe<TProperty>(this INotifyPropertyChanged source, Expression<Func<TProperty>> property, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            return new MvxNamedNotifyPropertyChangedEventSubscription(source, ((MemberExpression)property.Body).Member.Name, eventHandler);
        }
    }

    public sealed class MvxNamedNotifyPropertyChangedEventSubscription : IDisposable
    {
        private readonly INotifyPropertyChanged _source;
        private readonly string _propertyName;
        private readonly WeakReference _target;
        private readonly MethodInfo _method;

        internal MvxNamedNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, string propertyName, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            _source = source;
            _propertyName = propertyName;
            _target = eventHandler.Target == null ? null : new WeakReference(eventHandler.Target);
            _method = eventHandler.GetMethodInfo();
            _source.PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty name means every property changed.
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _propertyName)
                return;

            var target = _target?.Target;
            if (_target != null && target == null)
            {
                Dispose();
                return;
            }
            _method.Invoke(target, new[] { sender, e });
        }

        public void Dispose()
        {
            _source.PropertyChanged -= OnPropertyChanged;
        }
    }
}
