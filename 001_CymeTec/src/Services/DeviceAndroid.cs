/*
 * Android implementations of device features called from shared code: screenshot protection on the
 * main activity window, the notification sound, scaling and rotating images, and showing or hiding
 * the soft keyboard. Window and keyboard calls go through MainActivity.Instance, so they act on
 * whichever activity and focused view are current. Each image method decodes the bytes with
 * BitmapFactory and re-encodes them as JPEG at quality 100, so the output is JPEG whatever the
 * input format was.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using System;
using System.Linq;

namespace CymeTec.Services
{
    public class DeviceAndroid : IDevice
    {
        /// <summary>
        /// Permissions arrive as a comma-separated string, and protection turns on when any entry
        /// is exactly "0". For example, "2,0,5" sets the flag, while "10,20" or " 0" clears it,
        /// because entries are neither trimmed nor searched for substrings. Errors are swallowed.
        /// </summary>
        public void LockScreenshot(string permisos)
        {
            var permisosLista = permisos.Split(",");
            var bloquear = false;
            foreach (var permiso in permisosLista)
            {
                if (permiso == "0")
                {
                    bloquear = true;
                    break;
                }
            }
            try
            {
                if (bloquear)
                {
                    // FLAG_SECURE blocks screenshots and screen recording of this window.
                    MainActivity.Instance.Window.SetFlags(Android.Views.WindowManagerFlags.Secure, Android.Views.WindowManagerFlags.Secure);
                }
                else
                {
                    MainActivity.Instance.Window.ClearFlags(Android.Views.WindowManagerFlags.Secure);
                }
            }
            catch (Exception)
            {
            }
        }

        public void PlaySound()
        {
            try
            {
                // Uses the current default notification sound; any failure leaves the call silent.
                Android.Net.Uri? soundUri = RingtoneManager.GetActualDefaultRingtoneUri(MainActivity.Context, RingtoneType.Notification);
                Ringtone ringtone = RingtoneManager.GetRingtone(MainActivity.Instance.ApplicationContext, soundUri)!;
                // With looping off, Play sounds the tone once.
                ringtone.Looping = false;
                ringtone.Play();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stretches the image to exactly the given size without keeping its aspect ratio. The
        /// float sizes are truncated, so 199.9 becomes 199. Filtering is off, so pixels are sampled
        /// without smoothing. Unlike the rotate methods this has no catch, so a decode or scale
        /// error reaches the caller.
        /// </summary>
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            var originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length)!;
            var resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false)!;

            using MemoryStream ms = new MemoryStream();

            resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);

            return ms.ToArray();
        }

        public byte[] RotateImage(byte[] imageData, float rotation)
        {
            // On failure the caller gets the original bytes back.
            try
            {
                var originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length)!;

                var matrix = new Matrix();
                matrix.PostRotate(rotation);
                // With a matrix, CreateBitmap returns a bitmap sized to the rotated bounds, so 90
                // degrees on a 400x300 image gives 300x400. Filter true smooths angles that are
                // not multiples of 90.
                var nuevaImagen = Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);


                using MemoryStream ms = new MemoryStream();

                nuevaImagen.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);

                return ms.ToArray();
            }
            catch (Exception)
            {
                return imageData;
            }
        }

        public byte[] RotateImageToMaxWH(byte[] imageData)
        {
            try
            {
                var originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length)!;

                var matrix = new Matrix();
                // Only landscape input is turned, so the result is portrait or square. For
                // example, 4000x3000 becomes 3000x4000, while 3000x4000 or 500x500 is only
                // re-encoded.
                if (originalImage.Width > originalImage.Height)
                    matrix.PostRotate(90);
                    
                var nuevaImagen = Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);


                using MemoryStream ms = new MemoryStream();

                nuevaImagen.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);

                return ms.ToArray();
            }
            catch (Exception)
            {
                // A failed decode or encode returns the input bytes unchanged.
                return imageData;
            }
        }

        /// <summary>
        /// Acts only when a view already has focus; otherwise nothing happens.
        /// </summary>
        public void ShowKeyboard()
        {
            var inputMethodManager = (Android.Views.InputMethods.InputMethodManager)Microsoft.Maui.MauiApplication.Current.GetSystemService(Context.InputMethodService)!;
            var view = MainActivity.Instance.CurrentFocus;
            if (view != null)
            {
                view.RequestFocus();
                inputMethodManager.ShowSoftInput(view, 0);
            }
        }
        public void HideKeyboard()
        {
            if (MainActivity.Instance?.CurrentFocus != null)
            {
                var inputMethodManager = (Android.Views.InputMethods.InputMethodManager)Microsoft.Maui.MauiApplication.Current.GetSystemService(Context.InputMethodService)!;
                // NotAlways hides the keyboard unless it was shown with the forced flag.
                inputMethodManager.HideSoftInputFromWindow(MainActivity.Instance.CurrentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
            }
        }
    }
}
