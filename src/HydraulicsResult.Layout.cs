/*
 * Builds the hydraulics results page entirely in code: a header with a title, status control and
 * image buttons, then two six-column tables of rheology and pressure-loss values, then a framed
 * plot control. Value labels bind their Text to a named property with a format string.
 * setHydRptParms points those bindings at a HydParms object, while setHydValues writes formatted
 * text straight from an MDLossRateParmsRequest. Font sizes and the plot height come from the
 * OnScreenSize markup extension, called from code through ScreenSize. InitializeComponent must run
 * before either setter, because it creates the labels the setters use.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using EngineeringTools.Models;
using EngineeringTools.Models.HydraulicsModel;
using System.Security.Cryptography.X509Certificates;
using Phoneword.Effects;

namespace Phoneword
{
    public partial class HydraulicsResult : ContentPage
    {
        private ImageButton imgPrevious;
        private ImageButton imgNext;
        private ImageButton imgHelp;
        private ImageButton imgLogo;
        /// <summary>
        /// Created in InitializeComponent and null before it, so both setters depend on that call
        /// having run.
        /// </summary>
        private Label lblPV;
        private Label lblYP;
        private Label lblLSYP;
        private Label lblMPLN;
        private Label lblMPLK;
        private Label lblMPLTY;
        private Label txtTotalLoss;
        private Label txtAnnLoss;
        private Label txtECDCsg;
        private Label txtBitLoss;
        private Label txtPipeLoss;
        private Label txtECDTD;
        private ctrlSkiaPlot ctrlSkiaPlot;

        /// <summary>
        /// Resources is assigned first because CreateValueLabel reads "SmallCornerRadius" from it
        /// while building the labels. The stored values are boxed ints, which matches the (int)
        /// unboxing there.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "SmallCornerRadius", 3 },
                { "MediumCornerRadius", 8 },
                { "LargeCornerRadius", 16 }
            };

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = Color.FromHex("#002233");
            NavigationPage.SetHasNavigationBar(this, false);
            Appearing += ContentPage_Appearing;
            Disappearing += ContentPage_Disappearing;

            Color panelColor = Color.FromHex("#222222");
            Color valueColor = Color.FromHex("#4C8DFF");

            // Header with title, status and navigation buttons
            var titleLabel = new Label
            {
                Text = "ZALVIZO Smart Vis",
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            titleLabel.FontSize = ScreenSize(titleLabel, Label.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Title", "Title");

            imgPrevious = CreateNavButton("leftArrow.png");
            imgPrevious.Clicked += imgPrevious_Clicked;
            imgNext = CreateNavButton("rightArrow.png");
            imgNext.Clicked += imgNext_Clicked;
            imgHelp = CreateNavButton("help.png");
            imgHelp.Clicked += imgHelp_Clicked;
            imgLogo = new ImageButton
            {
                WidthRequest = 48,
                HeightRequest = 32,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = "logo_lanrera_transparent.png"
            };
            imgLogo.Clicked += imgLogo_Clicked;

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 40,
                Margin = new Thickness(0, 0, 0, 20),
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Children = { titleLabel, new InterfaceStatus() }
                    },
                    imgPrevious,
                    imgNext,
                    imgHelp,
                    imgLogo
                }
            };

            var pageTitle = new Label
            {
                Text = "Hydraulics Analysis",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };
            pageTitle.FontSize = ScreenSize(pageTitle, Label.FontSizeProperty, "12", "Small", "Small", "Medium", "Medium", "Large", "Large");

            // Rheology data
            var rheologyTitle = new Label
            {
                Text = "Rheology Data",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };

            lblPV = CreateValueLabel("PV", "{0:F0}", Color.White, valueColor);
            lblPV.Padding = new Thickness(0, 0, 2, 0);
            lblPV.VerticalTextAlignment = TextAlignment.Center;
            lblYP = CreateValueLabel("YP", "{0:F0}", Color.White, valueColor);
            lblYP.Padding = new Thickness(0, 0, 2, 0);
            lblYP.VerticalOptions = LayoutOptions.Center;
            lblLSYP = CreateValueLabel("LSYP", "{0:F0}", Color.White, valueColor);
            lblLSYP.Padding = new Thickness(0, 0, 2, 0);
            lblMPLN = CreateValueLabel("MPLN", "{0:F3}", Color.White, valueColor);
            lblMPLN.Padding = new Thickness(0, 0, 2, 0);
            lblMPLK = CreateValueLabel("MPLK", "{0:F3}", Color.White, valueColor);
            lblMPLK.Padding = new Thickness(0, 0, 2, 0);
            lblMPLTY = CreateValueLabel("MPLTy", "{0:F1}", Color.White, valueColor);
            lblMPLTY.Padding = new Thickness(0, 0, 2, 0);

            var rheologyGrid = CreateTable();
            rheologyGrid.Children.Add(CreateCell(0, 10,
                CreateCaption("PV", "Large", new Thickness(0)),
                CreateCaption("YP", "Large", new Thickness(0)),
                CreateCaption("LSYP", "Large", new Thickness(0))));
            rheologyGrid.Children.Add(CreateCell(1, 10, lblPV, lblYP, lblLSYP));
            rheologyGrid.Children.Add(CreateCell(3, 10,
                CreateCaption("MPLN", "Large", new Thickness(0)),
                CreateCaption("MPLK", "Large", new Thickness(0)),
                CreateCaption("MPLTy", "Large", new Thickness(0))));
            rheologyGrid.Children.Add(CreateCell(4, 10, lblMPLN, lblMPLK, lblMPLTY));

            // Pressure loss data
            var pressureTitle = new Label
            {
                Text = "Pressure Loss Data",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                Margin = new Thickness(0, 10, 0, 0)
            };

            txtTotalLoss = CreateValueLabel("TotalLoss", "{0:F0}", Color.Black, Color.LimeGreen);
            txtTotalLoss.Margin = new Thickness(0, 5, 0, 0);
            txtAnnLoss = CreateValueLabel("AnnLoss", "{0:F0}", Color.Black, Color.LimeGreen);
            txtAnnLoss.Margin = new Thickness(0, 10, 0, 0);
            txtECDCsg = CreateValueLabel("ECDCsg", "{0:F2}", Color.Black, Color.LimeGreen);
            txtECDCsg.Margin = new Thickness(0, 10, 0, 0);
            txtBitLoss = CreateValueLabel("BitLoss", "{0:F0}", Color.Black, Color.LimeGreen);
            txtBitLoss.Margin = new Thickness(0, 5, 0, 0);
            txtPipeLoss = CreateValueLabel("PipeLoss", "{0:F0}", Color.Black, Color.LimeGreen);
            txtPipeLoss.Margin = new Thickness(0, 10, 0, 0);
            txtECDTD = CreateValueLabel("ECDTD", "{0:F2}", Color.Black, Color.LimeGreen);
            txtECDTD.Margin = new Thickness(0, 10, 0, 0);

            var pressureGrid = CreateTable();
            pressureGrid.Children.Add(CreateCell(0, 6,
                CreateCaption("Total Loss (psi)", "Medium", new Thickness(0, 5, 0, 0)),
                CreateCaption("Ann Loss (psi)", "Medium", new Thickness(0, 10, 0, 0)),
                CreateCaption("ECD Shoe (lb/gal)", "Medium", new Thickness(0, 10, 0, 0))));
            pressureGrid.Children.Add(CreateCell(1, 6, txtTotalLoss, txtAnnLoss, txtECDCsg));
            pressureGrid.Children.Add(CreateCell(3, 6,
                CreateCaption("Bit Loss (psi)", "Medium", new Thickness(0, 5, 0, 0)),
                CreateCaption("Pipe Loss (psi)", "Medium", new Thickness(0, 10, 0, 0)),
                CreateCaption("ECD TD (lb/gal)", "Medium", new Thickness(0, 10, 0, 0))));
            pressureGrid.Children.Add(CreateCell(4, 6, txtBitLoss, txtPipeLoss, txtECDTD));

            // Plot area
            ctrlSkiaPlot = new ctrlSkiaPlot { BackgroundColor = panelColor };
            var plotFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#002233"),
                Padding = 5,
                Margin = 5,
                CornerRadius = 5,
                Content = ctrlSkiaPlot
            };
            plotFrame.HeightRequest = ScreenSize(plotFrame, VisualElement.HeightRequestProperty, "20", "100", "150", "250", "250", "460", "580");

            var body = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { rheologyTitle, rheologyGrid, pressureTitle, pressureGrid, plotFrame }
            };

            Content = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                Children =
                {
                    CreatePanel(header, panelColor, new Thickness(0)),
                    CreatePanel(pageTitle, panelColor, new Thickness(2, 0, 2, 0)),
                    CreatePanel(body, panelColor, new Thickness(0))
                }
            };
        }

        /// <summary>
        /// Each nav button uses EndAndExpand, so the buttons share the header's leftover width
        /// instead of packing next to the title.
        /// </summary>
        private static ImageButton CreateNavButton(string source)
        {
            return new ImageButton
            {
                WidthRequest = 25,
                HeightRequest = 25,
                CornerRadius = 12,
                Margin = new Thickness(0, 7, 0, 8),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.White,
                Source = source
            };
        }

        private static Frame CreatePanel(View content, Color backgroundColor, Thickness margin)
        {
            return new Frame
            {
                BackgroundColor = backgroundColor,
                Padding = 5,
                Margin = margin,
                CornerRadius = 0,
                Content = content
            };
        }

        /// <summary>
        /// The widths 35:15:1 repeat twice, giving 102 star units in total. A caption column gets
        /// 35/102 (about 34%) of the width, a value column 15/102 (about 15%), and a spacer 1/102.
        /// Callers fill only columns 0, 1, 3 and 4.
        /// </summary>
        private static Grid CreateTable()
        {
            return new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
        }

        /// <summary>
        /// Stacks the views vertically inside a single-cell Grid placed at the given column. No row
        /// is set, so every cell shares row 0 of the table. Rheology cells use a spacing of 10 and
        /// pressure cells 6.
        /// </summary>
        private static Grid CreateCell(int column, double spacing, params View[] views)
        {
            var stack = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = spacing };
            foreach (var view in views)
            {
                stack.Children.Add(view);
            }

            var cell = new Grid();
            cell.Children.Add(stack);
            Grid.SetColumn(cell, column);
            return cell;
        }

        /// <summary>
        /// Uses the "Small" size for every screen class except the two largest, which take
        /// largeSize.
        /// </summary>
        private Label CreateCaption(string text, string largeSize, Thickness margin)
        {
            var label = new Label
            {
                Text = text,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = margin
            };
            label.FontSize = ScreenSize(label, Label.FontSizeProperty, "12", "Small", "Small", "Small", "Small", largeSize, largeSize);
            return label;
        }

        /// <summary>
        /// path is resolved against the label's BindingContext, which stays unset until
        /// setHydRptParms. The format applies when the binding updates, so "{0:F3}" shows 0.5 as
        /// "0.500". The corner radius is passed to RoundCornersEffect through its attached
        /// property.
        /// </summary>
        private Label CreateValueLabel(string path, string format, Color textColor, Color backgroundColor)
        {
            var label = new Label
            {
                TextColor = textColor,
                BackgroundColor = backgroundColor,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End
            };
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
            label.FontSize = ScreenSize(label, Label.FontSizeProperty, "12", "Small", "Small", "Small", "Small", "Large", "Large");
            label.SetValue(RoundCornersEffect.CornerRadiusProperty, (int)Resources["SmallCornerRadius"]);
            return label;
        }

        /// <summary>
        /// Arguments map in order to default, extra-small, small, medium, large, Alldocube and
        /// extra-large. ProvideValue receives a provider that names the target object and property.
        /// Its result is unboxed to double, so it must return a boxed double.
        /// </summary>
        private static double ScreenSize(BindableObject target, BindableProperty property, string defaultSize, string extraSmall, string small, string medium, string large, string alldocube, string extraLarge)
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
            return (double)((IMarkupExtension)size).ProvideValue(new ValueTargetProvider(target, property));
        }

        private class ValueTargetProvider : IServiceProvider, IProvideValueTarget
        {
            public ValueTargetProvider(object targetObject, object targetProperty)
            {
                TargetObject = targetObject;
                TargetProperty = targetProperty;
            }

            public object TargetObject { get; }

            public object TargetProperty { get; }

            public object GetService(Type serviceType)
            {
                // Only IProvideValueTarget requests are answered; every other service type gets
                // null.
                return serviceType == typeof(IProvideValueTarget) ? this : null;
            }
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {

            base.OnDisappearing();
        }

        /// <summary>
        /// The same object is given to each of the twelve bound labels one by one, rather than to
        /// the page. Other elements on the page therefore keep their own context.
        /// </summary>
        public void setHydRptParms(HydParms parms)
        {
            lblPV.BindingContext = parms;
            lblYP.BindingContext = parms;
            lblLSYP.BindingContext = parms;
            lblMPLN.BindingContext = parms;
            lblMPLK.BindingContext = parms;
            lblMPLTY.BindingContext = parms;
            txtTotalLoss.BindingContext = parms;
            txtAnnLoss.BindingContext = parms;
            txtECDCsg.BindingContext = parms;
            txtBitLoss.BindingContext = parms;
            txtPipeLoss.BindingContext = parms;
            txtECDTD.BindingContext = parms;
        }

        public void setHydCurveValues(List<MDLossRateParmsRequest> request)
        {
        }


        /// <summary>
        /// Sets text directly with formats that differ from the bindings, for example "{0:0.0}"
        /// where the binding uses F0. Total loss is the sum of annulus, bit and pipe losses: 120.4
        /// + 300.2 + 50.0 gives "470.6".
        /// </summary>
        public void setHydValues(MDLossRateParmsRequest request)
        {


            txtTotalLoss.Text = (string.Format("{0:0.0}", request.PressureLossAnn + request.PressureLossBit + request.PressureLossPipe));
            lblPV.Text = (string.Format("{0:0.0}", request.PV));
            lblYP.Text = (string.Format("{0:0.0}", request.YP));
            lblLSYP.Text = (string.Format("{0:0.0}", request.LSYP));
            lblMPLN.Text = (string.Format("{0:0.000}", request.MPLN));
            lblMPLK.Text = (string.Format("{0:0.000}", request.MPLK));
            lblMPLTY.Text = (string.Format("{0:0.0}", request.MPLTy));

            // Reapplies the same black-on-lime colours the labels were created with.
            txtTotalLoss.BackgroundColor = Color.LimeGreen;
            txtTotalLoss.TextColor = Color.Black;
            txtAnnLoss.Text = (string.Format("{0:0.0}", request.PressureLossAnn));
            txtAnnLoss.BackgroundColor = Color.LimeGreen;
            txtAnnLoss.TextColor = Color.Black;

            txtECDCsg.Text = (string.Format("{0:0.00}", request.ECD));
            txtECDCsg.BackgroundColor = Color.LimeGreen;
            txtECDCsg.TextColor = Color.Black;


            txtBitLoss.Text = (string.Format("{0:0.0}", request.PressureLossBit));
            txtPipeLoss.Text = (string.Format("{0:0.0}", request.PressureLossPipe));
            txtECDTD.Text = (string.Format("{0:0.00}", request.ECD));
            txtECDTD.TextColor = Color.Black;
            txtECDTD.BackgroundColor = Color.LimeGreen;
        }
    }
}
