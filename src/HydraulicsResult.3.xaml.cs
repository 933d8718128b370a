using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Phoneword
{
    public partial class HydraulicsResult : ContentPage
    {
        public HydraulicsResult()
        {
            InitializeComponent();

            ctrlSkiaPlot.AddLabelYP("");
            ctrlSkiaPlot.AddLabelMPLN("");
            // The label text is one string, its captions separated by newlines.
            ctrlSkiaPlot.AddLabelMPLN1("Total Loss = " +"\nAnnulus Loss = " + "\nECD at Casing Shoe =" + "\nBit Nozzle Loss = " +"\nPipe Loss = " + "\nECD At TD = ");
        }

    }
}
