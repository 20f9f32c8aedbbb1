/*
 * Contract for checking a permission group's status, requesting it, and confirming that it is
 * declared.
 */
using Microsoft.Maui.ApplicationModel;

namespace CymeTec.Controls
{
    public interface IApplicationPermission
    {
        Task<PermissionStatus> CheckStatusAsync();
        Task<PermissionStatus> RequestAsync();
        void EnsureDeclared();
    }
}
