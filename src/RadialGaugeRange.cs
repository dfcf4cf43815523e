using System;

namespace System.Windows.Forms.DataVisualization.Gauges
{
    /// <summary>
    /// The range type that ValueInRangeChangedEventArgs carries; no gauge of this library reads
    /// any member of it.
    /// </summary>
    public class RadialGaugeRange
    {
    }
}
