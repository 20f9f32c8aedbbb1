using System;
using Android.App;
using Android.OS;
using AndroidX.Activity;

namespace CymeTec
{
    public class BackPress : OnBackPressedCallback
    {
        readonly Activity activity;
        long backPressed;

        /// <summary>
        /// Passing true enables the callback immediately.
        /// </summary>
        public BackPress(Activity activity) : base(true)
        {
            this.activity = activity;
        }

        public override void HandleOnBackPressed()
        {
            var nav = Microsoft.Maui.Controls.Application.Current?.MainPage?.Navigation;
            // On the root page with no modal open, back leaves the app.
            if (nav != null
                && nav.NavigationStack.Count <= 1
                && nav.ModalStack.Count <= 0)
            {
                // backPressed starts at zero, so the first press always prompts; a press under
                // 2000 ms later (e.g. 1500 ms) exits.
                if (this.backPressed + 2000 > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
                {
                    this.activity.FinishAndRemoveTask();
                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                }
                else
                {
                    this.backPressed = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    App.ExitApp();
                }
            }
            // Off the root page, back closes the open modal or the pushed page.
            else if (nav != null)
                _ = nav.ModalStack.Count > 0 ? nav.PopModalAsync() : nav.PopAsync();
        }
    }
}
