/*
 * Opens the system image picker from MainActivity and returns the Task of a TaskCompletionSource
 * stored on that activity. The returned task finishes only when that source is given a result.
 * ImageStreamFromURIString reopens a chosen image later from its URI string.
 */
using Android.Content;
using Android.Graphics;
using evbeRo.Droid.Dependencies;
using evbeRo.Interface;
using System;
using System.IO;
using System.Threading.Tasks;

namespace evbeRo.Droid.Dependencies
{
    public class AccessAlbum : IAccessAlbum
    {

        /// <summary>
        /// Must be a MainActivity; any other context makes activity null and the calls below throw.
        /// </summary>
        internal Context Context { get; set; }

        public Task<Stream> GetImageStreamAsync()
        {
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionOpenDocument);

            var activity = Context as MainActivity;

            // Launch picker to choose photo
            activity.StartActivityForResult(
                   Intent.CreateChooser(intent, "Select Picture"), MainActivity.PickImageId);
            // Both sources are replaced on every call to either method, so a task handed out by an
            // earlier call is no longer held by the activity.
            activity.PickImageTaskCompletionSource = new TaskCompletionSource<System.IO.Stream>();
            activity.PickImageTaskCompletionSourceURI = new TaskCompletionSource<string>();
            return activity.PickImageTaskCompletionSource.Task;
        }
        /// <summary>
        /// Starts the same picker as GetImageStreamAsync but returns the task for the image's URI
        /// string.
        /// </summary>
        public Task<string > GetImageURIAsync()
        {
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionOpenDocument);

            var activity = Context as MainActivity;

            // Launch picker to choose photo
            activity.StartActivityForResult(
                   Intent.CreateChooser(intent, "Select Picture"), MainActivity.PickImageId);
            activity.PickImageTaskCompletionSource = new TaskCompletionSource<System.IO.Stream>();
            activity.PickImageTaskCompletionSourceURI = new TaskCompletionSource<string>();
            return activity.PickImageTaskCompletionSourceURI.Task;
        }

        /// <summary>
        /// Opens the URI through the activity's ContentResolver. Any failure, such as a bad or
        /// expired URI, is logged and yields null.
        /// </summary>
        public Stream ImageStreamFromURIString(string uriString)
        {
            try
            {
                var activity = Context as MainActivity;
                System.IO.Stream mystream = activity.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(uriString));
                return mystream;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return null;
        }

    }
}
