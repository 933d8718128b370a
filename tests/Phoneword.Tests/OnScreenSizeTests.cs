/*
 * Tests the OnScreenSize markup extension by swapping Device.Info for a Screen of a chosen size,
 * so that each size class can be reached on any machine. One test reads the font size of
 * InterfaceStatus's label. The other calls ProvideValue directly with a target object and
 * property, and checks that the chosen text is converted to that property's type.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using Xunit;

namespace Phoneword.Tests
{
    public class OnScreenSizeTests
    {
        /// <summary>
        /// Pixel and scaled sizes are equal and the scaling factor is 1, so only the given width
        /// and height decide the size class.
        /// </summary>
        class Screen : DeviceInfo
        {
            readonly Size size;

            public Screen(double width, double height)
            {
                size = new Size(width, height);
            }

            public override Size PixelScreenSize => size;
            public override Size ScaledScreenSize => size;
            public override double ScalingFactor => 1;
        }

        public OnScreenSizeTests()
        {
            // InterfaceStatus reads the stored device model.
            TestPlatform.NewApplication();
        }

        /// <summary>
        /// Runs the action with Device.Info reporting a screen of the given scaled size.
        /// </summary>
        static T OnScreen<T>(double width, double height, Func<T> action)
        {
            // The swap and the action run on the main thread; the finally restores the platform's
            // info even if the action throws.
            return Host.Platform.Run(() =>
            {
                DeviceInfo platformInfo = Device.Info;
                Device.Info = new Screen(width, height);
                try
                {
                    return action();
                }
                finally
                {
                    Device.Info = platformInfo;
                }
            });
        }

        /// <summary>
        /// InterfaceStatus is built inside OnScreen, so its XAML reads the swapped Device.Info
        /// while it loads.
        /// </summary>
        static double StatusFontSize()
        {
            // InterfaceStatus.xaml: DefaultSize=12, ExtraSmall=Small, ..., Alldocube=Medium
            return ((Label)new InterfaceStatus().Content).FontSize;
        }

        [Fact]
        public void StatusLineFontSize_FollowsTheScreensSizeClass()
        {
            // A 480×320 screen gives the Small named size, and 1280×800 gives Medium. A 0×0 screen
            // matches no class and falls back to DefaultSize 12.
            Assert.Equal(Host.Platform.Run(() => Device.GetNamedSize(NamedSize.Small, typeof(Label))), OnScreen(480, 320, StatusFontSize));
            Assert.Equal(Host.Platform.Run(() => Device.GetNamedSize(NamedSize.Medium, typeof(Label))), OnScreen(1280, 800, StatusFontSize));
            Assert.Equal(12, OnScreen(0, 0, StatusFontSize));
        }

        [Fact]
        public void SizeText_IsConvertedToTheTargetPropertysType()
        {
            // As RheologySetup.xaml sets a switch's margin and TestBuilder an entry's width.
            OnScreenSize margin = new OnScreenSize { DefaultSize = "5,0,0,0", Large = "10,0,0,0", Alldocube = "30,0,0,0" };
            OnScreenSize width = new OnScreenSize { DefaultSize = "20", Large = "50", Alldocube = "80" };

            // At 1280×800 the Alldocube text "30,0,0,0" becomes a Thickness. At 1024×768 the Large
            // text "50" becomes the double 50.
            Assert.Equal(new Thickness(30, 0, 0, 0), OnScreen(1280, 800, () => Provide(margin, new Switch(), View.MarginProperty)));
            Assert.Equal(50.0, OnScreen(1024, 768, () => Provide(width, new MyEntry(), VisualElement.WidthRequestProperty)));
        }

        static object Provide(OnScreenSize size, BindableObject target, BindableProperty property)
        {
            // The service provider supplies the target object and property, from which the
            // extension learns the type to convert its text to.
            XamlServiceProvider serviceProvider = new XamlServiceProvider();
            serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { target }, property, null));
            return ((IMarkupExtension)size).ProvideValue(serviceProvider);
        }
    }
}
