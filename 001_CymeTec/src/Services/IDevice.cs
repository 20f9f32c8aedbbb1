/*
 * Platform contract for sound, keyboard visibility, resizing or rotating image bytes, and
 * screenshot locking driven by a permissions string.
 */
namespace CymeTec.Services
{
    public interface IDevice
    {
        void PlaySound();
        void HideKeyboard();
        void ShowKeyboard();
        byte[] ResizeImage(byte[] imageData, float width, float height);
        byte[] RotateImage(byte[] imageData, float rotation);
        byte[] RotateImageToMaxWH(byte[] imageData);
        void LockScreenshot(string permisos);
    }
}
