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
            // The label text is one string joined with "/n", which is two literal characters and
            // not a newline escape, so it renders on a single line.
            ctrlSkiaPlot.AddLabelMPLN1("Total Loss = " +"/nAnnulus Loss = " + "/nECD at Casing Shoe =" + "/nBit Nozzle Loss = " +"/nPipe Loss = " + "/nECD At TD = ");
        }

    }
}
