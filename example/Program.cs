/*
 * Builds a linear gauge at 65 with a green band from 0 to 60, a red band from 80 to 100 and a blue
 * label, then runs it as the only control of a form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Gauges;

namespace Example
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            LinearGauge gauge = new LinearGauge() { Value = 65, PointerBulb = true };
            gauge.GaugeRanges.Add(new LinearGaugeRange(Color.Green, 0, 60));
            gauge.GaugeRanges.Add(new LinearGaugeRange(Color.Red, 80, 100));
            gauge.GaugeLabels.Add(new GaugeLabel() { Text = "Pressure", Color = Color.Blue, Position = new Point(45, 5) });

            // The form's client area takes the gauge's size, so the gauge fills it exactly.
            Form form = new Form() { Text = "Linear gauge", ClientSize = gauge.Size };
            form.Controls.Add(gauge);
            Application.Run(form);
        }
    }
}
