/*
 * Defines an abstract WinForms control that holds the settings the gauges share: three kinds of
 * scale lines (intermediate, major and minor), a value range with a current value, and collections
 * of ranges and labels. Each property setter stores its field and calls Refresh, so the control
 * repaints with the new setting. The constructor builds the sub-objects with the control as their
 * owner. It then registers the saved properties with a GaugeSerializer in the order they must be
 * restored, because the range setters check one another. GetBitmap and SaveImage render the
 * control's current appearance to an image.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;

namespace System.Windows.Forms.DataVisualization.Gauges
{
    /// <summary>
    /// Nothing in this class paints. It only stores settings and triggers Refresh. Its fields start
    /// at their default values (zero numbers, empty colors) because the constructor sets none of
    /// them.
    /// </summary>
    public abstract class GaugeBase : Control
    {
        #region Statement
        #region Scale Lines
        #region Intermediaria
        //cor da linha
        System.Drawing.Color scaleLinesInterColor;
        //largura da linha
        int scaleLinesInterWidth;
        //tamanho da linha
        float scaleLinesInterSize;
        #endregion
        #region Maior
        //cor da linha
        System.Drawing.Color scaleLinesMajorColor;
        //largura da linha
        int scaleLinesMajorWidth;
        //tamanho da linha
        float scaleLinesMajorSize;
        //valor em que se repete a linha
        float scaleLinesMajorStepValue;
        #endregion
        #region Minor
        //cor da linha
        System.Drawing.Color scaleLinesMinorColor;
        //largura da linha
        int scaleLinesMinorWidth;
        //tamanho da linha
        float scaleLinesMinorSize;
        //número de linhas intermediárias entre uma major e outra
        int scaleLinesMinorNumOf;
        #endregion
        #endregion
        #region Valores
        //valor mínimo
        float minValue;
        //valor máximo
        float maxValue;
        //valor atual
        float value;
        #endregion
        #region Sub Itens
        //itens do gauge
        LinearGaugeRangeCollection ranges;
        /// <summary>
        /// Created in the constructor with this control as owner and exposed read-only through
        /// GaugeLabels, so callers can change its contents but cannot replace it.
        /// </summary>
        LinearGaugeLabelCollection labels;
        //Classe de impressão
        PrintGauges printing;
        #endregion
        //Serialização
        GaugeSerializer serializer;
        #endregion

        #region Properties
        [Description("Cor da linha intermediária.")]
        public virtual System.Drawing.Color ScaleLinesInterColor
        {
            get { return scaleLinesInterColor; }
            set
            {
                // Refresh runs only when the color actually changes, so assigning the same color
                // again causes no repaint.
                if (scaleLinesInterColor != value)
                {
                    scaleLinesInterColor = value;
                    this.Refresh();
                }
            }
        }
        [Description("Largura da linha intermediária.")]
        public virtual int ScaleLinesInterWidth
        {
            get { return scaleLinesInterWidth; }
            set
            {
                // Same guard as the color: an unchanged width neither stores nor repaints, but any
                // number, including zero or a negative one, is accepted.
                if (scaleLinesInterWidth != value)
                {
                    scaleLinesInterWidth = value;
                    this.Refresh();
                }
            }
        }
        [Description("Altura da linha intermediária.")]
        public virtual float ScaleLinesInterSize
        {
            get { return scaleLinesInterSize; }
            set
            {
                    // Unlike the color and width setters, this one stores and repaints on every
                    // assignment, even when the value is unchanged, and it accepts any number.
                    scaleLinesInterSize = value;
                    this.Refresh();
            }
        }
        
        [Description("Cor da minha maior.")]
        public virtual System.Drawing.Color ScaleLinesMajorColor
        {
            get { return scaleLinesMajorColor; }
            set
            {
                if (scaleLinesMajorColor != value)
                {
                    scaleLinesMajorColor = value;
                    this.Refresh();
                }
            }
        }
        [Description("Largura da linha maior.")]
        public virtual int ScaleLinesMajorWidth
        {
            get { return scaleLinesMajorWidth; }
            set
            {
                if (scaleLinesMajorWidth != value)
                {
                    scaleLinesMajorWidth = value;
                    this.Refresh();
                }
            }
        }
        [Description("Altura da linha maior.")]
        public virtual float ScaleLinesMajorSize
        {
            get { return scaleLinesMajorSize; }
            set
            {
                // Like the intermediate size, this stores and repaints unconditionally, with no
                // range check.
                scaleLinesMajorSize = value;

                this.Refresh();
            }
        }
        [Description("Frequencia de linhas maiores.")]
        public virtual float ScaleLinesMajorStepValue
        {
            get { return scaleLinesMajorStepValue; }
            set
            {
                // Zero and negative steps are ignored without an error and keep the previous step;
                // setting -5 leaves it as it was. Because the field starts at zero, the step stays
                // zero until a positive value is assigned.
                if (scaleLinesMajorStepValue != value && value > 0)
                {
                    scaleLinesMajorStepValue = value;
                    this.Refresh();
                }
            }
        }

        [Description("Cor da linha menor.")]
        public virtual System.Drawing.Color ScaleLinesMinorColor
        {
            get { return scaleLinesMinorColor; }
            set
            {
                if (scaleLinesMinorColor != value)
                {
                    scaleLinesMinorColor = value;
                    this.Refresh();
                }
            }
        }
        [Description("Largura da linha menor.")]
        public virtual int ScaleLinesMinorWidth
        {
            get { return scaleLinesMinorWidth; }
            set
            {
                if (scaleLinesMinorWidth != value)
                {
                    scaleLinesMinorWidth = value;
                    this.Refresh();
                }
            }
        }
        [Description("Altura da linha menor.")]
        public virtual float ScaleLinesMinorSize
        {
            get { return scaleLinesMinorSize; }
            set
            {
                scaleLinesMinorSize = value;
                this.Refresh();
            }
        }
        [Description("Quantidade de linhas menores.")]
        public virtual int ScaleLinesMinorNumOf
        {
            get { return scaleLinesMinorNumOf; }
            set
            {
                    // Stored as given, with a repaint each time, so a zero or negative count is
                    // kept as is.
                    scaleLinesMinorNumOf = value;
                    this.Refresh();
            }
        }
        [Description("Valor mínimo.")]
        public virtual float MinValue
        {
            get { return minValue; }
            set
            {
                // A minimum that is not below the current maximum is silently ignored. With both
                // limits at their starting zero, MinValue = 5 is refused while MinValue = -5 is
                // taken, so to move a range upward, raise MaxValue first.
                if ( minValue != value && value < maxValue )
                {
                    minValue = value;
                    this.Refresh();
                }
            }
        }
        [Description("Valor máximo.")]
        public virtual float MaxValue
        {
            get { return maxValue; }
            set
            {
                // Mirror of MinValue: with a minimum of 0, setting MaxValue to 0 or -3 is ignored
                // and 100 is taken. Neither limit setter touches the current value.
                if (maxValue != value && value > minValue)
                {
                    maxValue = value;
                    this.Refresh();
                }
            }
        }
        [Description("Valor atual.")]
        public virtual float Value
        {
            get { return value; }
            set
            {
                // Both ends are inclusive: with a range of 0 to 100, both 0 and 100 are accepted
                // and 100.5 is ignored without error. The argument shadows the field here, so the
                // field is reached as this.value.
                if (value <= maxValue && value >= minValue)
                {
                    this.value = value;
                    this.Refresh();
                }
            }
        }
        [Description("Gauge ranges.")]
        public virtual LinearGaugeRangeCollection GaugeRanges
        {
            // Read-only: the collection object is created once in the constructor and stays with
            // the control for its lifetime.
            get { return ranges; }
        }
        [Description("Gauge labels.")]
        public virtual LinearGaugeLabelCollection GaugeLabels
        {
            get { return labels; }
        }
        public PrintGauges Printing
        {
            get { return printing; }
            // Replaceable, unlike the collections; the constructor supplies one bound to this
            // control.
            set { printing = value; } 
        }
        /// <summary>
        /// Internal, so only this assembly can save or load the gauge's settings through the
        /// registered list.
        /// </summary>
        internal GaugeSerializer Serializer {
            get { return serializer; }
        }
        #endregion

        /// <summary>
        /// Public alias for Control.Refresh, which invalidates the control and repaints it at once.
        /// </summary>
        public void Repaint()
        {
            this.Refresh();
        }

        public GaugeBase()
        {
            // The sub-objects receive this control before the serializer is built and before any
            // property is set.
            labels = new LinearGaugeLabelCollection(this);
            ranges = new LinearGaugeRangeCollection(this);
            printing = new PrintGauges(this);
            
            #region Serializer
            // Each registration names the property to read and write by reflection and the XML
            // element to use. Save writes the elements in list order and Load applies them in file
            // order, so this order is also the restore order.
            serializer = new GaugeSerializer(this);

            // GetType gives the runtime, derived type, and Save writes its full name as each
            // element's OwnerType attribute.
            Type objectType = this.GetType();
            Serializer.Add(new GaugeSerializerItem(this, "ScaleLinesInterColor", objectType, "ScaleLinesInterColor"));
            Serializer.Add(new GaugeSerializerItem(this, "ScaleLinesInterWidth", objectType, "ScaleLinesInterWidth"));
            Serializer.Add(new GaugeSerializerItem(this, "ScaleLinesInterSize", objectType, "ScaleLinesInterSize"));
            Serializer.Add(new GaugeSerializerItem(this, "ScaleLinesMajorColor", objectType, "ScaleLinesMajorColor"));
            Serializer.Add(new GaugeSerializerItem(this, "ScaleLinesMajorWidth", objectType, "ScaleLinesMajorWidth"));
            Serializer.Add(new GaugeSerializerItem(this, "ScaleLinesMajorSize", objectType, "ScaleLinesMajorSize"));
            Serializer.Add(new GaugeSerializerItem(this, "ScaleLinesMajorStepValue", objectType, "ScaleLinesMajorStepValue"));
            Serializer.Add(new GaugeSerializerItem(this, "ScaleLinesMinorColor", objectType, "ScaleLinesMinorColor"));
            Serializer.Add(new GaugeSerializerItem(this, "ScaleLinesMinorWidth", objectType, "ScaleLinesMinorWidth"));
            Serializer.Add(new GaugeSerializerItem(this, "ScaleLinesMinorSize", objectType, "ScaleLinesMinorSize"));
            Serializer.Add(new GaugeSerializerItem(this, "ScaleLinesMinorNumOf", objectType, "ScaleLinesMinorNumOf"));
            Serializer.Add(new GaugeSerializerItem(this, "MinValue", objectType, "MinValue"));
            Serializer.Add(new GaugeSerializerItem(this, "MaxValue", objectType, "MaxValue"));
            // MinValue again: a saved minimum not below the current maximum is refused the first
            // time and taken once MaxValue is restored, whichever way the saved limits lie.
            Serializer.Add(new GaugeSerializerItem(this, "MinValue", objectType, "MinValue"));
            // Value is restored last because its setter refuses anything outside the range in
            // force at that moment. With a saved range of 0 to 500 and a value of 300, restoring
            // the value while the range was still 0 to 100 would be refused.
            Serializer.Add(new GaugeSerializerItem(this, "Value", objectType, "Value"));
            #endregion
        }

        /// <summary>
        /// Extrai o Gauge em formato de imagem.
        /// </summary>
        public Bitmap GetBitmap()
        {
            // The bitmap matches the control's current size, and a zero width or height makes the
            // Bitmap constructor throw ArgumentException. The caller owns the returned bitmap and
            // must dispose it.
            Bitmap result = new Bitmap(this.Width, this.Height);
            // DrawToBitmap renders the control through its own painting into the whole bitmap
            // area.
            this.DrawToBitmap(result, new Rectangle(0, 0, result.Width, result.Height));
            return result;
        }

        /// <summary>
        /// Salva o conteúdo do Gauge em um arquivo de imagem.
        /// </summary>
        public void SaveImage(string imageFileName, System.Drawing.Imaging.ImageFormat format) { 
            // The temporary bitmap is disposed after the write, and the format argument, not the
            // file name's extension, decides the encoding.
            using (Bitmap bitmap = GetBitmap())
                bitmap.Save(imageFileName, format);
        }
    }
}
