/*
 * Main menu view model that puts a login entry and a profile entry ahead of the configured menu
 * items. Each entry's visibility checks CurrentUser, so only one of the two shows at a time. The
 * base class reads the combined list through AllMenuItems. A version label, built from the version
 * and either the environment name or the on-demand URL, can be toggled or hidden by the commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Repositories;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.User;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace AppCore.ViewModels
{
	[DoesNotRequireLoading]
	public class MainMenuViewModel : MenuViewModelBase
	{
		private readonly IEnumerable<IMenuItem> _allMenuItems;
		private bool _showsVersionInfo;

		public MainMenuViewModel(
			IMvxMessenger messenger, 
			IBasketService basketService, 
			IAppConfiguration configuration,
			IUserService userService,
			ILogger logger,
			IAnalyticsDispatcher analyticsEngine,
			IKeyValueStore keyValueStore)
			: base(messenger, basketService, configuration, userService, logger, analyticsEngine, keyValueStore)
		{
			// Union is deferred and drops duplicates, so a configured item equal to one listed
			// here appears only once.
			_allMenuItems = new List<IMenuItem>
			{
				new ViewModelCommandMenuItem(
					() => CurrentUser, 
					() => Language.GetText("Login_Title"), 
					() => null, 
					"mainmenu_user.png",
					() => CurrentUser == null,
					new MvxCommand(() =>
					{
						LogEvent("LoginView", "LoadedFromMainMenu");
						ShowLoginSubViewModel(_ => {});
					})),
				new ViewModelCommandMenuItem(
					() => CurrentUser, 
					() => CurrentUser == null ? "" : $"{CurrentUser.FirstName} {CurrentUser.LastName}",
					() => Language.GetText("MainMenuViewModel_ProfileAndSettings"),
					"mainmenu_user.png",
					() => CurrentUser != null,
					new MvxCommand(() => ShowViewModel<UserMenuViewModel>()))
			}.Union(Configuration.MainMenuItems);
		}

		#region Overrides

		protected override IEnumerable<IMenuItem> AllMenuItems => _allMenuItems;

		#endregion

		#region Presentation Logic

		public string VersionInfo
		{
			get
			{
				// An OnDemand environment shows the configured URL on the second line. Any other
				// environment shows its enum name.
				var environment = Configuration.CurrentEnvironment == AppCore.Configuration.Environment.OnDemand
					? Configuration.OnDemandUrl
					: Configuration.CurrentEnvironment.ToString();
				return $"{Configuration.VersionLabel}\n{environment}";
			}
		}

		public bool ShowsVersionInfo
		{
			get => _showsVersionInfo;
			private set
			{
				_showsVersionInfo = value;
				RaisePropertyChanged(() => ShowsVersionInfo);
			}
		}

		#endregion

		#region Commands

		/// <summary>
		/// Each read returns a new command. The toggle goes through the setter so bound views
		/// receive the change notification.
		/// </summary>
		public ICommand ToggleShowsVersionInfoCommand => new MvxCommand(() => ShowsVersionInfo = !ShowsVersionInfo);
		public ICommand HideVersionInfoCommand => new MvxCommand(() => ShowsVersionInfo = false);

		#endregion
	}
}
