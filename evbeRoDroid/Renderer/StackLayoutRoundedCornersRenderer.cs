/*
 * Replaces the renderer of every Xamarin.Forms StackLayout with one that sets the RoundFrame
 * resource as its background each time its element changes.
 */
using Xamarin.Forms.Platform.Android;
using Android.Content;
using evbeRo.Droid.Renderer;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(StackLayout), typeof(StackLayoutRoundedCornersRenderer))]
namespace evbeRo.Droid.Renderer
{
    internal class StackLayoutRoundedCornersRenderer : VisualElementRenderer<View>
    {
        public StackLayoutRoundedCornersRenderer(Context cx) : base(cx)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {

            SetBackgroundResource(Resource.Layout.RoundFrame);
            base.OnElementChanged(e);
        }


    }
}
