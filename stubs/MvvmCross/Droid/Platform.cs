// Stand-in for MvvmCross 5's Android setup (MvxAndroidSetup), main-thread dispatcher and resource loader: builds a fresh IoC container, registers the plugin and core services, then the app.
using System;
using System.IO;
using Android.OS;
using Android.Content;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Json;
using MvvmCross.Plugins.Location;
using MvvmCross.Plugins.Location.Droid;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.PhoneCall;
using MvvmCross.Plugins.PhoneCall.Droid;

namespace MvvmCross.Droid.Platform
{
    public abstract class MvxAndroidSetup
    {
        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        public Context ApplicationContext { get; }

        /// <summary>
        /// Starts from an empty IoC container, so each call starts the app afresh. Order: plugin
        /// services, core services (view-model loader, presenter), InitializeFirstChance, the app
        /// (created, registered, initialized), InitializeLastChance.
        /// </summary>
        public virtual void Initialize()
        {
            MvxSimpleIoCContainer.Initialize();

            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(new MvxAndroidMainThreadDispatcher());
            Mvx.RegisterSingleton<IMvxResourceLoader>(new MvxAndroidResourceLoader(ApplicationContext));
            Mvx.RegisterSingleton<IMvxLocationWatcher>(new MvxAndroidLocationWatcher(ApplicationContext));
            Mvx.RegisterSingleton<IMvxPhoneCallTask>(new MvxPhoneCallTask(ApplicationContext));

            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxDefaultViewModelLoader());
            var presenter = CreateViewPresenter();
            Mvx.RegisterSingleton<IMvxViewDispatcher>(presenter);
            Mvx.RegisterSingleton(presenter);

            InitializeFirstChance();

            var app = CreateApp();
            Mvx.RegisterSingleton(app);
            app.Initialize();

            InitializeLastChance();
        }

        protected abstract MvxApplication CreateApp();

        protected virtual MvxAndroidViewPresenter CreateViewPresenter()
        {
            return new MvxAndroidViewPresenter();
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual void InitializeLastChance()
        {
        }
    }
}

namespace MvvmCross.Platform.Droid.Platform
{
    /// <summary>
    /// Reads the app's bundled assets through the application context.
    /// </summary>
    public class MvxAndroidResourceLoader : IMvxResourceLoader
    {
        private readonly Context _context;

        public MvxAndroidResourceLoader(Context context)
        {
            _context = context;
        }

        public bool ResourceExists(string resourcePath)
        {
            try
            {
                using (_context.Assets.Open(resourcePath))
                    return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public string GetTextResource(string resourcePath)
        {
            using (var reader = new StreamReader(_context.Assets.Open(resourcePath)))
                return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// Runs the action at once on the main thread, and posts it there from any other thread. A
    /// masked exception is written to the error output instead of being thrown.
    /// </summary>
    public class MvxAndroidMainThreadDispatcher : IMvxMainThreadDispatcher
    {
        public bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            void run()
            {
                try
                {
                    action();
                }
                catch (Exception exception) when (maskExceptions)
                {
                    Console.Error.WriteLine($"Exception masked in main thread action: {exception}");
                }
            }

            if (Looper.MyLooper() == Looper.MainLooper)
                run();
            else
                new Handler(Looper.MainLooper).Post(run);
            return true;
        }
    }
}
