/*
 * Builds a fresh dictionary on each call from the app configuration and Android's build
 * information.
 */
using System.Collections.Generic;
using Android.OS;
using AppCore.Configuration;
using AppCore.Services;

namespace AppCoreUI.Droid.Services
{
    /// <summary>
    /// Describes the app and the device, to go with the user's feedback.
    /// </summary>
    public class FeedbackDataProvider : IFeedbackDataProvider
    {
        private readonly IAppConfiguration _configuration;

        public FeedbackDataProvider(IAppConfiguration configuration)
        {
            _configuration = configuration;
        }

        public IDictionary<string, string> GetData()
        {
            // Keys are fixed labels. The device id comes from the configuration, and the model and
            // OS release come from the device's Build values.
            return new Dictionary<string, string>
            {
                ["App"] = _configuration.ApplicationName,
                ["App Version"] = _configuration.ApplicationVersion,
                ["Device Id"] = _configuration.DeviceId,
                ["Device Model"] = Build.Model,
                ["OS Version"] = Build.VERSION.Release
            };
        }
    }
}
