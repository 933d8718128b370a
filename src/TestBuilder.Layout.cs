/*
 * Builds the Test Builder page's whole visual tree in code. It lays out a header with previous,
 * next, help and logo buttons, a title, a test picker with New and Remove buttons, a column-headed
 * list of tests and a save bar. Widths, heights and font sizes come from ProvideScreenSize, which
 * runs an OnScreenSize markup extension for one element and property at a time. The save-bar
 * elements are registered by name only at the end of InitializeComponent, so name lookups succeed
 * only after it returns.
 */
using System;
using System.Collections.Generic;
using TouchTracking;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Phoneword
{
    public partial class TestBuilder : ContentPage
    {
        #region Layout
        private ImageButton imgPrevious, imgNext, imgHelp, imgLogo;
        private Picker cbTestBuilder;
        private Button btnAddTest, btnRemoveTest, btnAdd;
        private Label lblTemp, ButtonLabel;
        private ListView listData;
        private StackLayout ButtonStackLayout;
        private Image ButtonImage;

        private void InitializeComponent()
        {
            // TestBuilder's constructor looks the save bar up by name, so the page needs a name scope.
            Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = Color.FromHex("#002233");
            NavigationPage.SetHasNavigationBar(this, false);
            Appearing += ContentPage_Appearing;
            Disappearing += ContentPage_Disappearing;

            var rootLayout = new StackLayout { Margin = new Thickness(0, 10, 0, 0) };

            // header
            var headerFrame = new Frame { BackgroundColor = Color.FromHex("#222222"), Padding = new Thickness(5), Margin = new Thickness(0), CornerRadius = 0 };
            var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HeightRequest = 40, Margin = new Thickness(0, 0, 0, 20) };
            var titleLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            var titleLabel = new Label
            {
                Text = "Smart Vis",
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            titleLabel.FontSize = ProvideScreenSize(titleLabel, Label.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Title", "Title");
            titleLabel.FontAttributes = FontAttributes.Bold;
            titleLayout.Children.Add(titleLabel);
            titleLayout.Children.Add(new InterfaceStatus());
            headerLayout.Children.Add(titleLayout);

            imgPrevious = new ImageButton
            {
                WidthRequest = 25,
                HeightRequest = 25,
                CornerRadius = 12,
                Margin = new Thickness(0, 7, 0, 8),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.White,
                Source = "leftArrow.png"
            };
            imgPrevious.Clicked += imgPrevious_Clicked;
            headerLayout.Children.Add(imgPrevious);

            imgNext = new ImageButton
            {
                WidthRequest = 25,
                HeightRequest = 25,
                CornerRadius = 12,
                Margin = new Thickness(0, 7, 0, 8),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.White,
                Source = "rightArrow.png"
            };
            imgNext.Clicked += imgNext_Clicked;
            headerLayout.Children.Add(imgNext);

            imgHelp = new ImageButton
            {
                WidthRequest = 25,
                HeightRequest = 25,
                CornerRadius = 12,
                Margin = new Thickness(0, 7, 0, 8),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.White,
                Source = "help.png"
            };
            imgHelp.Clicked += imgHelp_Clicked;
            headerLayout.Children.Add(imgHelp);

            imgLogo = new ImageButton
            {
                WidthRequest = 48,
                HeightRequest = 32,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = "logo_lanrera_transparent.png"
            };
            imgLogo.Clicked += imgLogo_Clicked;
            headerLayout.Children.Add(imgLogo);

            headerFrame.Content = headerLayout;
            rootLayout.Children.Add(headerFrame);

            // page title
            var pageTitleFrame = new Frame { BackgroundColor = Color.FromHex("#222222"), Padding = new Thickness(5), Margin = new Thickness(2, 0, 2, 0), CornerRadius = 0 };
            var pageTitleLabel = new Label { Text = "Test Builder" };
            pageTitleLabel.FontSize = ProvideScreenSize(pageTitleLabel, Label.FontSizeProperty, "12", "Small", "Small", "Small", "Medium", "Large", "Large");
            pageTitleLabel.FontAttributes = FontAttributes.Bold;
            pageTitleLabel.TextColor = Color.White;
            pageTitleLabel.HorizontalTextAlignment = TextAlignment.Center;
            pageTitleFrame.Content = pageTitleLabel;
            rootLayout.Children.Add(pageTitleFrame);

            // test selection
            var selectFrame = new Frame { BackgroundColor = Color.FromHex("#222222"), Padding = new Thickness(5), Margin = new Thickness(2, 0, 2, 0), CornerRadius = 0 };
            var selectLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            selectLayout.HeightRequest = ProvideScreenSize(selectLayout, VisualElement.HeightRequestProperty, "30", "30", "40", "50", "50", "60", "60");

            var selectLabel = new Label { Text = "Select Test" };
            selectLabel.FontSize = ProvideScreenSize(selectLabel, Label.FontSizeProperty, "12", "Small", "Small", "Small", "Medium", "Large", "Large");
            selectLabel.TextColor = Color.White;
            selectLabel.HorizontalTextAlignment = TextAlignment.Center;
            selectLabel.VerticalTextAlignment = TextAlignment.Center;
            selectLayout.Children.Add(selectLabel);

            cbTestBuilder = new Picker();
            cbTestBuilder.WidthRequest = ProvideScreenSize(cbTestBuilder, VisualElement.WidthRequestProperty, "30", "50", "60", "100", "140", "180", "200");
            cbTestBuilder.BackgroundColor = Color.FromHex("#646464");
            cbTestBuilder.TextColor = Color.White;
            cbTestBuilder.Margin = new Thickness(0, 5, 0, 5);
            cbTestBuilder.HorizontalOptions = LayoutOptions.CenterAndExpand;
            cbTestBuilder.SelectedIndexChanged += cbTestBuilder_SelectedIndexChanged;
            cbTestBuilder.FontSize = ProvideScreenSize(cbTestBuilder, Picker.FontSizeProperty, "12", "Small", "Small", "Small", "Medium", "Large", "Large");
            selectLayout.Children.Add(cbTestBuilder);

            btnAddTest = new Button { Text = "New", WidthRequest = 60 };
            btnAddTest.Clicked += btnAddTest_Clicked;
            btnAddTest.Margin = new Thickness(0);
            btnAddTest.HorizontalOptions = LayoutOptions.EndAndExpand;
            selectLayout.Children.Add(btnAddTest);

            btnRemoveTest = new Button { Text = "Remove" };
            btnRemoveTest.WidthRequest = ProvideScreenSize(btnRemoveTest, VisualElement.WidthRequestProperty, "30", "50", "60", "80", "90", "100", "100");
            btnRemoveTest.Clicked += btnRemoveTest_Clicked;
            btnRemoveTest.Margin = new Thickness(0);
            btnRemoveTest.HorizontalOptions = LayoutOptions.EndAndExpand;
            btnRemoveTest.TextColor = Color.White;
            btnRemoveTest.BackgroundColor = Color.Maroon;
            selectLayout.Children.Add(btnRemoveTest);

            selectFrame.Content = selectLayout;
            rootLayout.Children.Add(selectFrame);

            // test data
            var dataFrame = new Frame { BackgroundColor = Color.FromHex("#222222"), Margin = new Thickness(2) };
            var dataLayout = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.End };
            var columnsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

            var lblRpm = CreateColumnLabel("RPM", TextAlignment.Start, new Thickness(5, 0, 0, 0), "80");
            columnsLayout.Children.Add(lblRpm);

            var lblRunTime = CreateColumnLabel("Run Time (s)", TextAlignment.Center, new Thickness(-15, 0, 0, 0), "80");
            columnsLayout.Children.Add(lblRunTime);

            lblTemp = CreateColumnLabel("Temp (°F)", TextAlignment.Center, new Thickness(-5, 0, 0, 0), "80");
            columnsLayout.Children.Add(lblTemp);

            var lblTempRamp = CreateColumnLabel("Temp Ramp (s)", TextAlignment.Center, new Thickness(0), "77");
            columnsLayout.Children.Add(lblTempRamp);

            var lblSaveData = CreateColumnLabel("Save Data", TextAlignment.Center, new Thickness(0), "60");
            columnsLayout.Children.Add(lblSaveData);

            btnAdd = new Button { Text = "Add", WidthRequest = 60 };
            btnAdd.Clicked += btnAdd_Clicked;
            btnAdd.Margin = new Thickness(0);
            btnAdd.HeightRequest = 40;
            btnAdd.HorizontalOptions = LayoutOptions.EndAndExpand;
            columnsLayout.Children.Add(btnAdd);

            dataLayout.Children.Add(columnsLayout);

            listData = new ListView
            {
                IsVisible = true,
                SeparatorColor = Color.FromHex("#646464"),
                BackgroundColor = Color.FromHex("#222222"),
                Margin = new Thickness(-12, 0, 0, 0),
                ItemTemplate = new DataTemplate(LoadDataTemplate)
            };
            dataLayout.Children.Add(listData);

            // save bar
            ButtonStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Padding = new Thickness(5),
                BackgroundColor = Color.FromHex("#E3E3E3")
            };
            ButtonStackLayout.Children.Add(new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand });

            ButtonLabel = new Label
            {
                BackgroundColor = Color.FromHex("#E3E3E3"),
                Text = "SAVE",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            ButtonStackLayout.Children.Add(ButtonLabel);

            ButtonImage = new Image
            {
                BackgroundColor = Color.Transparent,
                WidthRequest = 24,
                Source = "refresh.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            ButtonStackLayout.Children.Add(ButtonImage);

            ButtonStackLayout.Children.Add(new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand });
            dataLayout.Children.Add(ButtonStackLayout);

            dataFrame.Content = dataLayout;
            rootLayout.Children.Add(dataFrame);

            nameScope.RegisterName("ButtonStackLayout", ButtonStackLayout);
            nameScope.RegisterName("ButtonLabel", ButtonLabel);
            nameScope.RegisterName("ButtonImage", ButtonImage);

            Content = rootLayout;
        }

        /// <summary>
        /// Makes one column-header label. Of the seven widths, only the one for the Alldocube size
        /// varies by column; for example, Temp Ramp passes "77" and Save Data passes "60".
        /// </summary>
        private Label CreateColumnLabel(string text, TextAlignment alignment, Thickness margin, string alldocubeWidth)
        {
            var label = new Label { Text = text };
            label.WidthRequest = ProvideScreenSize(label, VisualElement.WidthRequestProperty, "20", "30", "45", "60", "65", alldocubeWidth, "80");
            label.TextColor = Color.White;
            label.HorizontalTextAlignment = alignment;
            label.Margin = margin;
            label.Padding = new Thickness(0);
            label.VerticalTextAlignment = TextAlignment.Center;
            label.FontSize = ProvideScreenSize(label, Label.FontSizeProperty, "12", "Small", "Small", "Small", "Medium", "Large", "Large");
            return label;
        }

        /// <summary>
        /// Each string is passed unparsed to OnScreenSize. The cast to double throws
        /// InvalidCastException if ProvideValue returns anything other than a boxed double.
        /// </summary>
        private double ProvideScreenSize(BindableObject target, BindableProperty property, string defaultSize, string extraSmall, string small, string medium, string large, string alldocube, string extraLarge)
        {
            var screenSize = new OnScreenSize
            {
                DefaultSize = defaultSize,
                ExtraSmall = extraSmall,
                Small = small,
                Medium = medium,
                Large = large,
                Alldocube = alldocube,
                ExtraLarge = extraLarge
            };

            // The value target gives the extension the element, with the page as root object, and
            // the page's name scope, which InitializeComponent sets before its first call.
            var serviceProvider = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            serviceProvider.Add(typeof(IProvideValueTarget),
                new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] { target, this }, property, Xamarin.Forms.Internals.NameScope.GetNameScope(this)));

            return (double)((IMarkupExtension)screenSize).ProvideValue(serviceProvider);
        }
        #endregion
    }

}
