using TeldaTro.Mobile.iOS.Helpers;
using TeldaTro.Mobile.iOS.Models;
using TeldaTro.Mobile.iOS.Utilities;
using System;
using System.Collections.Generic;
using TouchTracking;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Phoneword
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestBuilder : ContentPage
    {
        public Xade[] Xades { get; set; }
        public List<string> arrTestNames { get; set; }

        public TestBuilder()
        {
            InitializeComponent();

            this.loadTestData();
            listData.ItemsSource = arrTestNames;
        }

        public void loadTestData()
        {
            arrTestNames = new List<string>();
            // With no tests loaded the name list is left empty rather than null, so the ListView
            // binding always has a source.
            if (Xades != null)
            {
                for (int i = 0; i < Xades.Length; ++i)
                {
                    arrTestNames.Add(Xades[i].name);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public void imgLogo_Clicked(object sender, EventArgs e)
        {
        }

        public void imgPrevious_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync(false);
        }

        private void imgHelp_Clicked(object sender, EventArgs e)
        {
            FileUtility.OpenHelpDocument();
        }

        private void imgNext_Clicked(object sender, EventArgs e)
        {
        }

        private void btnAddTest_Clicked(object sender, EventArgs e)
        {
            listData.IsVisible = false;
            btnAddTest.IsEnabled = false;
            btnRemoveTest.IsEnabled = false;
            ButtonStackLayout.IsVisible = false;

            // The new page instance is only given the current tests and is never shown; the
            // visible change is the picker being revealed.
            TestBuilder cleanedSlate = new TestBuilder();
            cleanedSlate.Xades = this.Xades;
            cbTestBuilder.IsVisible = true;

        }

        private void loadTestBuilder()
        {
            // load xde files avalaible on directory
            DependencyService.Get<IFileUtility>().RequestXdesData();

            // Settings.Xades, when present, takes over from any array already set on the page, so
            // edits kept only in this.Xades are replaced.
            if (Settings.Xades != null)
                Xades = Settings.Xades;

            // populating Xades
            if (Xades != null && listData != null)
            {
                // The picker is cleared before refilling so repeated appearances do not duplicate
                // names.
                if (cbTestBuilder.Items.Count > 0)
                {
                    cbTestBuilder.Items.Clear();
                }
                foreach (Xade xde in Xades)
                {
                    cbTestBuilder.Items.Add(xde.name.ToString());
                }
            }
        }

        /// <summary>
        /// This event fires when the page appears.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            this.loadTestBuilder();

            // load first Xade
            if (wasAddTest == false && Xades != null && cbTestBuilder.Items.Count > 0)
            {
                // On a normal appearance the first test is selected and the counters reset; after
                // an add, the earlier selection is kept instead.
                Settings.selectedTestIndex = 0;
                currentValue = 0;
                currentLimit = 0;

                cbTestBuilder.SelectedIndex = Settings.selectedTestIndex;
                PopulateActiveXDEDates(Xades[Settings.selectedTestIndex]);
            }
            else
            {
                if (Settings.selectedTestIndex >= 0)
                    cbTestBuilder.SelectedIndex = Settings.selectedTestIndex;

                PopulateActiveXDEDates(Settings.SelectedXade);
                this.loadTestData();
                listData.IsVisible = true;

            }

            // New stays disabled right after an add; wasAddTest is then cleared so the next
            // appearance enables it again.
            btnAddTest.IsEnabled = (cbTestBuilder.Items.Count > 0 && wasAddTest == false);
            btnRemoveTest.IsEnabled = (arrTestNames != null && arrTestNames.Count > 0);

            wasAddTest = false;

        }

        #region
        private Xamarin.Forms.Entry entryRPM, entryTemp, entryTimeRamp, entrySaveData;

        private void cbTestBuilder_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbTestBuilder.SelectedIndex != -1)
            {
                Settings.selectedTestIndex = cbTestBuilder.SelectedIndex;
                this.loadTestData();
                listData.IsVisible = true;
            }
        }

        private void btnRemoveTest_Clicked(object sender, EventArgs e)
        {
            // Convert Xades to list
            var XadesList = new List<Xade>(Xades);

            // Remove xade
            var xade = Settings.Xades[Settings.selectedTestIndex];
            XadesList.Remove(xade);

            // Convert back to array
            Xades = XadesList.ToArray();

            // reload test names
            this.loadTestData();

            currentValue = 0;
            currentLimit = 0;

            // The picker entry is removed at the same index so the picker stays aligned with the
            // Xades array.
            if (cbTestBuilder.Items.Count > 0 && Settings.selectedTestIndex > -1 & cbTestBuilder.Items.Count >= Settings.selectedTestIndex)
                cbTestBuilder.Items.RemoveAt(Settings.selectedTestIndex);


            // Get new serialized object
            List<Xade> xadesListForSerial = new List<Xade>();
            for (int i = 0; i < Xades.Length; ++i)
            {
                xadesListForSerial.Add(Xades[i]);
            }

            // serialized value
            string serialXade = XadeDAL.ToJSON(xadesListForSerial);
            // The whole remaining list is rewritten to dpXDE.json, replacing the previous
            // contents; an empty list still produces a file.
            DependencyService.Get<IFileUtility>().WriteText("dpXDE.json", serialXade);


            Settings.Xades = Xades;

            // if items is 0, show add page
            if (Xades.Length == 0)
            {
                // With no tests left the page switches straight into add mode, hiding the list and
                // disabling New and Remove.
                btnAddTest_Clicked(null, null);
            }

        }

        public void btnAdd_Clicked(object sender, System.EventArgs e)
        {
            listData.IsVisible = false;

            Settings.IsAspirationActive = true;

            try
            {
                // Serileştirilecek veri
                List<Xade> list_xades = new List<Xade>();
                if (this.Xades != null)
                {
                    for (int i = 0; i < Xades.Length; ++i)
                    {
                        list_xades.Add(Xades[i]);
                    }

                }

                // Adding item here
                Xade newXade = createXadeFromCellValues();
                list_xades.Add(newXade);

                // Yeni Xade'i metodu ata xde.json dosyasına yaz
                Settings.selectedTestIndex = cbTestBuilder.SelectedIndex;
                // selectedTestIndex is taken from the picker before saving, so it still points at
                // the test that was selected, not at the newly appended one.
                XadeDAL.saveSelectedTest(newXade);

                // Seirlizeable data
                string serialXade = XadeDAL.ToJSON(list_xades);

                // writing on **xde.json on file system
                DependencyService.Get<IFileUtility>().WriteText("dpXDE.json", serialXade);

                // Add and check for aspirationInvoked field
                bool showPop = false;
                foreach (Xade xade in list_xades)
                {
                    // A single step with aspiration set in any saved test is enough to raise the
                    // alert; the loop stops at the first match.
                    if (xade.testData.Find(x => x.aspiration == true) != null && showPop == false)
                    {
                        showPop = true;
                        break;
                    }
                }

                if (showPop)
                {
                    DisplayAlert("Aspiration", "Check the Aspiration Amount at the startting point of Measurement", "OK");
                }



                // The in-memory array is rebuilt from the same list that was just serialized, so
                // memory and the file hold the same tests in the same order.
                Xades = new Xade[list_xades.Count];
                for (int i = 0; i < list_xades.Count; ++i)
                {
                    Xades[i] = list_xades[i];

                    // abr ==> |Rpm/Temp/TimeRamp|  ===> ramp (test item grup)
                    // abr ==> |Rpm/Temp/SaveData|  ===> limit (test item grup)
                    Settings.XadeFlaggedPointsList.Add(rampLowLimitQueue);

                    currentLimit = 0;
                    // currentValue accumulates the step counts of all tests, so with tests of 2
                    // and 3 steps it ends 5 higher than it started.
                    currentValue = (currentValue + Xades[i].testData.Count);

                }

                // refresh DATA on view
                loadTestBuilder();
            }
            catch (Exception ex)
            {
                Toasts.Forms.Plugin.Abstractions.ToastNotificatorImplementation
                      .Current.Notify(Toasts.Forms.Plugin.Abstractions.ToastNotificationType.Error,
                      "Error Message !", ex.Message, new TimeSpan(5));
            }

            listData.ItemsSource = arrTestNames;
            listData.IsVisible = true;

            cbTestBuilder.IsVisible = false;
            btnRemoveTest.IsEnabled = true;
            btnAddTest.IsEnabled = true;
            ButtonStackLayout.IsVisible = true;

            cleanCellTextsForNewTest();
        }

        private void cleanCellTextsForNewTest()
        {
            entryRPM.Text = "";
            entryTemp.Text = "";
            entryTimeRamp.Text = "";
            entrySaveData.Text = "";
        }

        private Xade createXadeFromCellValues()
        {
            string strUser = Settings.BrabetoName == null ? "BRABETO_USER" : Settings.BrabetoName;
            Xade curXade = new Xade(Guid.NewGuid().ToString("N"), true, strUser) { reference = referencePoints };

            string testCode = "";
            try
            {
                // curXade.xdeID is used as the picker index; if that lookup throws, the first
                // item's test code is taken instead, so an empty picker throws again here and the
                // error surfaces in btnAdd_Clicked's toast.
                testCode = cbTestBuilder.Items[curXade.xdeID];
            }
            catch (Exception)
            {
                testCode = cbTestBuilder.Items[0];
            }

            CommonUtil.setTestCodes(testCode);

            var newTestDataObject = new Xade.TestData();
            // int.Parse throws on empty or non-numeric text, which aborts the whole add inside
            // btnAdd_Clicked's try block before anything is written to dpXDE.json.
            newTestDataObject.rpm = int.Parse(entryRPM.Text);
            // Temperature is parsed with the app's culture from CommonUtil, so the decimal
            // separator follows that culture rather than the device default.
            newTestDataObject.temp = (float)Convert.ToDouble(entryTemp.Text, CommonUtil.cultureInfo());
            newTestDataObject.timeRamp = int.Parse(entryTimeRamp.Text);
            newTestDataObject.saveData = int.Parse(entrySaveData.Text);
            // btnAdd_Clicked sets IsAspirationActive to true before calling this method, so every
            // step created through Add carries the aspiration flag.
            newTestDataObject.aspiration = Settings.IsAspirationActive;

            curXade.testData.Add(newTestDataObject);

            return curXade;
        }

        public void btnRun_Clicked(object sender, EventArgs e)
        {
            ToolbarItem aspirate = new ToolbarItem()
            {
                Name = "Aspirate",
                Command = new Command(aspirateAction),
                Order = ToolbarItemOrder.Primary
            };
            this.ToolbarItems.Add(aspirate);


            ToolbarItem next = new ToolbarItem()
            {
                Name = "Next",
                Command = new Command(nextAction),
                Order = ToolbarItemOrder.Primary
            };
            this.ToolbarItems.Add(next);

            ToolbarItem abort = new ToolbarItem()
            {
                Name = "Abort",
                Command = new Command(abortAction),
                Order = ToolbarItemOrder.Primary
            };
            this.ToolbarItems.Add(abort);

            // The Aspirate, Next and Abort toolbar items are added to this page before the run
            // page is pushed, and each click adds another set.
            this.Navigation.PushAsync(new OnRunPage(), false);
        }

        public void btnPause_Clicked(object sender, EventArgs e)
        {

        }

        private void ContentPage_Disappearing(object sender, EventArgs e)
        {
            // References held for the menu and number pad are dropped when the page leaves the
            // screen.
            numerical_keyboard_test.sl = null;
            menu = null;
        }
        #endregion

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

            Content = rootLayout;
        }

        private Label CreateColumnLabel(string text, TextAlignment alignment, Thickness margin, string alldocubeWidth)
        {
            var label = new Label { Text = text };
            // The width argument is the only per-size value the callers vary; the other sizes are
            // shared by every column label.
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
        /// Builds an OnScreenSize markup extension in code and evaluates it against the target
        /// property, mirroring how XAML would apply it; the result is cast to double, so each size
        /// must name a numeric or named size that converts to one.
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

            var serviceProvider = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            // The value target carries the element and this page, so the extension resolves
            // against the property being set and the page's name scope.
            serviceProvider.Add(typeof(IProvideValueTarget),
                new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] { target, this }, property, Xamarin.Forms.Internals.NameScope.GetNameScope(this)));

            return (double)((IMarkupExtension)screenSize).ProvideValue(serviceProvider);
        }
        #endregion
    }

}
