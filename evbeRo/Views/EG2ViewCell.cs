/*
 * Builds a controller-list row in code with two layouts stacked vertically, a controller stack and
 * a manual-add stack, and shows exactly one of them according to IsManualAddSeperator. The labels
 * and lock image bind to the cell's own properties, so values bound onto the cell flow on to the
 * controls.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace evbeRo.Views
{
    /// <summary>
    /// Row of the controller list. The manual-add separator row shows the manual heading and an
    /// add button that runs Command; other rows show the controller's name, address and lock.
    /// </summary>
    public class EG2ViewCell : ViewCell
    {
        public static readonly BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(EG2ViewCell), "");
        public static readonly BindableProperty SubHeadingProperty = BindableProperty.Create("SubHeading", typeof(string), typeof(EG2ViewCell), "");
        public static readonly BindableProperty LockImageProperty = BindableProperty.Create("LockImage", typeof(string), typeof(EG2ViewCell), "");
        /// <summary>
        /// Defaults to false, so the sub heading line stays hidden unless a binding turns it on.
        /// </summary>
        public static readonly BindableProperty SubHeadingVisibleProperty = BindableProperty.Create("SubHeadingVisible", typeof(bool), typeof(EG2ViewCell), false);
        public static readonly BindableProperty IsManualAddSeperatorProperty = BindableProperty.Create("IsManualAddSeperator", typeof(bool), typeof(EG2ViewCell), false, propertyChanged: OnIsManualAddSeperatorChanged);
        /// <summary>
        /// The add button reads Command at click time, so a Command bound after construction still
        /// takes effect.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(EG2ViewCell), null);

        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public string SubHeading { get { return (string)GetValue(SubHeadingProperty); } set { SetValue(SubHeadingProperty, value); } }
        public string LockImage { get { return (string)GetValue(LockImageProperty); } set { SetValue(LockImageProperty, value); } }
        public bool SubHeadingVisible { get { return (bool)GetValue(SubHeadingVisibleProperty); } set { SetValue(SubHeadingVisibleProperty, value); } }
        public bool IsManualAddSeperator { get { return (bool)GetValue(IsManualAddSeperatorProperty); } set { SetValue(IsManualAddSeperatorProperty, value); } }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }

        /// <summary>
        /// Kept as fields because the static change callback must reach them through the cell
        /// instance.
        /// </summary>
        private StackLayout mEG2Stack;
        private StackLayout mSeperatorStack;

        public EG2ViewCell()
        {
            var nameLabel = new Label { TextColor = Color.White, FontSize = 18 };
            // The binding source is the cell itself rather than its BindingContext, so the label
            // follows the cell's Name property.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name", source: this));
            var subHeadingLabel = new Label { TextColor = Color.LightGray, FontSize = 12 };
            subHeadingLabel.SetBinding(Label.TextProperty, new Binding("SubHeading", source: this));
            subHeadingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SubHeadingVisible", source: this));
            var lockImage = new Image { WidthRequest = 30 };
            lockImage.SetBinding(Image.SourceProperty, new Binding("LockImage", source: this));
            mEG2Stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand, Children = { nameLabel, subHeadingLabel } }, lockImage }
            };

            var addButton = new Button { Text = "Add", WidthRequest = 70 };
            // Runs with a null parameter; with no Command bound the click does nothing.
            addButton.Clicked += (s, e) => Command?.Execute(null);
            // Starts hidden to match the false default, since the callback runs only when
            // IsManualAddSeperator changes value.
            mSeperatorStack = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Horizontal,
                Children = { new Label { Text = "Manual", TextColor = Color.White, FontSize = 18, HorizontalOptions = LayoutOptions.StartAndExpand }, addButton }
            };

            View = new StackLayout { Padding = new Thickness(20, 5, 20, 5), Children = { mEG2Stack, mSeperatorStack } };
        }

        private static void OnIsManualAddSeperatorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EG2ViewCell cell = (EG2ViewCell)bindable;
            // The two stacks always take opposite values, so a row never shows both layouts;
            // setting the property back to false restores the controller layout.
            cell.mEG2Stack.IsVisible = !(bool)newValue;
            cell.mSeperatorStack.IsVisible = (bool)newValue;
        }
    }
}
