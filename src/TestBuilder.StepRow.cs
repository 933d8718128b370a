/*
 * Builds in code the row shown for one test step in a list: a cell holding four numeric entries
 * bound to RPM, Duration, Temperature and RampTime, a checkbox bound to Capturing, and up, down
 * and delete image buttons. Each entry, the checkbox and each button is registered by name in a
 * name scope attached to the cell. Sizes that vary by screen class are resolved through
 * ProvideScreenSize, which runs an OnScreenSize markup extension against the control and property.
 * Completed entries and checkbox changes both go to Entry_TextComplete.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Phoneword
{
    public partial class TestBuilder : ContentPage
    {
        /// <summary>
        /// Each call builds new controls, so every row gets its own instances. The bindings name no
        /// source, so they resolve against whatever binding context the cell is given.
        /// </summary>
        private object LoadDataTemplate()
        {
            ViewCell cell = new ViewCell();
            INameScope nameScope = new NameScope();
            // Attaching a fresh scope to each cell keeps the names registered below local to that
            // row, so the same names in many rows do not collide.
            NameScope.SetNameScope(cell, nameScope);

            MyEntry txtRPM = CreateStepEntry("txtRPM", "RPM", "100", ReturnType.Next, nameScope);
            MyEntry txtDuration = CreateStepEntry("txtDuration", "Duration", "10", ReturnType.Next, nameScope);
            MyEntry txtTemperature = CreateStepEntry("txtTemperature", "Temperature", "0", ReturnType.Next, nameScope);
            MyEntry txtRampTemp = CreateStepEntry("txtRampTemp", "RampTime", "0", ReturnType.Done, nameScope);

            // Each entry's behavior targets the next one, chaining RPM to Duration to Temperature
            // to RampTime. The last entry gets no behavior, which matches its Done return type.
            txtRPM.Behaviors.Add(new SetFocusOnEntryCompletedBehavior { TargetElement = txtDuration });
            txtDuration.Behaviors.Add(new SetFocusOnEntryCompletedBehavior { TargetElement = txtTemperature });
            txtTemperature.Behaviors.Add(new SetFocusOnEntryCompletedBehavior { TargetElement = txtRampTemp });

            CheckBox checkCapture = new CheckBox();
            nameScope.RegisterName("checkCapture", checkCapture);
            checkCapture.SetBinding(CheckBox.IsCheckedProperty, "Capturing");
            // The width depends on the screen class, for example 30 for Small and 50 for
            // ExtraLarge, with 20 as the default.
            checkCapture.WidthRequest = ProvideScreenSize(new OnScreenSize
            {
                DefaultSize = "20",
                ExtraSmall = "30",
                Small = "30",
                Medium = "30",
                Large = "30",
                Alldocube = "40",
                ExtraLarge = "50"
            }, checkCapture, VisualElement.WidthRequestProperty, nameScope);
            checkCapture.Margin = new Thickness(5, 0, 0, 0);
            // Toggling capture goes through the same handler as finishing an entry.
            checkCapture.CheckedChanged += Entry_TextComplete;

            // The up button has no left margin, while down and delete each get a 2-unit left gap
            // from their neighbour.
            ImageButton btnUp = CreateRowButton("btnUp", "upArrow.png", new Thickness(0, 5, 0, 5), nameScope);
            btnUp.Clicked += btnUp_Clicked;
            ImageButton btnDown = CreateRowButton("btnDown", "downArrow.png", new Thickness(2, 5, 0, 5), nameScope);
            btnDown.Clicked += btnDown_Clicked;
            ImageButton btnDelete = CreateRowButton("btnDelete", "stop.png", new Thickness(2, 5, 0, 5), nameScope);
            btnDelete.Clicked += btnDelete_Clicked;

            // EndAndExpand pushes the button group to the far end of the row, after the entries
            // and checkbox.
            StackLayout buttons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent
            };
            buttons.Children.Add(btnUp);
            buttons.Children.Add(btnDown);
            buttons.Children.Add(btnDelete);

            StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal };
            row.Children.Add(txtRPM);
            row.Children.Add(txtDuration);
            row.Children.Add(txtTemperature);
            row.Children.Add(txtRampTemp);
            row.Children.Add(checkCapture);
            row.Children.Add(buttons);

            cell.View = row;
            return cell;
        }

        /// <summary>
        /// Registers the entry under name and binds its Text to path on the row's item. The
        /// placeholder appears only when the bound text is empty.
        /// </summary>
        private MyEntry CreateStepEntry(string name, string path, string placeholder, ReturnType returnType, INameScope nameScope)
        {
            MyEntry entry = new MyEntry();
            nameScope.RegisterName(name, entry);
            entry.SetBinding(Entry.TextProperty, path);
            entry.Placeholder = placeholder;
            entry.PlaceholderColor = Color.Gray;
            entry.TextColor = Color.White;
            entry.HorizontalTextAlignment = TextAlignment.Center;
            // The font sizes mix a number with named sizes such as Small. The double cast in
            // ProvideScreenSize requires the extension to turn either form into a double.
            entry.FontSize = ProvideScreenSize(new OnScreenSize
            {
                DefaultSize = "12",
                ExtraSmall = "Small",
                Small = "Small",
                Medium = "Small",
                Large = "Medium",
                Alldocube = "Large",
                ExtraLarge = "Large"
            }, entry, Entry.FontSizeProperty, nameScope);
            entry.VerticalTextAlignment = TextAlignment.Center;
            entry.WidthRequest = ProvideScreenSize(new OnScreenSize
            {
                DefaultSize = "20",
                ExtraSmall = "30",
                Small = "35",
                Medium = "50",
                Large = "50",
                Alldocube = "80",
                ExtraLarge = "80"
            }, entry, VisualElement.WidthRequestProperty, nameScope);
            entry.Keyboard = Keyboard.Numeric;
            // The return key type is set through MyEntry's own bindable property.
            entry.SetValue(MyEntry.ReturnTypeProperty, returnType);
            entry.Completed += Entry_TextComplete;
            return entry;
        }

        private ImageButton CreateRowButton(string name, string source, Thickness margin, INameScope nameScope)
        {
            ImageButton button = new ImageButton();
            nameScope.RegisterName(name, button);
            button.Source = ImageSource.FromFile(source);
            button.BackgroundColor = Color.Transparent;
            // Binding to "." makes the command parameter the row's whole bound item, so each
            // button carries the step it belongs to.
            button.SetBinding(ImageButton.CommandParameterProperty, ".");
            button.WidthRequest = ProvideScreenSize(new OnScreenSize
            {
                DefaultSize = "30",
                ExtraSmall = "15",
                Small = "15",
                Medium = "15",
                Large = "18",
                Alldocube = "30",
                ExtraLarge = "30"
            }, button, VisualElement.WidthRequestProperty, nameScope);
            // Only the width follows the screen class; the height stays fixed at 20.
            button.HeightRequest = 20;
            button.CornerRadius = 10;
            button.Margin = margin;
            return button;
        }

        /// <summary>
        /// Gives the extension a service provider whose value target names the control and
        /// property, which is the context XAML would supply. It then returns ProvideValue's result
        /// unboxed; the cast throws if the result is not a double.
        /// </summary>
        private double ProvideScreenSize(OnScreenSize screenSize, object target, BindableProperty property, INameScope nameScope)
        {
            XamlServiceProvider serviceProvider = new XamlServiceProvider();
            serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new[] { target }, property, nameScope));
            return (double)((IMarkupExtension)screenSize).ProvideValue(serviceProvider);
        }
    }
}
