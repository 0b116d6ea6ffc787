// Stand-in for MvvmCross 5's Android view presenter and the activities it starts: the shown view models are kept on a back stack, each screen coming to the front is printed as plain text, and a host reads the current one and runs its commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.OS;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;

namespace MvvmCross.Droid.Views
{
    /// <summary>
    /// Screens are shown, closed and tapped on the app's main thread.
    /// Presentation values the app sends with a request (only the key counts):
    /// __CLEAR_STACK__ closes every screen first; __IN_PLACE__ goes back to the last screen of the
    /// requested type, closing it and those above it, or else replaces the screen on top;
    /// _NAVIGATE_BACK_CLEAR_STACK_ goes back the same way, or else closes every screen;
    /// __START_MODAL_STACK__ makes the screen the start of a modal stack; __CLEAR_MODAL_STACK__
    /// closes the last modal stack (its start and every screen above it) first.
    /// Closed view models are disposed, as their destroyed views would do.
    /// </summary>
    public class MvxAndroidViewPresenter : IMvxViewDispatcher
    {
        private const string ClearStackKey = "__CLEAR_STACK__";
        private const string InPlaceKey = "__IN_PLACE__";
        private const string NavigateBackClearStackKey = "_NAVIGATE_BACK_CLEAR_STACK_";
        private const string StartModalStackKey = "__START_MODAL_STACK__";
        private const string ClearModalStackKey = "__CLEAR_MODAL_STACK__";

        private readonly object _sync = new object();
        private readonly List<Screen> _stack = new List<Screen>();
        private readonly List<IMvxViewModel> _closedWhileLoading = new List<IMvxViewModel>();
        private int _loadingDepth;

        /// <summary>
        /// Raised, on the thread that navigated, each time a view model comes to the front: when
        /// shown, and when the screen above it closes.
        /// </summary>
        public event Action<IMvxViewModel> ViewModelShown;

        /// <summary>
        /// The view model on top; null when no screen is open.
        /// </summary>
        public IMvxViewModel CurrentViewModel
        {
            get
            {
                lock (_sync)
                    return _stack.Count == 0 ? null : _stack[_stack.Count - 1].ViewModel;
            }
        }

        /// <summary>
        /// The open view models, the first shown first and the current one last.
        /// </summary>
        public IList<IMvxViewModel> Stack
        {
            get
            {
                lock (_sync)
                    return _stack.Select(screen => screen.ViewModel).ToList();
            }
        }

        /// <summary>
        /// Loads the view model through the view-model loader and brings it to the front. A view
        /// model that closes itself while loading is not shown.
        /// </summary>
        public bool ShowViewModel(MvxViewModelRequest request)
        {
            if (PostedToMainThread(() => ShowViewModel(request)))
                return true;

            IMvxViewModel viewModel;
            var closed = new List<IMvxViewModel>();
            lock (_sync)
            {
                _loadingDepth++;
                try
                {
                    viewModel = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request);
                }
                finally
                {
                    _loadingDepth--;
                }

                if (_closedWhileLoading.Remove(viewModel))
                {
                    closed.Add(viewModel);
                }
                else
                {
                    var values = request.PresentationValues ?? new Dictionary<string, string>();
                    if (values.ContainsKey(ClearStackKey))
                    {
                        closed.AddRange(PopFrom(0));
                    }
                    else if (values.ContainsKey(InPlaceKey) || values.ContainsKey(NavigateBackClearStackKey))
                    {
                        var index = _stack.FindLastIndex(screen => screen.ViewModel.GetType() == request.ViewModelType);
                        if (index < 0)
                            index = values.ContainsKey(InPlaceKey) ? Math.Max(_stack.Count - 1, 0) : 0;
                        closed.AddRange(PopFrom(index));
                    }
                    else if (values.ContainsKey(ClearModalStackKey))
                    {
                        var index = _stack.FindLastIndex(screen => screen.StartsModalStack);
                        if (index >= 0)
                            closed.AddRange(PopFrom(index));
                    }
                    _stack.Add(new Screen(viewModel, values.ContainsKey(StartModalStackKey)));
                }
            }

            foreach (var closedViewModel in closed)
                Destroy(closedViewModel);
            if (closed.Contains(viewModel))
                return false;

            BringToFront(viewModel);
            return true;
        }

        /// <summary>
        /// Handles MvxClosePresentationHint: the view model's screen closes wherever it is on the
        /// stack, and the one below comes to the front if it was on top. A close for a view model
        /// that is still loading keeps it from being shown; any other unknown view model is ignored.
        /// </summary>
        public bool ChangePresentation(MvxPresentationHint hint)
        {
            if (!(hint is MvxClosePresentationHint closeHint))
                return false;
            if (PostedToMainThread(() => ChangePresentation(hint)))
                return true;

            IMvxViewModel revealed;
            lock (_sync)
            {
                var index = _stack.FindLastIndex(screen => screen.ViewModel == closeHint.ViewModelToClose);
                if (index < 0)
                {
                    if (_loadingDepth > 0)
                        _closedWhileLoading.Add(closeHint.ViewModelToClose);
                    return false;
                }

                var wasOnTop = index == _stack.Count - 1;
                _stack.RemoveAt(index);
                revealed = wasOnTop && _stack.Count > 0 ? _stack[_stack.Count - 1].ViewModel : null;
            }

            Destroy(closeHint.ViewModelToClose);
            if (revealed != null)
                BringToFront(revealed);
            else
                Pulse();
            return true;
        }

        /// <summary>
        /// Waits until the view model on top is a TViewModel (at once if it already is) and returns
        /// it; null if none came within the timeout.
        /// </summary>
        public TViewModel WaitFor<TViewModel>(TimeSpan timeout)
            where TViewModel : class, IMvxViewModel
        {
            return (TViewModel)WaitUntil(viewModel => viewModel is TViewModel, timeout);
        }

        /// <summary>
        /// Waits until the view model on top (null when no screen is open) meets the condition,
        /// checked at once and after each change of the stack, and returns it; null on timeout.
        /// </summary>
        public IMvxViewModel WaitUntil(Func<IMvxViewModel, bool> condition, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            lock (_sync)
            {
                while (true)
                {
                    var current = _stack.Count == 0 ? null : _stack[_stack.Count - 1].ViewModel;
                    if (condition(current))
                        return current;

                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return null;
                    Monitor.Wait(_sync, left);
                }
            }
        }

        /// <summary>
        /// Runs the named command property of the current view model with the parameter on the main
        /// thread, as a tap would. The task completes when an async command's run does, otherwise
        /// when Execute returns.
        /// </summary>
        public Task RunCommandAsync(string commandName, object parameter = null)
        {
            var finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            new Handler(Looper.MainLooper).Post(async () =>
            {
                try
                {
                    var viewModel = CurrentViewModel;
                    var command = (ICommand)viewModel.GetType().GetProperty(commandName).GetValue(viewModel);
                    if (command is IMvxAsyncCommand asyncCommand)
                        await asyncCommand.ExecuteAsync(parameter);
                    else
                        command.Execute(parameter);
                    finished.SetResult(true);
                }
                catch (Exception exception)
                {
                    finished.SetException(exception);
                }
            });
            return finished.Task;
        }

        /// <summary>
        /// Screens change on the main thread only, as Android's views do: from any other thread the
        /// change is posted there.
        /// </summary>
        private static bool PostedToMainThread(Action change)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
                return false;
            new Handler(Looper.MainLooper).Post(change);
            return true;
        }

        /// <summary>
        /// The screen as plain text: the view model's type name, then each public property that
        /// holds a string, number, bool, enum or date with a non-default value, an object with a
        /// Text or Name, or a non-empty list (one line per item: its Text or Name, else
        /// ToString()). Commands are left out, and so is a property whose getter fails.
        /// </summary>
        public static string Describe(IMvxViewModel viewModel)
        {
            if (viewModel == null)
                return "[Screen] (none)";

            var lines = new List<string> { $"[Screen] {viewModel.GetType().Name}" };
            foreach (var property in viewModel.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || typeof(ICommand).IsAssignableFrom(property.PropertyType))
                    continue;

                try
                {
                    var value = property.GetValue(viewModel);
                    if (value == null)
                        continue;

                    if (IsSimple(value))
                    {
                        if (!IsDefault(value))
                            lines.Add($"  {property.Name}: {Convert.ToString(value, CultureInfo.InvariantCulture)}");
                    }
                    else if (value is IEnumerable items)
                    {
                        var texts = items.Cast<object>().Select(item => TextOf(item) ?? item?.ToString()).ToList();
                        if (texts.Count > 0)
                            lines.Add($"  {property.Name}:" + string.Concat(texts.Select(text => $"{System.Environment.NewLine}    - {text}")));
                    }
                    else if (TextOf(value) is string text)
                    {
                        lines.Add($"  {property.Name}: {text}");
                    }
                }
                catch (Exception)
                {
                    // The getter needs data the screen has not loaded; it shows nothing.
                }
            }
            return string.Join(System.Environment.NewLine, lines);
        }

        /// <summary>
        /// Closes the screens from the index up; the caller destroys the returned view models.
        /// </summary>
        private IList<IMvxViewModel> PopFrom(int index)
        {
            var popped = _stack.Skip(index).Select(screen => screen.ViewModel).ToList();
            _stack.RemoveRange(index, popped.Count);
            return popped;
        }

        private void BringToFront(IMvxViewModel viewModel)
        {
            Console.WriteLine(Describe(viewModel));
            ViewModelShown?.Invoke(viewModel);
            Pulse();
        }

        private void Pulse()
        {
            lock (_sync)
                Monitor.PulseAll(_sync);
        }

        private static void Destroy(IMvxViewModel viewModel)
        {
            Console.WriteLine($"[Screen] {viewModel.GetType().Name} closed");
            (viewModel as IDisposable)?.Dispose();
        }

        private static bool IsSimple(object value)
        {
            var type = value.GetType();
            return type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal) || type == typeof(DateTime);
        }

        private static bool IsDefault(object value)
        {
            return value is string text ? text.Length == 0 : value.Equals(Activator.CreateInstance(value.GetType()));
        }

        private static string TextOf(object item)
        {
            var property = item?.GetType().GetProperty("Text") ?? item?.GetType().GetProperty("Name");
            return property?.PropertyType == typeof(string) ? (string)property.GetValue(item) : null;
        }

        private class Screen
        {
            public Screen(IMvxViewModel viewModel, bool startsModalStack)
            {
                ViewModel = viewModel;
                StartsModalStack = startsModalStack;
            }

            public IMvxViewModel ViewModel { get; }

            public bool StartsModalStack { get; }
        }
    }
}
