using System;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Phoneword
{
    /// <summary>
    /// Markup extension that picks one of seven sizes by the screen's size class and converts the
    /// text to the type of the property it sets (double for sizes, Thickness for margins). Font
    /// sizes also take named sizes such as "Small" or "Title".
    /// </summary>
    public class OnScreenSize : IMarkupExtension
    {
        public string DefaultSize { get; set; }
        public string ExtraSmall { get; set; }
        public string Small { get; set; }
        public string Medium { get; set; }
        public string Large { get; set; }
        public string Alldocube { get; set; }
        public string ExtraLarge { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            Type type = typeof(double);
            if (target?.TargetProperty is BindableProperty bindableProperty)
            {
                type = bindableProperty.ReturnType;
            }
            else if (target?.TargetProperty is PropertyInfo propertyInfo)
            {
                type = propertyInfo.PropertyType;
            }
            return ConvertSize(SizeForScreen(), type, target?.TargetObject);
        }

        /// <summary>
        /// Size classes by the longer side of the screen in scaled units: below 640 ExtraSmall,
        /// below 800 Small, below 1024 Medium, below 1280 Large, below 1440 Alldocube (the
        /// 1280 x 800 tablets), from 1440 on ExtraLarge. An unknown screen size gives DefaultSize,
        /// and so does a class left empty.
        /// </summary>
        string SizeForScreen()
        {
            Size screen = Device.Info.ScaledScreenSize;
            double longSide = Math.Max(screen.Width, screen.Height);
            string size;
            if (longSide <= 0)
                size = DefaultSize;
            else if (longSide < 640)
                size = ExtraSmall;
            else if (longSide < 800)
                size = Small;
            else if (longSide < 1024)
                size = Medium;
            else if (longSide < 1280)
                size = Large;
            else if (longSide < 1440)
                size = Alldocube;
            else
                size = ExtraLarge;
            return string.IsNullOrEmpty(size) ? DefaultSize : size;
        }

        static object ConvertSize(string size, Type type, object targetObject)
        {
            if (type == typeof(double))
            {
                if (double.TryParse(size, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    return value;
                // A named size ("Small", "Medium", "Large", "Title", "Body", ...) as the platform
                // sizes it for this kind of element.
                NamedSize namedSize = (NamedSize)Enum.Parse(typeof(NamedSize), size, true);
                return Device.GetNamedSize(namedSize, targetObject?.GetType() ?? typeof(Label));
            }
            // Thickness, GridLength and the like convert with their own Xamarin.Forms converter.
            Xamarin.Forms.TypeConverterAttribute converter = type.GetTypeInfo().GetCustomAttribute<Xamarin.Forms.TypeConverterAttribute>();
            if (converter != null)
            {
                Type converterType = Type.GetType(converter.ConverterTypeName);
                return ((TypeConverter)Activator.CreateInstance(converterType)).ConvertFromInvariantString(size);
            }
            return Convert.ChangeType(size, type, CultureInfo.InvariantCulture);
        }
    }
}
