/*
 * Prints a gauge on a page: each page renders the gauge to a bitmap and draws it centred on the
 * page, and Preview shows this document in a modal print preview dialog.
 */
using System;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Gauges
{
    public class PrintGauges : System.Drawing.Printing.PrintDocument
    {
        private GaugeBase owner;

        public PrintGauges(GaugeBase owner)
        {
            this.owner = owner;
        }

        protected override void OnPrintPage(System.Drawing.Printing.PrintPageEventArgs e)
        {
            base.OnPrintPage(e);

            // Centres by offsetting half the gauge size from half the page size: an 850-wide page
            // and a 150-wide gauge give x = 350.
            int x = Convert.ToInt32(e.PageBounds.Width / 2.0d - owner.Width / 2.0d);
            int y = Convert.ToInt32(e.PageBounds.Height / 2.0d - owner.Height / 2.0d);
            using (Bitmap bitmap = owner.GetBitmap())
                e.Graphics.DrawImage(bitmap, new Point(x, y));
        }

        public void Preview()
        {
            using (PrintPreviewDialog dialog = new PrintPreviewDialog() { Document = this, FormBorderStyle = Windows.Forms.FormBorderStyle.Fixed3D })
                dialog.ShowDialog();
        }

    }
}
