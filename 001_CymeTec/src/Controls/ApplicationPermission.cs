using Microsoft.Maui.ApplicationModel;

namespace CymeTec.Controls
{
    /// <summary>
    /// Android-only permission set: location, biometric and notifications, all requested at runtime
    /// as one group.
    /// </summary>
    internal class ApplicationPermission : Permissions.BasePlatformPermission, IApplicationPermission
    {
#if ANDROID
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                // Every entry is flagged runtime, so each one is asked for when the group is
                // requested.
                var result = new List<(string androidPermission, bool isRuntime)>
                {
                    (Android.Manifest.Permission.AccessCoarseLocation, true),
                    (Android.Manifest.Permission.AccessFineLocation, true),
                    (Android.Manifest.Permission.UseBiometric, true),
                    (Android.Manifest.Permission.PostNotifications, true),
                };

                return result.ToArray();
            }
        }
#endif
    }
}
