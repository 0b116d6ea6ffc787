/*
 * Android setup for the QualeVel app: it themes the application context and supplies the
 * white-label AppConfiguration.
 */
using AppCoreUI.Droid;
using AppCoreUI.Droid.Configuration;
using WhiteLabelApp;
using Android.Content;

namespace QualeVel.Droid
{
    public class Setup : SetupBase
    {
        public Setup(Context applicationContext) : base(applicationContext)
        {
            // Runs only after the base constructor has finished.
            applicationContext.SetTheme(Resource.Style.AppStyle);
        }

        protected override AppConfigBase GetConfiguration()
        {
            return new AppConfiguration(ApplicationContext);
        }
    }
}
