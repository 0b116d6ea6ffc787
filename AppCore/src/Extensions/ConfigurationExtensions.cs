/*
 * Resolves the API base URL from the configured environment, using a fixed per-environment table
 * except for on-demand, which reads its URL from configuration.
 */
using System.Collections.Generic;
using AppCore.Configuration;

namespace AppCore.Extensions
{
	public static class ConfigurationExtensions
	{

		private static readonly IDictionary<Environment, string> ApiUrls =
			new Dictionary<Environment, string>
			{
				{Environment.Dev, "https://api.olodev.net/v1.1/"},
				{Environment.Staging, "https://ordering.api.olostaging.com/v1.1/"},
				{Environment.Live, "https://ordering.api.olo.com/v1.1/"}
			};

		public static string GetBaseUrl(this IAppConfiguration configuration)
		{
			if (configuration.CurrentEnvironment == Environment.OnDemand)
				return configuration.OnDemandUrl;
			// Environments absent from the table throw KeyNotFoundException.
			return ApiUrls[configuration.CurrentEnvironment];
		}

	}
}
