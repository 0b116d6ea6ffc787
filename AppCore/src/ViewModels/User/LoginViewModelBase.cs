/*
 * Signs a user in either natively from a user record or through an external provider. An external
 * login first resolves the provider's authorization URI and publishes it with the chosen provider
 * for the view. The view then returns the tokens through the completion command. Both paths hand
 * the service call to SafeOperation along with the IsAuthenticating accessor, which the loading
 * indicator binds to. The outcome is reported through ReturnResult.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels.User {
  public class LoginViewModelBase : ViewModelBase {
    private IList<AuthenticationProvider> _externalAuthenticationProviders;
    private Uri _externalAuthUri;
    private bool _externalLoginInProcess;

    public LoginViewModelBase(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration,
      IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine)
      : base(messenger, basketService, configuration, userService, logger, analyticsEngine) { }


    public bool SupportsOloAuthentication => Configuration.AuthenticationProviders.Contains(AuthenticationProvider.Olo);

    public IList<AuthenticationProvider> ExternalAuthenticationProviders {
      get => _externalAuthenticationProviders;
      set {
        _externalAuthenticationProviders = value;
        RaisePropertyChanged(() => ExternalAuthenticationProviders);
      }
    }

    public Uri ExternalAuthUri {
      get => _externalAuthUri;
      private set {
        _externalAuthUri = value;
        RaisePropertyChanged(() => ExternalAuthUri);
      }
    }

    public AuthenticationProvider ExternalProvider { get; private set; }

    public bool ExternalLoginInProcess {
      get => _externalLoginInProcess;
      set {
        _externalLoginInProcess = value;
        RaisePropertyChanged(() => ExternalLoginInProcess);
      }
    }

    /// <summary>
    /// A null user ends the flow with a false result without calling the service. Each read of this
    /// property builds a new command instance.
    /// </summary>
    public ICommand StartNativeLoginCommand =>
      new MvxAsyncCommand<Data.Entities.User>(async userInfo => {
        if (userInfo == null) {
          ReturnResult(false);
          return;
        }

        await SafeOperation(Task.Run(async () => {
            await UserService.NativeLogin(userInfo);
          }), () => IsAuthenticating, onSuccess: () => {
              ReturnResult(true);
              return OperationResult.NoMessage();
            });
      });

    public ICommand StartExternalLoginCommand =>
      new MvxAsyncCommand<AuthenticationProvider>(async provider => {
        // Providers missing from ExternalAuthenticationProviders are ignored without any result,
        // so that list must be assigned before this command runs.
        if (!ExternalAuthenticationProviders.Contains(provider)) return;
        await SafeOperation(SetExternalAuthData(provider));
      });

    public ICommand CompleteExternalLoginCommand =>
      new MvxAsyncCommand<ExternalAuthenicationData>(async data => {
        // Every provider needs an auth token, and LevelUp also needs an external token; otherwise
        // the flow ends with a false result and no service call.
        if (string.IsNullOrEmpty(data.AuthToken) ||
            (data.AuthenticationProvider == AuthenticationProvider.LevelUp && string.IsNullOrEmpty(data.ExternalToken))) {
          ReturnResult(false);
          return;
        }

        OperationResult SuccessCallback() {
          ReturnResult(true);
          return OperationResult.NoMessage();
        }

        // The flag is cleared before the service call, so it is already false whether the login
        // then succeeds or fails.
        ExternalLoginInProcess = false;

        await SafeOperation(
          UserService.ExternalLogin(data.AuthToken, data.AuthenticationProvider, data.ExternalToken),
          () => IsAuthenticating, onSuccess: SuccessCallback);
      });

    public async Task SetExternalAuthData(AuthenticationProvider provider) {
      var externalAuthUri = await UserService.GetExternalLoginUri(provider,
        !Configuration.ForceWebViewLogin ? $"{Configuration.UrlScheme}://ExternalAuth/{provider.ToString()}" : null);
      if (Configuration.SupportsQRCode && provider == AuthenticationProvider.LevelUp) {
        var initialUri = externalAuthUri.ToString();
        var searchString = "scope=";
        var index = initialUri.IndexOf(searchString, StringComparison.Ordinal);
        // The text goes right after "scope=", so "scope=orders" becomes
        // "scope=read_qr_code+orders". A URI without "scope=", or with it at position 0, is left
        // unchanged.
        if (index > 0) externalAuthUri = new Uri(initialUri.Insert(index + searchString.Length, "read_qr_code+"));
      }

      ExternalAuthUri = externalAuthUri;
      ExternalProvider = provider;
    }

    private bool _isAuthenticating;

    public bool IsAuthenticating {
      get => _isAuthenticating;
      set {
        _isAuthenticating = value;
        RaisePropertyChanged(() => IsAuthenticating);
      }
    }

    public override LoadingIndicatorBindings GetLoadingIndicatorBindings() {
      var bindings = new LoadingIndicatorBindings();
      // The cast assumes the indicator evaluates this binding against a LoginViewModelBase
      // instance.
      bindings.Add(vm => ((LoginViewModelBase)vm).IsAuthenticating, Language.GetText("Login_LoadingIndicator_Authenticating"));
      return bindings;
    }
  }
}
