/*
 * Android application class that builds the MAUI app through MauiProgram.
 */
using Android.App;

namespace CymeTec
{
    [Application]
    public class MainApplication : MauiApplication
    {
        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
