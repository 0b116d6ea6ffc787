// Stand-in for MvvmCross 5's view-model base types (MvxNotifyPropertyChanged, MvxViewModel, MvxApplication): property change notification and navigation through the view dispatcher.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Core.Platform;
using MvvmCross.Core.Views;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxNotifyPropertyChanged : INotifyPropertyChanged
    {
    }

    /// <summary>
    /// Raises PropertyChanged synchronously on the calling thread.
    /// </summary>
    public abstract class MvxNotifyPropertyChanged : IMvxNotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            return RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        public Task RaisePropertyChanged(string whichProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));
            return Task.CompletedTask;
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }

    public interface IMvxViewModel
    {
        void Start();

        Task Initialize();
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        /// <summary>
        /// Called by the view-model loader after the Init methods.
        /// </summary>
        public virtual void Start()
        {
        }

        /// <summary>
        /// Called by the view-model loader after Start; the loader does not wait for it.
        /// </summary>
        public virtual Task Initialize()
        {
            return Task.CompletedTask;
        }

        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null, IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel
        {
            return ShowViewModel(typeof(TViewModel), parameterValuesObject, presentationBundle);
        }

        /// <summary>
        /// The simple public properties of parameterValuesObject become the request's parameter
        /// values.
        /// </summary>
        protected bool ShowViewModel(Type viewModelType, object parameterValuesObject = null, IMvxBundle presentationBundle = null)
        {
            var request = new MvxViewModelRequest(
                viewModelType,
                parameterValuesObject.ToSimplePropertyDictionary(),
                presentationBundle?.Data ?? new Dictionary<string, string>());
            return Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(request);
        }

        protected bool Close(IMvxViewModel viewModel)
        {
            return Mvx.Resolve<IMvxViewDispatcher>().ChangePresentation(new MvxClosePresentationHint(viewModel));
        }
    }

    public abstract class MvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// The constructible classes of the assembly that declares this application.
        /// </summary>
        protected IEnumerable<Type> CreatableTypes()
        {
            return GetType().GetTypeInfo().Assembly.GetTypes()
                .Where(t => !t.IsAbstract && t.GetConstructors().Any());
        }

        protected void RegisterAppStart<TViewModel>()
            where TViewModel : IMvxViewModel
        {
            Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart
        where TViewModel : IMvxViewModel
    {
        /// <summary>
        /// Shows TViewModel with no parameters. The hint is not used.
        /// </summary>
        public void Start(object hint = null)
        {
            var request = new MvxViewModelRequest(typeof(TViewModel), new Dictionary<string, string>(), new Dictionary<string, string>());
            Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(request);
        }
    }
}
