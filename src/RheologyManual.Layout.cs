/*
 * Builds the manual rheology test page in code rather than XAML. The constructor runs
 * InitializeComponent, which stacks a header, a hidden connection panel, live readings, a control
 * panel and a plot. It hooks each control's events to handler methods of this partial class and
 * registers the named controls in the page's name scope. Sizes and fonts come from ScreenSize,
 * which picks one of seven per-screen values. Small factory methods build the repeated parts, and
 * the labels and entries bind by path to whatever BindingContext the page receives.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using TouchTracking;
using Xamarin.Essentials;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml.Internals;

namespace Phoneword
{
    public partial class RheologyManual : ContentPage
    {
        /// <summary>
        /// These fields are assigned only inside InitializeComponent, so they stay null until the
        /// constructor has run it.
        /// </summary>
        private ImageButton imgPrevious;
        private ImageButton imgNext;
        private ImageButton imgHelp;
        private ImageButton imgLogo;
        private Button btnConnect;
        private Button btnDisconnect;
        private Label lblRPM;
        private Label lblDial;
        private Label lblTemp;
        private MyEntry txtSetRPM;
        private Button btnSetRPM;
        private Label lblSetTemp;
        private MyEntry txtSetTemp;
        private Button btnSetTemp;
        private MyEntry txtSetInterval;
        private Button btnSetInterval;
        private Button btnRecord;
        private ctrlSkiaPlot ctrlSkiaPlot;

        public RheologyManual()
        {
            // This must run before any control field or event handler is used, because it is the
            // only place the controls are created.
            InitializeComponent();
        }

        /// <summary>
        /// The name scope is attached to the page first. RegisterElement needs it to register
        /// names, and ScreenSize reads it back through NameScope.GetNameScope(this) for every size
        /// it resolves.
        /// </summary>
        private void InitializeComponent()
        {
            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            Resources = new ResourceDictionary
            {
                { "SmallCornerRadius", 3 },
                { "MediumCornerRadius", 8 },
                { "LargeCornerRadius", 16 }
            };
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = Color.FromHex("#002233");
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            Appearing += ContentPage_Appearing;
            Disappearing += ContentPage_Disappearing;

            var mainLayout = new StackLayout { Margin = new Thickness(0, 10, 0, 0) };

            // Header bar
            var titleLabel = new Label
            {
                Text = "ZALVIZO Smart Vis",
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            titleLabel.FontSize = ScreenSize(titleLabel, Label.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Title", "Title");

            var titleLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            titleLayout.Children.Add(titleLabel);
            titleLayout.Children.Add(new InterfaceStatus());

            imgPrevious = CreateNavigationButton("leftArrow.png");
            imgPrevious.Clicked += imgPrevious_Clicked;
            RegisterElement(nameScope, "imgPrevious", imgPrevious);

            imgNext = CreateNavigationButton("rightArrow.png");
            imgNext.Clicked += imgNext_Clicked;
            RegisterElement(nameScope, "imgNext", imgNext);

            imgHelp = CreateNavigationButton("help.png");
            imgHelp.Clicked += imgHelp_Clicked;
            RegisterElement(nameScope, "imgHelp", imgHelp);

            imgLogo = new ImageButton
            {
                WidthRequest = 48,
                HeightRequest = 32,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = ImageSource.FromFile("logo_lanrera_transparent.png")
            };
            imgLogo.Clicked += imgLogo_Clicked;
            RegisterElement(nameScope, "imgLogo", imgLogo);

            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 40,
                Margin = new Thickness(0, 0, 0, 20)
            };
            headerLayout.Children.Add(titleLayout);
            headerLayout.Children.Add(imgPrevious);
            headerLayout.Children.Add(imgNext);
            headerLayout.Children.Add(imgHelp);
            headerLayout.Children.Add(imgLogo);

            mainLayout.Children.Add(new Frame
            {
                BackgroundColor = Color.FromHex("#222222"),
                Padding = new Thickness(5),
                Margin = new Thickness(0),
                CornerRadius = 0,
                Content = headerLayout
            });

            // Page title
            var pageTitleLabel = new Label
            {
                Text = "Manual Rheology Test",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            pageTitleLabel.FontSize = ScreenSize(pageTitleLabel, Label.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Large", "Large");

            var pageTitleLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            pageTitleLayout.Children.Add(pageTitleLabel);

            mainLayout.Children.Add(new Frame
            {
                BackgroundColor = Color.FromHex("#222222"),
                Padding = new Thickness(5),
                Margin = new Thickness(2, 0, 2, 0),
                CornerRadius = 0,
                Content = pageTitleLayout
            });

            // Manual connection panel
            var connectionLayout = new StackLayout
            {
                BackgroundColor = Color.FromHex("#484848"),
                Margin = new Thickness(0)
            };
            connectionLayout.Children.Add(CreateSectionHeader("Manual Connection", 0));

            btnConnect = new Button
            {
                Text = "Connect",
                HorizontalOptions = LayoutOptions.Start,
                Background = new SolidColorBrush(Color.Blue),
                TextColor = Color.White
            };
            btnConnect.Clicked += Button_Clicked;
            btnConnect.WidthRequest = ScreenSize(btnConnect, VisualElement.WidthRequestProperty, "12", "60", "80", "100", "150", "200", "200");
            btnConnect.HeightRequest = ScreenSize(btnConnect, VisualElement.HeightRequestProperty, "12", "20", "25", "30", "30", "40", "40");
            btnConnect.FontSize = ScreenSize(btnConnect, Button.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Medium", "Medium");
            RegisterElement(nameScope, "btnConnect", btnConnect);

            btnDisconnect = new Button
            {
                Text = "Disconnect",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.DarkRed,
                TextColor = Color.White,
                IsEnabled = false
            };
            btnDisconnect.Clicked += Button_Clicked_1;
            btnDisconnect.WidthRequest = ScreenSize(btnDisconnect, VisualElement.WidthRequestProperty, "12", "60", "80", "100", "150", "200", "200");
            btnDisconnect.HeightRequest = ScreenSize(btnDisconnect, VisualElement.HeightRequestProperty, "12", "20", "25", "30", "30", "40", "40");
            btnDisconnect.FontSize = ScreenSize(btnDisconnect, Button.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Medium", "Medium");
            RegisterElement(nameScope, "btnDisconnect", btnDisconnect);

            var connectButtonsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 0, 5, 5)
            };
            connectButtonsLayout.Children.Add(btnConnect);
            connectButtonsLayout.Children.Add(btnDisconnect);

            var connectButtonsGrid = new Grid();
            Grid.SetRow(connectButtonsGrid, 1);
            connectButtonsGrid.Children.Add(connectButtonsLayout);
            connectionLayout.Children.Add(connectButtonsGrid);

            mainLayout.Children.Add(new Frame
            {
                BackgroundColor = Color.FromHex("#484848"),
                Padding = new Thickness(0),
                Margin = new Thickness(10, 5, 10, 5),
                CornerRadius = 5,
                IsVisible = false,
                Content = connectionLayout
            });

            // Live readings
            lblRPM = new Label { TextColor = Color.White };
            lblRPM.SetBinding(Label.TextProperty, new Binding("RPM", stringFormat: "RPM: {0:F0}"));
            lblRPM.FontSize = ScreenSize(lblRPM, Label.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Large", "Large");
            RegisterElement(nameScope, "lblRPM", lblRPM);

            lblDial = new Label { TextColor = Color.White, HorizontalOptions = LayoutOptions.CenterAndExpand };
            lblDial.SetBinding(Label.TextProperty, new Binding("DR", stringFormat: "DR: {0:F1}"));
            lblDial.FontSize = ScreenSize(lblDial, Label.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Large", "Large");
            RegisterElement(nameScope, "lblDial", lblDial);

            lblTemp = new Label { TextColor = Color.White };
            lblTemp.SetBinding(Label.TextProperty, new Binding("DisplayTemp", stringFormat: "Temp: {0}"));
            lblTemp.FontSize = ScreenSize(lblTemp, Label.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Large", "Large");
            RegisterElement(nameScope, "lblTemp", lblTemp);

            var readingsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            readingsLayout.Children.Add(lblRPM);
            readingsLayout.Children.Add(lblDial);
            readingsLayout.Children.Add(lblTemp);

            var readingsFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#484848"),
                Padding = new Thickness(5),
                Margin = new Thickness(10, 0, 10, 0),
                CornerRadius = 5,
                Content = readingsLayout
            };
            readingsFrame.HeightRequest = ScreenSize(readingsFrame, VisualElement.HeightRequestProperty, "12", "10", "15", "20", "20", "30", "30");
            mainLayout.Children.Add(readingsFrame);

            // Control panel
            var controlLayout = new StackLayout
            {
                BackgroundColor = Color.FromHex("#484848"),
                Margin = new Thickness(0)
            };
            controlLayout.Children.Add(CreateSectionHeader("Control Panel", 0));

            var rpmLabel = CreateSettingLabel("Target RPM");
            txtSetRPM = CreateSettingEntry("TargetRPM");
            txtSetRPM.Completed += RPM_Clicked;
            RegisterElement(nameScope, "txtSetRPM", txtSetRPM);
            btnSetRPM = CreateSetButton();
            btnSetRPM.Clicked += RPM_Clicked;
            RegisterElement(nameScope, "btnSetRPM", btnSetRPM);
            controlLayout.Children.Add(CreateSettingRow(1, rpmLabel, txtSetRPM, btnSetRPM));

            lblSetTemp = CreateSettingLabel("Target Temp (C)");
            RegisterElement(nameScope, "lblSetTemp", lblSetTemp);
            txtSetTemp = CreateSettingEntry("TargetTemp");
            txtSetTemp.Completed += Temp_Clicked;
            RegisterElement(nameScope, "txtSetTemp", txtSetTemp);
            btnSetTemp = CreateSetButton();
            btnSetTemp.Clicked += Temp_Clicked;
            RegisterElement(nameScope, "btnSetTemp", btnSetTemp);
            controlLayout.Children.Add(CreateSettingRow(2, lblSetTemp, txtSetTemp, btnSetTemp));

            var intervalLabel = CreateSettingLabel("Sampling Interval (s)");
            txtSetInterval = CreateSettingEntry("CaptureInterval");
            txtSetInterval.Completed += Interval_Clicked;
            RegisterElement(nameScope, "txtSetInterval", txtSetInterval);
            btnSetInterval = CreateSetButton();
            btnSetInterval.Clicked += Interval_Clicked;
            RegisterElement(nameScope, "btnSetInterval", btnSetInterval);
            controlLayout.Children.Add(CreateSettingRow(3, intervalLabel, txtSetInterval, btnSetInterval));

            btnRecord = new Button
            {
                Text = "Record",
                HorizontalOptions = LayoutOptions.Start,
                IsEnabled = true,
                Background = new SolidColorBrush(Color.Orange),
                TextColor = Color.White
            };
            btnRecord.Clicked += Record_Clicked;
            btnRecord.WidthRequest = ScreenSize(btnRecord, VisualElement.WidthRequestProperty, "12", "60", "80", "100", "130", "200", "200");
            btnRecord.HeightRequest = ScreenSize(btnRecord, VisualElement.HeightRequestProperty, "12", "20", "25", "30", "30", "40", "40");
            btnRecord.FontSize = ScreenSize(btnRecord, Button.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Medium", "Medium");
            RegisterElement(nameScope, "btnRecord", btnRecord);

            var clearButton = new Button
            {
                Text = "Clear Graph",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.DarkRed,
                TextColor = Color.White
            };
            clearButton.Clicked += Reset_Clicked;
            clearButton.WidthRequest = ScreenSize(clearButton, VisualElement.WidthRequestProperty, "12", "60", "80", "100", "130", "200", "200");
            clearButton.HeightRequest = ScreenSize(clearButton, VisualElement.HeightRequestProperty, "12", "20", "25", "30", "30", "40", "40");
            clearButton.FontSize = ScreenSize(clearButton, Button.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Medium", "Medium");

            var recordLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 0, 5, 5)
            };
            recordLayout.Children.Add(btnRecord);
            recordLayout.Children.Add(clearButton);

            var recordGrid = new Grid();
            Grid.SetRow(recordGrid, 4);
            recordGrid.Children.Add(recordLayout);
            controlLayout.Children.Add(recordGrid);

            mainLayout.Children.Add(new Frame
            {
                BackgroundColor = Color.FromHex("#484848"),
                Padding = new Thickness(0),
                Margin = new Thickness(10, 5, 10, 5),
                CornerRadius = 5,
                Content = controlLayout
            });

            // Plot
            this.ctrlSkiaPlot = new ctrlSkiaPlot();
            RegisterElement(nameScope, "ctrlSkiaPlot", this.ctrlSkiaPlot);

            var plotFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#002233"),
                Padding = new Thickness(5, 0, 5, 0),
                Margin = new Thickness(0),
                CornerRadius = 0,
                Content = this.ctrlSkiaPlot
            };
            plotFrame.HeightRequest = ScreenSize(plotFrame, VisualElement.HeightRequestProperty, "150", "200", "200", "250", "330", "425", "530");
            mainLayout.Children.Add(plotFrame);

            Content = mainLayout;
        }

        /// <summary>
        /// A 25×25 button with a corner radius of 12 renders close to a circle. EndAndExpand pushes
        /// the successive header buttons toward the right, beside the title.
        /// </summary>
        private static ImageButton CreateNavigationButton(string source)
        {
            return new ImageButton
            {
                WidthRequest = 25,
                HeightRequest = 25,
                CornerRadius = 12,
                Margin = new Thickness(0, 7, 0, 8),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.White,
                Source = ImageSource.FromFile(source)
            };
        }

        private Grid CreateSectionHeader(string text, int row)
        {
            var headerLabel = new Label
            {
                Text = text,
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(5, 3, 0, 5),
                TextColor = Color.Black
            };
            // The header label takes the same seven-step size set as the setting labels, so a
            // section title matches the row text on each screen class.
            headerLabel.FontSize = ScreenSize(headerLabel, Label.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Large", "Large");

            var headerLayout = new StackLayout { BackgroundColor = Color.FromHex("#969696") };
            headerLayout.Children.Add(headerLabel);

            var headerGrid = new Grid();
            Grid.SetRow(headerGrid, row);
            headerGrid.Children.Add(headerLayout);
            return headerGrid;
        }

        private Label CreateSettingLabel(string text)
        {
            var label = new Label
            {
                Text = text,
                WidthRequest = 270,
                TextColor = Color.White,
                Padding = new Thickness(5, 5, 0, 0)
            };
            label.FontSize = ScreenSize(label, Label.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Large", "Large");
            return label;
        }

        private MyEntry CreateSettingEntry(string bindingPath)
        {
            var entry = new MyEntry
            {
                Keyboard = Keyboard.Numeric,
                WidthRequest = 100,
                Margin = new Thickness(0),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The binding has no explicit source, so it resolves against the inherited
            // BindingContext. Entry.Text binds two-way by default, so typed text is written back
            // to the bound property.
            entry.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding(bindingPath));
            entry.FontSize = ScreenSize(entry, Xamarin.Forms.Entry.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Large", "Large");
            return entry;
        }

        private Button CreateSetButton()
        {
            // Set buttons start hidden, so on screen the entry's Completed event is the route into
            // the shared handler that the button would also call.
            var button = new Button
            {
                Text = "Set",
                HorizontalOptions = LayoutOptions.Start,
                IsEnabled = true,
                Background = new SolidColorBrush(Color.Green),
                TextColor = Color.White,
                IsVisible = false
            };
            button.WidthRequest = ScreenSize(button, VisualElement.WidthRequestProperty, "12", "40", "50", "60", "70", "80", "80");
            button.HeightRequest = ScreenSize(button, VisualElement.HeightRequestProperty, "12", "20", "25", "30", "30", "40", "40");
            button.FontSize = ScreenSize(button, Button.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Medium", "Medium");
            return button;
        }

        /// <summary>
        /// The label, entry and button share one horizontal row, so the entry's EndAndExpand pushes
        /// it and the button to the right of the label.
        /// </summary>
        private static Grid CreateSettingRow(int row, View label, View entry, View button)
        {
            var rowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 0, 5, 0)
            };
            rowLayout.Children.Add(label);
            rowLayout.Children.Add(entry);
            rowLayout.Children.Add(button);

            var rowGrid = new Grid();
            Grid.SetRow(rowGrid, row);
            rowGrid.Children.Add(rowLayout);
            return rowGrid;
        }

        /// <summary>
        /// The seven strings map in order to default, extra small, small, medium, large, Alldocube
        /// and extra large. Call this only after the target control exists and the page's name
        /// scope is set.
        /// </summary>
        private double ScreenSize(BindableObject target, BindableProperty property, string defaultSize, string extraSmall, string small, string medium, string large, string alldocube, string extraLarge)
        {
            var size = new OnScreenSize
            {
                DefaultSize = defaultSize,
                ExtraSmall = extraSmall,
                Small = small,
                Medium = medium,
                Large = large,
                Alldocube = alldocube,
                ExtraLarge = extraLarge
            };

            var services = new XamlServiceProvider();
            // The target control comes first in the object array and the page second, which gives
            // the extension the element being sized and its page.
            services.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { target, this }, property, NameScope.GetNameScope(this)));
            // The cast requires the extension to yield a boxed double for every string passed,
            // including named sizes such as "Small".
            return (double)((IMarkupExtension)size).ProvideValue(services);
        }

        private static void RegisterElement(INameScope scope, string name, Element element)
        {
            // Each name may be registered only once per scope.
            scope.RegisterName(name, element);
            // An existing StyleId is kept, and only unnamed elements receive the registration
            // name.
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }
    }
}
