using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AppCore.ViewModels.Base;
using MvvmCross.Platform;

namespace AppCore
{
    /// <summary>
    /// Drives the platform's loading indicator from one bound view model at a time: while one of
    /// its loading bindings is true the indicator shows that binding's text, otherwise it is
    /// hidden. The first true binding wins. Binding another view model replaces the previous one.
    /// </summary>
    public class LoadingIndicator
    {
        private readonly object _lock = new object();
        private ILoadingIndicatorDisplay _display;
        private ViewModelBase _viewModel;
        private IList<Tuple<Func<ViewModelBase, bool>, string>> _bindings;
        private string _shownMessage;

        public void Bind(ViewModelBase viewModel)
        {
            lock (_lock)
            {
                // The display is registered by the platform, after this singleton may have been
                // created, so it is resolved on first use.
                if (_display == null)
                    _display = Mvx.Resolve<ILoadingIndicatorDisplay>();

                if (_viewModel != null)
                    _viewModel.PropertyChanged -= OnViewModelPropertyChanged;

                _viewModel = viewModel;
                _bindings = (viewModel.GetLoadingIndicatorBindings() ?? new LoadingIndicatorBindings())
                    .Select(binding => Tuple.Create(binding.Key.Compile(), binding.Value))
                    .ToList();
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;

                Update();
            }
        }

        /// <summary>
        /// View models may change from any thread, so changes and binds are taken one at a time.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            lock (_lock)
                Update();
        }

        private void Update()
        {
            var active = _bindings.FirstOrDefault(binding => binding.Item1(_viewModel));

            if (active == null)
            {
                if (_display.IsShowing)
                    _display.HideIndicator();
                _shownMessage = null;
                return;
            }

            if (_display.IsShowing && _shownMessage == active.Item2)
                return;

            _shownMessage = active.Item2;
            _display.ShowIndicator(active.Item2);
        }
    }
}
