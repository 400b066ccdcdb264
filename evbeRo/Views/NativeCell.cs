/*
 * Builds a general list row in code whose controls bind to the cell's own properties, and repaints
 * its background and name weight whenever the active, heading or transparent flag changes. The
 * Raise and Lower buttons run Command with the strings "Raise" and "Lower", which a string-casting
 * handler such as DisplayItem.OnViewCommand can take. UpdateLook is the one place that turns the
 * three flags into a look, called from the property callback and once from the constructor.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace evbeRo.Views
{
    /// <summary>
    /// Row of the areas, scenes and configuration lists: name, info line, images, the selected
    /// state, a heading look for sections and Raise / Lower buttons that run Command.
    /// </summary>
    public class NativeCell : ViewCell
    {
        public static readonly BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(NativeCell), "");
        public static readonly BindableProperty InfoProperty = BindableProperty.Create("Info", typeof(string), typeof(NativeCell), "");
        public static readonly BindableProperty SubHeadingVisibleProperty = BindableProperty.Create("SubHeadingVisible", typeof(bool), typeof(NativeCell), false);
        public static readonly BindableProperty ImageNameProperty = BindableProperty.Create("ImageName", typeof(string), typeof(NativeCell), "");
        public static readonly BindableProperty LockImageProperty = BindableProperty.Create("LockImage", typeof(string), typeof(NativeCell), "");
        /// <summary>
        /// TransparentBackground, ItemIsSectionHeading and ItemIsActive share one callback, because
        /// the background depends on all three together.
        /// </summary>
        public static readonly BindableProperty TransparentBackgroundProperty = BindableProperty.Create("TransparentBackground", typeof(bool), typeof(NativeCell), false, propertyChanged: OnLookChanged);
        public static readonly BindableProperty ItemIsSectionHeadingProperty = BindableProperty.Create("ItemIsSectionHeading", typeof(bool), typeof(NativeCell), false, propertyChanged: OnLookChanged);
        /// <summary>
        /// Both Raise and Lower bind their visibility to this one flag, so they always show or hide
        /// together.
        /// </summary>
        public static readonly BindableProperty RaiseLowerVisibleProperty = BindableProperty.Create("RaiseLowerVisible", typeof(bool), typeof(NativeCell), false);
        public static readonly BindableProperty ItemIsActiveProperty = BindableProperty.Create("ItemIsActive", typeof(bool), typeof(NativeCell), false, propertyChanged: OnLookChanged);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(NativeCell), null);

        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public string Info { get { return (string)GetValue(InfoProperty); } set { SetValue(InfoProperty, value); } }
        public bool SubHeadingVisible { get { return (bool)GetValue(SubHeadingVisibleProperty); } set { SetValue(SubHeadingVisibleProperty, value); } }
        public string ImageName { get { return (string)GetValue(ImageNameProperty); } set { SetValue(ImageNameProperty, value); } }
        public string LockImage { get { return (string)GetValue(LockImageProperty); } set { SetValue(LockImageProperty, value); } }
        public bool TransparentBackground { get { return (bool)GetValue(TransparentBackgroundProperty); } set { SetValue(TransparentBackgroundProperty, value); } }
        public bool ItemIsSectionHeading { get { return (bool)GetValue(ItemIsSectionHeadingProperty); } set { SetValue(ItemIsSectionHeadingProperty, value); } }
        public bool RaiseLowerVisible { get { return (bool)GetValue(RaiseLowerVisibleProperty); } set { SetValue(RaiseLowerVisibleProperty, value); } }
        public bool ItemIsActive { get { return (bool)GetValue(ItemIsActiveProperty); } set { SetValue(ItemIsActiveProperty, value); } }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }

        /// <summary>
        /// Kept as a field because UpdateLook changes its font weight; the other controls are
        /// reached only through bindings.
        /// </summary>
        private Label mNameLabel;

        public NativeCell()
        {
            mNameLabel = new Label { TextColor = Color.White, FontSize = 18 };
            mNameLabel.SetBinding(Label.TextProperty, new Binding("Name", source: this));
            var infoLabel = new Label { TextColor = Color.LightGray, FontSize = 12 };
            infoLabel.SetBinding(Label.TextProperty, new Binding("Info", source: this));
            infoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SubHeadingVisible", source: this));
            var image = new Image { WidthRequest = 30 };
            image.SetBinding(Image.SourceProperty, new Binding("ImageName", source: this));
            var lockImage = new Image { WidthRequest = 30 };
            lockImage.SetBinding(Image.SourceProperty, new Binding("LockImage", source: this));
            var raiseButton = new Button { Text = "Raise", WidthRequest = 70 };
            // The button's label is passed as the parameter; with no Command bound the click does
            // nothing.
            raiseButton.Clicked += (s, e) => Command?.Execute("Raise");
            raiseButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("RaiseLowerVisible", source: this));
            var lowerButton = new Button { Text = "Lower", WidthRequest = 70 };
            lowerButton.Clicked += (s, e) => Command?.Execute("Lower");
            lowerButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("RaiseLowerVisible", source: this));

            // Left to right: name and info, which take the spare width, then the lock image,
            // Lower, Raise and the item image.
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 10, 5),
                Children =
                {
                    new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand, Children = { mNameLabel, infoLabel } },
                    lockImage, lowerButton, raiseButton, image
                }
            };
            // Must come after View is assigned, since UpdateLook writes View.BackgroundColor. It
            // also applies the default look, because property callbacks fire only when a value
            // changes from its default.
            UpdateLook();
        }

        private static void OnLookChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((NativeCell)bindable).UpdateLook();
        }

        private void UpdateLook()
        {
            mNameLabel.FontAttributes = ItemIsSectionHeading ? FontAttributes.Bold : FontAttributes.None;
            // Active wins over the other flags; e.g. an active section heading gets the blue
            // background but keeps a bold name.
            if (ItemIsActive)
            {
                View.BackgroundColor = Color.FromHex("#0295E3");
            }
            else
            {
                // A heading or a transparent row lets the background show through; any other row
                // gets the same grey as DisplayItem's default CellColor.
                View.BackgroundColor = (TransparentBackground || ItemIsSectionHeading) ? Color.Transparent : Color.FromHex("#3F3F3F");
            }
        }
    }
}
