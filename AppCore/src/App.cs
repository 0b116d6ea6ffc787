/*
 * Registers the app's services, view model helpers, localization and HTTP instrumentation with the
 * MvvmCross IoC container, and makes HomeViewModel the start screen. Initialize must run before
 * OnPlatformInitialized, because the latter uses the messenger that Initialize stores.
 * OnPlatformInitialized subscribes to messenger messages. It routes basket warnings and user
 * messages to the message courier, and metric messages to the metric service.
 * InstrumentServiceFactory gives out new InstrumentService instances that share one messenger and
 * one stack trace provider.
 */
using MvvmCross.Core.ViewModels;
using AppCore.ViewModels;
using MvvmCross.Platform;
using AppCore.Services;
using System;
using MvvmCross.Platform.IoC;
using AppCore.Logging;
using MvvmCross.Plugins.JsonLocalization;
using AppCore.Configuration;
using MvvmCross.Localization;
using MvvmCross.Plugins.Messenger;
using AppCore.Instrumentation;
using AppCore.Instrumentation.Diagnostics;
using AppCore.Messaging;
using AppCore.Messaging.Messages;
using static AppCore.Instrumentation.InstrumentedHttpClientHandler;

namespace AppCore
{
	using AppCore.Data.Entities;
	using AppCore.Data.Logic;
	using AppCore.Presentation;

	public class App : MvxApplication
	{
		private IUserMessageCourier _messageCourier;
		private IMetricService _metricService;

		private IMvxMessenger _messenger;
		/// <summary>
		/// Each token is kept in a field because MvvmCross messenger subscriptions are weak by
		/// default, and a subscription ends once its token is collected.
		/// </summary>
		private MvxSubscriptionToken _messageToken;
		private MvxSubscriptionToken _metricToken;
		private MvxSubscriptionToken _basketValidationToken;

		public override void Initialize()
		{
			base.Initialize();
			_messenger = Mvx.Resolve<IMvxMessenger>();

			Mvx.LazyConstructAndRegisterSingleton<IStateManager, StateManager>();

			Mvx.RegisterType<IOptionGroupManager, OptionGroupManager>();
			Mvx.RegisterType<IContactlessDeliveryRules, ContactlessDeliveryRules>();
			Mvx.LazyConstructAndRegisterSingleton<ViewModelRequestBroker, ViewModelRequestBroker>();
			Mvx.LazyConstructAndRegisterSingleton<LoadingIndicator, LoadingIndicator>();
			// Unlike the lazy registrations around it, this constructs the courier immediately.
			Mvx.ConstructAndRegisterSingleton<IUserMessageCourier, MessageCourier>();
			
			// Registers each creatable type whose name ends in "Service" under its interfaces as a
			// lazy singleton, leaving out the three listed types.
			CreatableTypes()
				.EndingWith("Service")
				.Except(new[] { typeof(LocationService), typeof(MetricService), typeof(PermissionsService) })
				.AsInterfaces()
				.RegisterAsLazySingleton();

			Mvx.LazyConstructAndRegisterSingleton<IClock, Clock>();
			Mvx.LazyConstructAndRegisterSingleton<ILogger, Logger>();

			var textProviderBuilder = new TextProviderBuilder();
			Mvx.RegisterSingleton<IMvxTextProviderBuilder>(textProviderBuilder);
			Mvx.RegisterSingleton<IMvxTextProvider>(textProviderBuilder.TextProvider);

			Mvx.RegisterType<IInstrumentService, InstrumentService>();
			// IStackTraceProvider must already be resolvable here, since it is resolved eagerly.
			Mvx.RegisterSingleton(new InstrumentServiceFactory(_messenger, Mvx.Resolve<IStackTraceProvider>()));
			// Depends on the factory registered on the previous line, so these two lines must stay
			// in this order; IHttpMessageHandler must also be registered by now.
			Mvx.RegisterSingleton(new InstrumentedHttpClientHandler(Mvx.Resolve<IHttpMessageHandler>(), Mvx.Resolve<InstrumentServiceFactory>()));

			RegisterAppStart<HomeViewModel>();
		}

		public void OnPlatformInitialized()
		{
			_messageCourier = Mvx.Resolve<IUserMessageCourier>();

			// A basket warning is shown as an info message whose close callback runs the warning's
			// AfterCloseAction only when one is set.
			_basketValidationToken = _messenger.Subscribe<BasketValidationWarningMessage>(msg => 
				_messageCourier.DeliverInfo(new UserMessagePayload(
					msg.Message,
					obj => msg.AfterCloseAction?.Invoke(),
					-1,
					false))
			);
			_messageToken = _messenger.Subscribe<UserMessage>(userMessage =>
			{
				// Any type other than Info is delivered as an error. With a null Payload, the
				// close callback does nothing and the alert flag falls back to false.
				if (userMessage.Type == UserMessageType.Info)
				{
					_messageCourier.DeliverInfo(userMessage.Payload);
				}
				else
				{
					_messageCourier.DeliverError(userMessage.Message,
						i => userMessage.Payload?.AfterCloseAction(i),
						userMessage.Payload?.UsePresentingViewControllerForAlerts ?? false);
				}
			});
			// MetricService is excluded from the scan in Initialize, so IMetricService must be
			// registered some other way before this method runs.
			_metricService = Mvx.Resolve<IMetricService>();
			_metricToken = _messenger.Subscribe<MetricMessage>(message => _metricService.Log(message.TimedMetric));
		}
	}

	public class InstrumentServiceFactory
	{
		private readonly IMvxMessenger _messenger;
		private readonly IStackTraceProvider _stackProvider;

		public InstrumentServiceFactory(IMvxMessenger messenger, IStackTraceProvider stackProvider)
		{
			_messenger = messenger;
			_stackProvider = stackProvider;
		}

		public IInstrumentService Create()
		{
			// Each call returns a new instance rather than a shared one.
			return new InstrumentService(_messenger, _stackProvider);
		}
	}
}
