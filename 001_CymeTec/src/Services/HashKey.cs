/*
 * Supports automatic reading of verification codes through the SMS Retriever API. HashKey starts
 * the retriever and computes the 11-character app hash that a message must contain to be delivered
 * to this app. SMSBroadcastReceiver takes the matched message and stores its first run of digits
 * in Configuracion.Codigo. StartSMSRetrieverReceiver must run before the message arrives, or no
 * broadcast is sent.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Auth.Api.Phone;
using Android.Util;
using Java.Security;
using System;
using System.Text;
using static Android.Provider.Settings;

namespace CymeTec.Services
{
    public class HashKey : IHashService
    {
        /// <summary>
        /// Hash parameters: a SHA-256 digest, cut to 9 bytes, then kept to 11 Base64 characters.
        /// </summary>
        private static string HASH_TYPE = "SHA-256";
        private static int NUM_HASHED_BYTES = 9;
        private static int NUM_BASE64_CHAR = 11;

        static Android.Content.Context context = Android.App.Application.Context;

        public void StartSMSRetrieverReceiver()
        {
            // Starts listening for a matching SMS; the result arrives only through the broadcast
            // receiver below.
            SmsRetriever.GetClient(Android.App.Application.Context).StartSmsRetriever();
        }

        public string GenerateHashkey()
        {
            string certificateSHA1Fingerprint = GetPackageSign();

            // The hashed text is the package name, one space, then the signing certificate
            // characters, or "-1" when none could be read.
            string appInfoText = context.PackageName + " " + certificateSHA1Fingerprint;

            try
            {
                MessageDigest messageDigest = MessageDigest.GetInstance(HASH_TYPE);
                messageDigest.Update(Encoding.UTF8.GetBytes(appInfoText));
                byte[] hashSignature = messageDigest.Digest();

                // Keeps 9 of the 32 digest bytes. Base64 of 9 bytes is 12 characters with no
                // padding, and the first 11 form the hash.
                hashSignature = Java.Util.Arrays.CopyOfRange(hashSignature, 0, NUM_HASHED_BYTES);

                string base64Hash = Android.Util.Base64.EncodeToString(hashSignature, Base64Flags.NoPadding | Base64Flags.NoWrap);

                return base64Hash.Substring(0, NUM_BASE64_CHAR);
            }
            catch (Java.Security.NoSuchAlgorithmException)
            {
                // Only a missing SHA-256 implementation leads here, and the caller then receives
                // null.
                return null;
            }
        }

        static string GetPackageSign()
        {
            var certificateSHA1Fingerprint = "-1";
            if (context != null)
            {
                var pm = context.PackageManager;
                var packageName = context.PackageName;

                Android.Content.PM.Signature[]? signatures = null;
                try
                {
                    // Signatures are read only on Android Q and later; on older versions, or if
                    // the lookup throws, the "-1" default is returned.
                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
                    {
                        signatures = pm!.GetPackageInfo(context!.PackageName, Android.Content.PM.PackageInfoFlags.SigningCertificates)!.SigningInfo!.GetApkContentsSigners();
                    }
                }
                catch (Java.Lang.Exception)
                {

                }
                if (signatures != null && signatures.Length > 0)
                {
                    // Only the first signer is used.
                    certificateSHA1Fingerprint = signatures[0].ToCharsString();
                }
            }

            return certificateSHA1Fingerprint;
        }
    }

    /// <summary>
    /// The permission limits senders to holders of the Play services SEND permission, and Exported
    /// lets that outside sender reach this receiver.
    /// </summary>
    [BroadcastReceiver(Exported = true, Permission = "com.google.android.gms.auth.api.phone.permission.SEND")]
    [IntentFilter(new[] { "com.google.android.gms.auth.api.phone.SMS_RETRIEVED" })]
    public class SMSBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context? context, Intent? intent)
        {
            if (intent?.Action != "com.google.android.gms.auth.api.phone.SMS_RETRIEVED") return;

            var extras = intent.Extras;
            if (extras == null) return;

            // Any status other than success, such as a timeout, returns here and leaves the stored
            // code untouched.
            var status = (Android.Gms.Common.Apis.Statuses)extras.Get(SmsRetriever.ExtraStatus)!;
            if (status.StatusCode != Android.Gms.Common.Apis.CommonStatusCodes.Success)
                return;

          CymeTec.Models.Configuracion.Codigo = ExtractNumber((string)extras.Get(SmsRetriever.ExtraSmsMessage)!);
        }

        // Returns the first run of digits, or an empty string when the text is empty or contains
        // none. For example, "Código 4821, válido 10 min" yields "4821".
        static string ExtractNumber(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";

            string pattern = @"\d+";
            var match = System.Text.RegularExpressions.Regex.Match(text, pattern);
            return match.Value;
        }
    }
}
