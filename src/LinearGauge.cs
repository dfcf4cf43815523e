/*
 * Draws a linear gauge control: a thin bar, major and minor ticks with numbers on one or both
 * sides, a filled pointer from the bar's start to Value, optional colored ranges on the bar,
 * free-placed text labels and an optional round bulb at the pointer's base. Each paint rebuilds
 * the bar rectangle from the control size and orientation, then derives every tick, pointer and
 * range position from it with MinValue, MaxValue and the major step. Setters store their value and
 * refresh, and the constructor registers properties with the inherited serializer behind Save and
 * Load. Both collections repaint the gauge when an item is removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Xml;

namespace System.Windows.Forms.DataVisualization.Gauges
{
    public class LinearGauge : GaugeBase
    {
        #region Fields

        /// <summary>
        /// Pixel gap kept between the bar and the pointer, and between the bar and the left or
        /// upper ticks once any range exists.
        /// </summary>
        private const int DISTANCE = 5;
        private bool pointerBulb = false;
        /// <summary>
        /// Set to 10 + pointerWidth by each tick pass; right or lower ticks start this far past the
        /// bar so they clear the pointer, which ends at DISTANCE + pointerWidth, leaving a 5-pixel
        /// gap.
        /// </summary>
        private float pointerOffset;
        /// <summary>
        /// The bar in client pixels, rebuilt by CalculateRangeRect on every paint; ticks, numbers,
        /// pointer, ranges and bulb are all placed relative to it.
        /// </summary>
        private System.Drawing.RectangleF range;
        private float pointerWidth = 0;
        private System.Drawing.Color pointerColor;
        private System.Drawing.Color scaleNumbersColor;

        private System.Windows.Forms.Orientation orientation;
        /// <summary>
        /// Chooses which sides get ticks and numbers; in horizontal orientation Left means above
        /// the bar and Right means below it.
        /// </summary>
        private ScalePosition scalePosition;



        #endregion Fields

        #region Properties

        #region Public

        [Description("Orientação da gauge.")]
        public Orientation Orientation
        {
            get
            {
                return orientation;
            }
            set
            {
                // Swaps width and height so a tall vertical gauge becomes a wide horizontal one;
                // each change resizes the control, and assigning the current orientation does
                // nothing.
                if (orientation != value)
                {
                    orientation = value;
                    RecalculateOrientation();
                    Refresh();
                }
            }
        }

        [Description("Posição das linhas.")]
        public ScalePosition ScalePosition
        {
            get { return scalePosition; }
            set
            {
                scalePosition = value;
                Refresh();
            }
        }

        [Description("Cor do ponteiro.")]
        public System.Drawing.Color PointerColor
        {
            get
            {
                return pointerColor;
            }
            set
            {
                pointerColor = value;
                Refresh();
            }
        }

        [Description("Largura do ponteiro.")]
        public float PointerWidth
        {
            get
            {
                return pointerWidth;
            }
            set
            {
                pointerWidth = value;
                Refresh();
            }
        }

        public bool PointerBulb
        {
            get
            {
                return pointerBulb;
            }
            set
            {
                pointerBulb = value;
                Refresh();
            }
        }

        private bool HasRange
        {
            // True as soon as the collection has any item, even one that DrawGaugeRanges skips for
            // lying outside MinValue..MaxValue; when true, left or upper ticks move DISTANCE away
            // from the bar so the colored fill stays visible.
            get { return GaugeRanges != null & GaugeRanges.Count > 0; }
        }

        [Description("Cor da escala.")]
        public System.Drawing.Color ScaleNumbersColor
        {
            get { return scaleNumbersColor; }
            set
            {
                scaleNumbersColor = value;
                Refresh();
            }
        }


        #endregion Public

        #endregion Properties

        #region Methods

        public LinearGauge()
            : base()
        {
            Size = new Size(150, 350);

            // OnPaint calls this again before drawing, so the layout follows the orientation set
            // on the next line rather than the field's value at this point.
            CalculateRangeRect();
            orientation = Orientation.Vertical;
            scalePosition = ScalePosition.Left;
            // A background must exist before its serializer item is built below, since that line
            // calls BackgroundImage.GetType().
            BackgroundImage = new Bitmap(1, 1);
            ScaleLinesMajorColor = Color.Red;
            ScaleLinesMinorColor = Color.Black;
            ScaleLinesInterColor = Color.Green;
            ScaleLinesMajorWidth = 2;
            ScaleLinesMinorWidth = 1;
            ScaleLinesInterWidth = 1;
            ScaleLinesMajorSize = 15;
            ScaleLinesMinorSize = 5;
            ScaleLinesInterSize = 10;
            PointerWidth = 10;
            PointerColor = Color.Red;
            ScaleNumbersColor = Color.Black;
            ScaleLinesMinorNumOf = 3;
            // With the limits set next, 0 to 100 in steps of 10 gives ten major intervals and
            // eleven numbered ticks, each interval split by three minor ticks whose middle one
            // uses the inter style.
            ScaleLinesMajorStepValue = 10;
            MinValue = 0;
            MaxValue = 100;
            Value = 50;

            // Every item below passes the gauge's own type except the BackgroundImage one, which
            // passes the bitmap's runtime type.
            Type type = GetType();
            Serializer.Add(new GaugeSerializerItem(this, "Orientation", type, "Orientation"));
            Serializer.Add(new GaugeSerializerItem(this, "ScalePosition", type, "ScalePosition"));
            Serializer.Add(new GaugeSerializerItem(this, "PointerColor", type, "PointerColor"));

            Serializer.Add(new GaugeSerializerItem(this, "PointerWidth", type, "PointerWidth"));
            Serializer.Add(new GaugeSerializerItem(this, "PointerBulb", type, "PointerBulb"));
            Serializer.Add(new GaugeSerializerItem(this, "GaugeRanges", type, "GaugeRanges"));
            Serializer.Add(new GaugeSerializerItem(this, "GaugeLabels", type, "GaugeLabels"));
            Serializer.Add(new GaugeSerializerItem(this, "ScaleNumbersColor", type, "ScaleNumbersColor"));

            //BASE
            Serializer.Add(new GaugeSerializerItem(this, "Size", type, "Size"));
            Serializer.Add(new GaugeSerializerItem(this, "BackgroundImage", BackgroundImage.GetType(), "BackgroundImage"));
            Serializer.Add(new GaugeSerializerItem(this, "BackgroundImageLayout", type, "BackgroundImageLayout"));
            Serializer.Add(new GaugeSerializerItem(this, "Dock", type, "Dock"));
        }

        /// <summary>
        /// Vertical bar: 10 pixels wide, centred horizontally, with 10% of the height left free
        /// above and below; horizontal bar: 10 pixels tall, centred vertically, with 10% of the
        /// width free on each side. At the default 150 x 350 vertical size this gives (70, 35, 10,
        /// 280); at 350 x 150 horizontal, (35, 70, 280, 10).
        /// </summary>
        private void CalculateRangeRect()
        {
            float x, y, width, height;

            if (orientation == Orientation.Vertical)
            {
                y = Height * 0.1f;
                width = 10;
                x = Width * 0.5f - width * 0.5f;

                height = Height - 2 * y;
            }
            else
            {
                height = 10;
                y = (Height * 0.5f) - height / 2;
                width = Width - 2.0f * (Width * 0.1f);

                x = Width * 0.5f - width * 0.5f;
            }


            range = new System.Drawing.RectangleF(x, y,
                width, height);
        }

        private void RecalculateOrientation()
        {
            // Both sides are read into locals first because assigning Height changes the control
            // before Width is set; 150 x 350 becomes 350 x 150.
            int w = Width;
            int h = Height;
            Height = w;
            Width = h;
        }

        /// <summary>
        /// Paints in layers: ticks and numbers, then the pointer, colored ranges, labels and
        /// finally the bulb, so later layers cover earlier ones where they overlap.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Skips drawing when the scale would divide by zero or loop forever: no span between
            // the limits, or a non-positive major step.
            if (MinValue >= MaxValue || ScaleLinesMajorStepValue <= 0)
                return;

            e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            e.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;



            // ToHighQuality reassigns interpolation and text rendering, so bilinear interpolation
            // and AntiAlias text are what take effect, not the two values set just above.
            ToHighQuality(e.Graphics);

            // Rebuilt here so a resize or orientation change since the last paint is picked up
            // before any position is derived.
            CalculateRangeRect();
            DrawMajorLines(e);
            DrawMinorLines(e);
            DrawPointer(e);

            if (GaugeRanges.Count > 0)
                DrawGaugeRanges(e);

            if (GaugeLabels.Count > 0)
                DrawGaugeLabels(e);

            DrawBulb(e);

            base.OnPaint(e);
        }

        private void DrawGaugeRect(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Steps along the bar once per major value from MinValue, drawing a tick and its number on
        /// each chosen side. The spacing divides the bar length, less one line width, by the number
        /// of major intervals: with the defaults (280 - 2) / (100 / 10) = 27.8 pixels. Vertically
        /// the first tick sits half a line width above the bottom at 314, and the loop runs upward
        /// while the position stays at or above range.Top minus the line width (33), so the
        /// eleventh tick at 36 is drawn with value 100.
        /// </summary>
        private void DrawMajorLines(PaintEventArgs e)
        {
            pointerOffset = 10 + pointerWidth;
            float val = MinValue;
            float limit = range.Top - ScaleLinesMajorWidth;
            float distance = (range.Height - ScaleLinesMajorWidth) / ((MaxValue - MinValue) / ScaleLinesMajorStepValue);

            if (orientation == System.Windows.Forms.Orientation.Vertical)
            {
                for (float i = range.Bottom - ScaleLinesMajorWidth * 0.5f; i >= limit; i -= distance)
                {
                    if (scalePosition == System.Windows.Forms.DataVisualization.Gauges.ScalePosition.Left || scalePosition == System.Windows.Forms.DataVisualization.Gauges.ScalePosition.Both)
                    {
                        // Left side: without ranges the tick starts at the bar's right edge and
                        // reaches ScaleLinesMajorSize leftward across the bar; with ranges it
                        // starts DISTANCE left of the bar and points away from it. The number is
                        // drawn at the tick's outer end.
                        DrawMajorLines(e, new System.Drawing.PointF((HasRange) ? range.X - DISTANCE : (range.X + range.Width), i)
                        , new System.Drawing.PointF((HasRange) ? range.X - ScaleLinesMajorSize - DISTANCE : (range.X + range.Width) - ScaleLinesMajorSize, i));
                        DrawScaleValue(e, new PointF((HasRange) ? range.X - ScaleLinesMajorSize - DISTANCE : (range.X + range.Width) - ScaleLinesMajorSize, i), val, ScalePosition.Left);
                    }

                    if (scalePosition == System.Windows.Forms.DataVisualization.Gauges.ScalePosition.Right || scalePosition == System.Windows.Forms.DataVisualization.Gauges.ScalePosition.Both)
                    {
                        // Right side: ticks start pointerOffset past the bar's right edge, beyond
                        // the pointer, and extend outward by ScaleLinesMajorSize.
                        DrawMajorLines(e, new System.Drawing.PointF((range.X + range.Width + pointerOffset), i)
                            , new System.Drawing.PointF((range.X + ScaleLinesMajorSize + range.Width + pointerOffset), i));
                        DrawScaleValue(e, new PointF((range.X + ScaleLinesMajorSize + range.Width + pointerOffset), i), val, ScalePosition.Right);
                    }

                    //Increase setted value
                    val += ScaleLinesMajorStepValue;
                }
            }
            else
            {
                // The horizontal scale runs left to right from MinValue, starting half a line
                // width inside the bar's left edge and stopping one line width past its right
                // edge; here the Left branch draws above the bar and the Right branch below it,
                // past the pointer.
                limit = range.Right + ScaleLinesMajorWidth;
                distance = (range.Width - ScaleLinesMajorWidth) / ((MaxValue - MinValue) / ScaleLinesMajorStepValue);

                for (float i = range.Left + ScaleLinesMajorWidth * 0.5f; i <= limit; i += distance)
                {
                    if (scalePosition == ScalePosition.Left || scalePosition == ScalePosition.Both)
                    {
                        DrawMajorLines(e, new System.Drawing.PointF(i, (HasRange) ? range.Top - DISTANCE : range.Bottom)
                            , new System.Drawing.PointF(i, (HasRange) ? range.Top - ScaleLinesMajorSize - DISTANCE : range.Bottom - ScaleLinesMajorSize));
                        DrawScaleValue(e, new PointF(i, (HasRange) ? range.Top - ScaleLinesMajorSize : range.Bottom - ScaleLinesMajorSize), val, ScalePosition.Left);
                    }
                    if (scalePosition == ScalePosition.Right || scalePosition == ScalePosition.Both)
                    {
                        DrawMajorLines(e, new System.Drawing.PointF(i, range.Bottom + pointerOffset)
                            , new System.Drawing.PointF(i, range.Bottom + ScaleLinesMajorSize + pointerOffset));
                        DrawScaleValue(e, new PointF(i, range.Bottom + ScaleLinesMajorSize + pointerOffset), val, ScalePosition.Right);
                    }

                    //Increase setted value
                    val += ScaleLinesMajorStepValue;
                }
            }
        }

        /// <summary>
        /// A new pen per tick, disposed right after the line is drawn.
        /// </summary>
        private void DrawMajorLines(PaintEventArgs e, PointF p1, PointF p2)
        {
            using (System.Drawing.Pen pen = new System.Drawing.Pen(ScaleLinesMajorColor, ScaleLinesMajorWidth))
                e.Graphics.DrawLine(pen, p1, p2);
        }

        /// <summary>
        /// Places the number against the outer end of its tick: vertically it is centred on the
        /// tick and either right-aligned 5 pixels to its left or starting 5 pixels to its right;
        /// horizontally it is centred on the tick and set 5 pixels above or below it.
        /// </summary>
        private void DrawScaleValue(PaintEventArgs e, PointF majorPoint, float val, System.Windows.Forms.DataVisualization.Gauges.ScalePosition valuePosition)
        {
            string str = val.ToString();
            SizeF s = e.Graphics.MeasureString(str, this.Font);
            // The using statement covers the whole if/else below, so the brush lives until
            // whichever branch runs has drawn.
            using (SolidBrush brush = new SolidBrush(scaleNumbersColor))
            if (orientation == Orientation.Vertical)
            {
                if (valuePosition == ScalePosition.Left)
                    e.Graphics.DrawString(str, this.Font,
                        brush, majorPoint.X - s.Width - 5, majorPoint.Y - s.Height * 0.5f);
                if (valuePosition == ScalePosition.Right)
                    e.Graphics.DrawString(str, this.Font,
                        brush, majorPoint.X + 5, majorPoint.Y - s.Height * 0.5f);
            }
            else
            {
                if (valuePosition == ScalePosition.Left)
                    e.Graphics.DrawString(str, this.Font,
                        brush, majorPoint.X - s.Width * 0.5f, majorPoint.Y - s.Height - 5);
                if (valuePosition == ScalePosition.Right)
                    e.Graphics.DrawString(str, this.Font,
                        brush, majorPoint.X - s.Width * 0.5f, majorPoint.Y + 5);
            }

        }

        /// <summary>
        /// Fills each major interval with ScaleLinesMinorNumOf ticks spaced at bar length /
        /// intervals / (count + 1). With the defaults 280 / 10 / 4 = 7 pixels, so vertically ticks
        /// fall at 308, 301 and 294, the slot at 287 is left blank as the next major position, and
        /// the pattern repeats until the position reaches 29 or less.
        /// </summary>
        private void DrawMinorLines(PaintEventArgs e)
        {
            pointerOffset = 10 + pointerWidth;
            bool skip = false;
            bool isOdd = ScaleLinesMinorNumOf % 2 != 0;
            bool isInter = false;
            int cnt = 1;
            float distance = range.Height / ((MaxValue - MinValue) / ScaleLinesMajorStepValue) / (ScaleLinesMinorNumOf + 1);

            // Only used without ranges, where minor ticks start at the bar's right edge like the
            // major ones; with ranges the expressions below use range.X - DISTANCE directly.
            float destWidthRight = (HasRange) ? range.X : range.X + range.Width;

            if (orientation == System.Windows.Forms.Orientation.Vertical)
            {
                for (float i = range.Bottom - distance; i > (range.Y - distance + ScaleLinesMinorWidth); i -= distance)
                {
                    // Every (count + 1)th slot falls on a major tick, so it is left blank and the
                    // counter restarts.
                    if (skip)
                    {
                        cnt = 1;
                        skip = false;
                        continue;
                    }
                    if (scalePosition == System.Windows.Forms.DataVisualization.Gauges.ScalePosition.Left || scalePosition == System.Windows.Forms.DataVisualization.Gauges.ScalePosition.Both)
                    {
                        DrawMinorLines(e, new System.Drawing.PointF((HasRange) ? range.X - DISTANCE : (destWidthRight)
                            , i), new System.Drawing.PointF(((HasRange) ? range.X - DISTANCE : (destWidthRight)) - ((isInter) ? ScaleLinesInterSize : ScaleLinesMinorSize), i), isInter);
                    }

                    if (scalePosition == System.Windows.Forms.DataVisualization.Gauges.ScalePosition.Right || scalePosition == System.Windows.Forms.DataVisualization.Gauges.ScalePosition.Both)
                    {
                        DrawMinorLines(e, new System.Drawing.PointF(range.X + range.Width + pointerOffset, i)
                            , new System.Drawing.PointF(range.X + range.Width + ((isInter) ? ScaleLinesInterSize : ScaleLinesMinorSize) + pointerOffset, i), isInter);
                    }

                    // After drawing slot cnt, skip is set when this was the last minor slot, and
                    // isInter is set when the next slot is the middle one, which exists only for
                    // an odd count. With 3 minors, slot 1 sets isInter for slot 2, and slot 3 sets
                    // skip for slot 4.
                    skip = (cnt == ScaleLinesMinorNumOf);
                    isInter = ((ScaleLinesMinorNumOf - 1) / 2) == cnt && isOdd;
                    cnt++;
                }
            }
            else
            {
                // Horizontal: same spacing along the width, running left to right; Left draws
                // above the bar and Right below it, past the pointer.
                distance = range.Width / ((MaxValue - MinValue) / ScaleLinesMajorStepValue) / (ScaleLinesMinorNumOf + 1);

                for (float i = range.Left + distance; i < (range.Right - distance + ScaleLinesMinorWidth); i += distance)
                {
                    if (skip)
                    {
                        cnt = 1;
                        skip = false;
                        continue;
                    }
                    if (scalePosition == System.Windows.Forms.DataVisualization.Gauges.ScalePosition.Left || scalePosition == System.Windows.Forms.DataVisualization.Gauges.ScalePosition.Both)
                    {
                        DrawMinorLines(e, new System.Drawing.PointF(i, (HasRange) ? range.Top - DISTANCE : range.Bottom)
                            , new System.Drawing.PointF(i, ((HasRange) ? range.Top - DISTANCE : range.Bottom) - ((isInter) ? ScaleLinesInterSize : ScaleLinesMinorSize)), isInter);
                    }

                    if (scalePosition == System.Windows.Forms.DataVisualization.Gauges.ScalePosition.Right || scalePosition == System.Windows.Forms.DataVisualization.Gauges.ScalePosition.Both)
                    {
                        DrawMinorLines(e, new System.Drawing.PointF(i, range.Y + range.Height + pointerOffset)
                            , new System.Drawing.PointF(i, range.Y + range.Height + ((isInter) ? ScaleLinesInterSize : ScaleLinesMinorSize) + pointerOffset), isInter);
                    }

                    skip = (cnt == ScaleLinesMinorNumOf);
                    isInter = ((ScaleLinesMinorNumOf - 1) / 2) == cnt && isOdd;
                    cnt++;
                }
            }
        }

        /// <summary>
        /// Inter ticks get their own color and width; the rest use the minor pen.
        /// </summary>
        private void DrawMinorLines(PaintEventArgs e, PointF p1, PointF p2, bool isInter = false)
        {
            if (isInter)
                DrawInterLines(e, p1, p2);
            else
                using (System.Drawing.Pen pen = new System.Drawing.Pen(ScaleLinesMinorColor, ScaleLinesMinorWidth))
                    e.Graphics.DrawLine(pen, p1, p2);
        }

        private void DrawInterLines(PaintEventArgs e, PointF p1, PointF p2)
        {
            using (System.Drawing.Pen pen = new System.Drawing.Pen(ScaleLinesInterColor, ScaleLinesInterWidth))
                e.Graphics.DrawLine(pen, p1, p2);
        }

        /// <summary>
        /// Fills a rectangle pointerWidth thick beside the bar, from the bar's start to the Value
        /// position. Vertically it spans x from range.Right + DISTANCE to that plus pointerWidth,
        /// and y from range.Bottom up to CalculatePointerScale: with the defaults and Value 50, x
        /// 85 to 95 and y 315 up to 176.
        /// </summary>
        private void DrawPointer(PaintEventArgs e)
        {
            System.Drawing.PointF[] pts = new System.Drawing.PointF[4];

            if (orientation == Orientation.Vertical)
            {
                pts[0] = new System.Drawing.PointF(this.range.Right + DISTANCE + pointerWidth, this.range.Bottom);
                pts[1] = new System.Drawing.PointF(pts[0].X, CalculatePointerScale());
                pts[2] = new System.Drawing.PointF(pts[0].X - pointerWidth, CalculatePointerScale());
                pts[3] = new System.Drawing.PointF(pts[2].X, this.range.Bottom);
            }
            else
            {
                // Horizontally it runs below the bar from range.X to the Value position, with y
                // from range.Bottom + DISTANCE to that plus pointerWidth: x 35 to 174 and y 85 to
                // 95 in the default 350 x 150 layout.
                pts[0] = new System.Drawing.PointF(CalculatePointerScale(), this.range.Bottom + DISTANCE);
                pts[1] = new System.Drawing.PointF(this.range.X, pts[0].Y);
                pts[2] = new System.Drawing.PointF(pts[1].X, pts[1].Y + pointerWidth);
                pts[3] = new System.Drawing.PointF(CalculatePointerScale(), pts[2].Y);
            }

            using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(pointerColor))
                e.Graphics.FillPolygon(brush, pts);

        }

        /// <summary>
        /// Leaves pixel offset mode alone, so the HighQuality value OnPaint sets for it stays in
        /// effect.
        /// </summary>
        private void ToHighQuality(Graphics graphics)
        {
            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
        }

        /// <summary>
        /// Maps Value to a pixel along the bar: the number of major steps above MinValue times the
        /// major spacing, measured up from range.Bottom or right from range.X. Value 50 with the
        /// defaults gives 5 steps of 27.8, so 315 - 139 = 176 vertically. Nothing clamps Value, so
        /// one outside MinValue..MaxValue lands beyond the bar.
        /// </summary>
        private float CalculatePointerScale()
        {
            float distance, cnt;
            if (orientation == Orientation.Vertical)
            {
                distance = (range.Height - ScaleLinesMajorWidth) / ((MaxValue - MinValue) / ScaleLinesMajorStepValue);
                cnt = (Value - MinValue) / ScaleLinesMajorStepValue;
                return (range.Bottom - cnt * distance);
            }
            else
            {
                distance = (range.Width - ScaleLinesMajorWidth) / ((MaxValue - MinValue) / ScaleLinesMajorStepValue);
                cnt = (Value - MinValue) / ScaleLinesMajorStepValue;
                return (range.X + cnt * distance);
            }
        }

        /// <summary>
        /// The same mapping as CalculatePointerScale, but for an arbitrary value.
        /// </summary>
        private float CalculateRangeScale(float value)
        {
            // Example: a range starting at 60 maps to 315 - 6 x 27.8 = 148.2 on the default
            // vertical bar.
            float distance, cnt;

            if (orientation == System.Windows.Forms.Orientation.Vertical)
            {
                distance = (this.range.Height - ScaleLinesMajorWidth) / ((MaxValue - MinValue) / ScaleLinesMajorStepValue);
                cnt = (value - MinValue) / ScaleLinesMajorStepValue;
                return (this.range.Bottom - cnt * distance);
            }
            else
            {
                distance = (this.range.Width- ScaleLinesMajorWidth) / ((MaxValue - MinValue) / ScaleLinesMajorStepValue);
                cnt = (value - MinValue) / ScaleLinesMajorStepValue;
                return (this.range.X + cnt * distance);
            }
        }

        /// <summary>
        /// Paints each range as a rectangle filling the bar's full thickness between the pixels of
        /// its start and end values, in the range's own color.
        /// </summary>
        private void DrawGaugeRanges(PaintEventArgs e)
        {
            PointF[] pts = new PointF[4];
            foreach (LinearGaugeRange item in GaugeRanges)
            {
                // A range reaching below MinValue or above MaxValue is not drawn at all, rather
                // than being clipped.
                if (item.StartValue >= MinValue && item.EndValue <= MaxValue)
                {
                    if (orientation == Orientation.Vertical)
                    {

                        // Vertical example: 60 to 80 on the default bar covers y 148.2 up to 92.6
                        // across x 70 to 80.
                        pts[0] = new PointF(range.Right, CalculateRangeScale(item.StartValue));
                        pts[1] = new PointF(range.Right, CalculateRangeScale(item.EndValue));
                        pts[2] = new PointF(range.X, pts[1].Y);
                        pts[3] = new PointF(pts[2].X, pts[0].Y);

                    }
                    else
                    {
                        // Horizontal: x runs from the start value's pixel to the end value's,
                        // across the bar's full height.
                        pts[0] = new PointF(CalculateRangeScale(item.EndValue), range.Bottom);
                        pts[1] = new PointF(pts[0].X, range.Y);
                        pts[2] = new PointF(CalculateRangeScale(item.StartValue), range.Y);
                        pts[3] = new PointF(pts[2].X, range.Bottom);
                    }

                    using (SolidBrush brush = new SolidBrush(item.Color))
                        e.Graphics.FillPolygon(brush, pts);
                }
            }
        }

        /// <summary>
        /// Each label is drawn with its own font and color, its Position being the text's top-left
        /// corner in client pixels, independent of the scale.
        /// </summary>
        private void DrawGaugeLabels(PaintEventArgs e)
        {
            foreach (GaugeLabel item in GaugeLabels)
            {


                using (SolidBrush brush = new SolidBrush(item.Color))
                    e.Graphics.DrawString(item.Text, item.Font, brush, item.Position);
            }
        }

        /// <summary>
        /// Paints a circle of diameter 2 x pointerWidth onto a bitmap two pixels larger, then draws
        /// that bitmap over the pointer's base end. With pointerWidth 10 the circle is 20 pixels
        /// across in a 22-pixel bitmap.
        /// </summary>
        private void DrawBulb(PaintEventArgs e)
        {
            if (pointerBulb)
            {
                int bulbDiameter = Convert.ToInt32(this.pointerWidth * 2);
                Bitmap bulbBitmap = new Bitmap(bulbDiameter + 2, bulbDiameter + 2);
                Graphics gp = Graphics.FromImage(bulbBitmap);
                gp.CompositingQuality = CompositingQuality.HighQuality;
                gp.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gp.PixelOffsetMode = PixelOffsetMode.Default;
                gp.SmoothingMode = SmoothingMode.HighQuality;

                using (SolidBrush brush = new SolidBrush(this.pointerColor))
                    gp.FillEllipse(brush, 0, 0, bulbDiameter, bulbDiameter);

                if (orientation == Orientation.Vertical)
                {
                    // Vertical: with the defaults the bitmap lands at (79.5, 311), putting the
                    // circle's centre near (89.5, 321), just under the pointer's bottom end, whose
                    // centre is at x 90.
                    RectangleF rect = new RectangleF(this.range.Right + DISTANCE - this.pointerWidth / 2 - 0.5f, this.range.Bottom - 4, bulbBitmap.Width, bulbBitmap.Height);
                    e.Graphics.DrawImage(bulbBitmap, rect);
                }
                else
                {
                    // Horizontal: in the default 350 x 150 layout the bitmap lands at (17, 79), so
                    // the circle's centre (27, 89) sits just left of the pointer's start at x 35,
                    // whose centre is at y 90.
                    RectangleF rect = new RectangleF(
                        this.range.X - DISTANCE - this.pointerWidth / 2 - 8, this.range.Top + 9, bulbBitmap.Width, bulbBitmap.Height);
                    e.Graphics.DrawImage(bulbBitmap, rect);
                }

                gp.Dispose();
                bulbBitmap.Dispose();
            }
        }

        #region Serialization
        /// <summary>
        /// The four Save overloads and the four Load overloads pass straight through to the
        /// inherited serializer that the constructor filled with property items.
        /// </summary>
        public void Save(string resultPath)
        {
            Serializer.Save(resultPath);
        }

        public void Save(System.Xml.XmlDocument resultDoc)
        {
            Serializer.Save(resultDoc);
        }

        public void Save(System.IO.Stream resultStream)
        {
            Serializer.Save(resultStream);
        }

        public void Save(out string resultString)
        {
            Serializer.Save(out resultString);
        }

        public void Load(string contentPath)
        {
            Serializer.Load(contentPath);
        }

        public void Load(XmlDocument contentDoc)
        {
            Serializer.Load(contentDoc);
        }

        public void Load(System.IO.Stream contentStream)
        {
            Serializer.Load(contentStream);
        }

        public void Load(ref string contentString)
        {
            Serializer.Load(ref contentString);
        }
        #endregion

        #endregion Methods
    }

    /// <summary>
    /// One colored band of the scale, given by start and end values. Owner is assigned by
    /// LinearGaugeRangeCollection; until then, as in the constructors, the limit checks and
    /// repaints below are skipped.
    /// </summary>
    public class LinearGaugeRange
    {

        private System.Drawing.Color color;
        private float startValue;
        private float endValue;

        [Browsable(false)]
        public GaugeBase Owner
        {
            get;
            internal set;
        }

        [Browsable(true)]
        [Category("Appearence")]
        public System.Drawing.Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;

                if (Owner != null)
                    Owner.Repaint();
            }
        }

        [Browsable(true)]
        [Category("Limits")]
        public float StartValue
        {
            get
            {
                return startValue;
            }
            set
            {
                // A start below the owner's MinValue is ignored silently, keeping the previous
                // start.
                if (Owner != null && value < Owner.MinValue)
                    return;

                startValue = value;

                if (Owner != null)
                    Owner.Repaint();
            }
        }

        [Browsable(true)]
        [Category("Limits")]
        public float EndValue
        {
            get
            {
                return endValue;
            }
            set
            {
                // Likewise an end above the owner's MaxValue is ignored, keeping the previous end.
                if (Owner != null && value > Owner.MaxValue)
                    return;

                endValue = value;

                if (Owner != null)
                    Owner.Repaint();
            }
        }

        #region Design
        [Category("Design")]
        [DisplayName("(Name)")]
        [Description("Instance Name.")]
        [Browsable(true)]
        public string Name { get; set; }
        #endregion

        public LinearGaugeRange(System.Drawing.Color color, float start, float end)
        {
            Color = color;
            StartValue = start;
            EndValue = end;
        }

        public LinearGaugeRange()
        {
        }
    }

    /// <summary>
    /// Holds a gauge's ranges, giving each inserted item the collection's owner and a name not yet
    /// in use.
    /// </summary>
    public class LinearGaugeRangeCollection : System.Collections.CollectionBase
    {
        private GaugeBase Owner;

        public LinearGaugeRangeCollection()
        { }

        public LinearGaugeRangeCollection(GaugeBase owner)
        {
            Owner = owner;
        }

        public LinearGaugeRange this[int index]
        {
            get
            {
                return List[index] as LinearGaugeRange;
            }
        }

        /// <summary>
        /// List.Add runs OnInsert, which sets the same owner and name again; both compute the name
        /// before the item is in the list, so they agree.
        /// </summary>
        public void Add(LinearGaugeRange item)
        {
            item.Owner = Owner;

            item.Name = GetUniqueName();

            List.Add(item);
        }

        /// <summary>
        /// Runs for every insertion, before the item enters the list, so inserts made through the
        /// IList interface rather than Add get the same naming and owner.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            (value as LinearGaugeRange).Name = GetUniqueName();

            base.OnInsert(index, value);

            (value as LinearGaugeRange).Owner = Owner;
        }

        public void Remove(LinearGaugeRange item)
        {
            List.Remove(item);
        }

        /// <summary>
        /// Removing a range repaints the owner so the band disappears; adding one does not trigger
        /// a repaint here.
        /// </summary>
        protected override void OnRemoveComplete(int index, object value)
        {
            base.OnRemoveComplete(index, value);

            if (Owner != null)
                Owner.Repaint();
        }

        /// <summary>
        /// Returns "GaugeRange" plus the smallest n from 1 not already used: with GaugeRange1 and
        /// GaugeRange3 present it returns GaugeRange2, and an empty collection gives GaugeRange1.
        /// </summary>
        private string GetUniqueName()
        {
            int n = 1;

            while (Count != 0)
            {
                bool diff = true;
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].Name == "GaugeRange" + n)
                    {
                        diff = false;
                        break;
                    }
                }
                if (diff)
                    break;
                n++;
            }
            return "GaugeRange" + n;
        }
    }

    /// <summary>
    /// Both draws ticks and numbers on each side of the bar.
    /// </summary>
    public enum ScalePosition
    {
        Left,
        Right,
        Both
    }

    /// <summary>
    /// Free text drawn over the gauge by DrawGaugeLabels; its setters only store values, so changes
    /// show at the next paint.
    /// </summary>
    public class GaugeLabel
    {
        private string text = string.Empty;
        private System.Drawing.Font font = Control.DefaultFont;
        private System.Drawing.Color color = System.Drawing.Color.Black;
        private System.Drawing.Point position;

        [Browsable(true)]
        [Category("Appearence")]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        [Browsable(true)]
        [Category("Appearence")]
        public System.Drawing.Font Font
        {
            get { return font; }
            set { font = value; }
        }

        [Browsable(true)]
        [Category("Appearence")]
        public System.Drawing.Color Color
        {
            get { return color; }
            set { color = value; }
        }

        [Browsable(true)]
        [Category("Layout")]
        public System.Drawing.Point Position
        {
            get { return position; }
            set { position = value; }
        }
    }

    /// <summary>
    /// Holds the gauge's labels; unlike the range collection it neither sets an owner on items nor
    /// names them, and only removal repaints the gauge.
    /// </summary>
    public class LinearGaugeLabelCollection : System.Collections.CollectionBase
    {
        private GaugeBase Owner;

        public LinearGaugeLabelCollection(GaugeBase owner)
        {
            Owner = owner;
        }

        public GaugeLabel this[int index]
        {
            get
            {
                return List[index] as GaugeLabel;
            }
        }

        public void Add(GaugeLabel item)
        {
            List.Add(item);
        }

        public void Remove(GaugeLabel item)
        {
            List.Remove(item);
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            base.OnRemoveComplete(index, value);

            if (Owner != null)
                Owner.Repaint();
        }
    }
}
