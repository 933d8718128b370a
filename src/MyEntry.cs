using Xamarin.Forms;

namespace Phoneword
{
    /// <summary>
    /// The app's text entry; Xamarin.Forms' Entry already carries everything the pages set on it,
    /// ReturnType included.
    /// </summary>
    public class MyEntry : Entry
    {
    }
}
