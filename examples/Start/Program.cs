// The host's part of a start, as Android does it: boot the phone, create the application, launch
// the main activity, and let the app run until it quits (or Ctrl+C). The phone prints what a user
// sees. PHONE_DATA names the phone's data folder.
using Stubs;

Phone.Boot();
await Phone.OnUi(() =>
{
    var application = new CymeTec.MainApplication();
    application.OnCreate();
    var activity = new CymeTec.MainActivity();
    activity.Create();
    activity.Start();
    activity.Resume();
});
Console.CancelKeyPress += (s, e) => { e.Cancel = true; Phone.Quit("Ctrl+C"); };
await Phone.Ended;
