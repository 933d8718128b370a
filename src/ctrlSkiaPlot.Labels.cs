using SkiaSharp;
using Xamarin.Forms;
using Extensions = SkiaSharp.Views.Forms.Extensions;

namespace Phoneword
{
    /// <summary>
    /// Result captions on the plot (HydraulicsResult puts its yield point, flow index and loss
    /// texts there): each non-empty line of each caption is a line at the top right of the plot window.
    /// </summary>
    public partial class ctrlSkiaPlot
    {
        string labelYP = string.Empty;

        string labelMPLN = string.Empty;

        string labelMPLN1 = string.Empty;

        public void AddLabelYP(string Label)
        {
            labelYP = Label;
            UpdatePlot();
        }

        public void AddLabelMPLN(string Label)
        {
            labelMPLN = Label;
            UpdatePlot();
        }

        public void AddLabelMPLN1(string Label)
        {
            labelMPLN1 = Label;
            UpdatePlot();
        }

        void DrawLabels(SKCanvas canvas, SKImageInfo info)
        {
            textPaint.Color = Extensions.ToSKColor(Color.FromRgb(100, 100, 100));
            textPaint.TextSize = 20;
            textPaint.TextAlign = SKTextAlign.Right;
            double startTextY = plotTop + textPaint.TextSize + 10;
            foreach (string label in string.Join("\n", labelYP, labelMPLN, labelMPLN1).Split('\n'))
            {
                if (!string.IsNullOrEmpty(label))
                {
                    canvas.DrawText(label, (float)(info.Width - rightGap - 20), (float)startTextY, textPaint);
                    startTextY = startTextY + textPaint.TextSize + 2;
                }
            }
        }
    }
}
