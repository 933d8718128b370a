/*
 * Extends the Xamarin.Forms WebView with two bindable properties: a string Uri defaulting to null
 * and a bool IsPDF defaulting to false. The wrapper properties go through GetValue and SetValue,
 * so bindings, styles and code all read and write the same stored value.
 */
using Xamarin.Forms;

namespace Phoneword.Models
{
    public class PDFView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
           propertyName: "Uri",
           returnType: typeof(string),
           declaringType: typeof(PDFView),
           defaultValue: default(string));

        public static readonly BindableProperty IsPDFProperty = BindableProperty.Create(
          propertyName: "IsPDF",
          returnType: typeof(bool),
          declaringType: typeof(PDFView),
          defaultValue: default(bool));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public bool IsPDF
        {
            get { return (bool)GetValue(IsPDFProperty); }
            set { SetValue(IsPDFProperty, value); }
        }
    }
}
