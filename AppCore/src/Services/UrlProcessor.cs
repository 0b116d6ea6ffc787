/*
 * Routes an incoming link URI by its host. "externalauth" completes an external login on the
 * current login screen, and "menu" opens a vendor menu. A host equal to the configured app-links
 * value starts FlyBuy redemption when FlyBuy is the configured curbside tracking provider. Other
 * hosts are ignored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppCore.Extensions;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.User;
using AppCore.ViewModels.Vendor;
using MvvmCross.Core.Platform;
using MvvmCross.Core.ViewModels;

namespace AppCore.Services
{
    public static class UrlProcessor
    {
        private static readonly string MenuHost = "menu";
        private static readonly string ExternalAuthHost = "externalauth";
        private static readonly string AuthTokenKey = "authtoken";
        private static readonly string ExternalTokenKey = "externaltoken";

        public static void HandleNavigationResult(string navigationString, IPresenter presenter)
        {
            if (string.IsNullOrEmpty(navigationString))
                return;

            // Throws UriFormatException for a string that is not an absolute URI. The host is
            // lower-cased, so matching the constants is case-insensitive.
            var uri = new Uri(navigationString);
            var host = uri.Host.ToLowerInvariant();
            if (host == ExternalAuthHost)
                ProcessExternalAuthUri(uri, presenter.CurrentViewModel);
            else if (host == MenuHost)
                ProcessMenuUrl(uri, presenter);
            else if (presenter.CurrentViewModel is ViewModelBase vm &&
                    vm.Configuration.AppLinks == host &&
                    vm.Configuration.CurbsideTrackingProvider == Configuration.CurbsideTrackingProvider.FlyBuy)
            {
                // Runs on the thread pool; HandleNavigationResult returns without waiting for
                // redemption to finish.
                Task.Run(async () => { await vm.ProcessFlyBuyRedemptionCodeAsync(uri); });
            }
        }

        public static void ProcessExternalAuthUri(Uri uri, IMvxViewModel currentViewModel)
        {
            var queryStringValues = uri.GetQueryStringDictionary();
            // A missing key leaves the out variable null. The external token is optional, while
            // the auth token is required.
            queryStringValues.TryGetValue(AuthTokenKey, out string oloAuthToken);
            queryStringValues.TryGetValue(ExternalTokenKey, out string externalAuthenticationToken);

            if (oloAuthToken == null)
                return;

            // Nothing happens unless a login view model is current.
            if (currentViewModel is LoginViewModelBase loginViewModel)
            {
                var authData = new Data.Entities.ExternalAuthenicationData
                {
                    AuthToken = oloAuthToken,
                    ExternalToken = externalAuthenticationToken,
                    AuthenticationProvider = loginViewModel.ExternalProvider
                };
                loginViewModel?.CompleteExternalLoginCommand.Execute(authData);
            }
        }

        private static void ProcessMenuUrl(Uri uri, IPresenter presenter)
        {
            var slug = uri.LocalPath.TrimStart('/');
            if (string.IsNullOrWhiteSpace(slug))
                return;

            var request = new MvxViewModelRequest
            {
                ViewModelType = typeof(VendorMenuViewModel),
                ParameterValues = new VendorMenuViewModel.NavigationParameters
                {
                    Slug = slug
                }.ToSimplePropertyDictionary(),
                PresentationValues = new Dictionary<string, string>
                {
                    { "__CLEAR_STACK__", "" }
                }
            };

            presenter.Show(request);
        }
    }
}
