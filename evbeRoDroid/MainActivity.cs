using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using evbeRo.Droid.Comms;
using evbeRo.Droid.Dependencies;
using evbeRo.Interface;
using Xamarin.Forms;

namespace evbeRo.Droid
{
    /// <summary>
    /// The app's only activity: starts Xamarin.Forms, registers the Android implementations of the
    /// shared app's interfaces, then loads App. It also hands the image picker's result back to
    /// AccessAlbum.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/MainTheme", MainLauncher = true, Exported = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Request code AccessAlbum starts the image picker with.
        /// </summary>
        public static readonly int PickImageId = 1000;

        /// <summary>
        /// Set by AccessAlbum before each pick; completed by OnActivityResult.
        /// </summary>
        public TaskCompletionSource<Stream> PickImageTaskCompletionSource { set; get; }
        public TaskCompletionSource<string> PickImageTaskCompletionSourceURI { set; get; }

        /// <summary>
        /// Used by AudioService for haptic feedback; null if the device has no vibrator service.
        /// </summary>
        public Vibrator mVibrator;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

#pragma warning disable CS0618 // VibratorService is deprecated from API 31 but still works there
            mVibrator = (Vibrator)GetSystemService(VibratorService);
#pragma warning restore CS0618

            // App's field initialisers and constructor fetch these, so they are registered before
            // App is created.
            DependencyService.RegisterSingleton<ISocket>(new AndroidTCP());
            DependencyService.RegisterSingleton<IUDP>(new UDP());
            DependencyService.RegisterSingleton<IUserPreferences>(new UserPreferences());
            DependencyService.RegisterSingleton<ISound>(new AudioService { Context = this });
            DependencyService.RegisterSingleton<ISaveAndLoadManualEG2s>(new SaveAndLoadManualEG2s());
            DependencyService.RegisterSingleton<IAccessAlbum>(new AccessAlbum { Context = this });
            DependencyService.RegisterSingleton<IAppVersionProvider>(new AppVersionProvider());

            LoadApplication(new App());
        }

        /// <summary>
        /// Completes both picker tasks: with the picked image's stream and URI string, or with null
        /// when the pick was cancelled or failed.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            if (requestCode == PickImageId)
            {
                Stream stream = null;
                string uriString = null;
                if (resultCode == Result.Ok && intent != null && intent.Data != null)
                {
                    global::Android.Net.Uri uri = intent.Data;
                    try
                    {
                        // The picker uses ActionOpenDocument; keeping the read grant lets the app
                        // reopen this URI from its saved settings after a restart.
                        ContentResolver.TakePersistableUriPermission(uri, ActivityFlags.GrantReadUriPermission);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex.ToString());
                    }
                    try
                    {
                        stream = ContentResolver.OpenInputStream(uri);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex.ToString());
                    }
                    uriString = uri.ToString();
                }
                PickImageTaskCompletionSource?.TrySetResult(stream);
                PickImageTaskCompletionSourceURI?.TrySetResult(uriString);
            }
        }
    }
}
