/*
 * Carries a radial gauge range, a value and an in-range flag to event handlers; the constructor
 * sets all three and private setters keep them fixed afterwards.
 */
using System;

namespace System.Windows.Forms.DataVisualization.Gauges
{
    public class ValueInRangeChangedEventArgs : EventArgs
    {
        public RadialGaugeRange Range
        {
            get;
            private set;
        }
        public float Value
        {
            get;
            private set;
        }
        public bool InRange
        {
            get;
            private set;
        }
        public ValueInRangeChangedEventArgs(RadialGaugeRange range, float value, bool inRange)
        {
            this.Range = range;
            this.Value = value;
            this.InRange = inRange;
        }
    }
}
