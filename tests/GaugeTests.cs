/*
 * Checks a linear gauge by rendering it with GetBitmap and probing pixels at fixed points of the
 * default 150x350 layout, and by round-tripping its settings through Save and Load. Is and Count
 * match colours by ARGB value, so only exact colours count, and AssertDrawsTheSame compares two
 * renders pixel by pixel. Screen and ShowAndClose drive a real message loop. Screen copies what
 * the display shows after pending events are pumped. ShowAndClose closes the open forms once the
 * loop goes idle, so calls that open dialogs or run the example return instead of blocking.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Gauges;
using System.Xml;
using Xunit;

// WinForms controls under Mono are not to be made on several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gauges.Tests
{
    // A caller's own gauge type, in an assembly other than the library's.
    public class DerivedGauge : LinearGauge { }

    public class GaugeTests
    {
        /// <summary>
        /// ToArgb is compared because Color equality also compares names, so an unnamed pixel read
        /// back would not equal Color.Blue even with the same components.
        /// </summary>
        static bool Is(Bitmap bitmap, int x, int y, Color color)
        {
            return bitmap.GetPixel(x, y).ToArgb() == color.ToArgb();
        }

        /// <summary>
        /// Both bitmaps are disposed by the using blocks even when an assertion fails, and the
        /// message names the first differing pixel.
        /// </summary>
        static void AssertDrawsTheSame(LinearGauge expected, LinearGauge actual)
        {
            using (Bitmap a = expected.GetBitmap())
            using (Bitmap b = actual.GetBitmap())
            {
                // Sizes are checked first, so the loops never read past the end of the smaller
                // bitmap.
                Assert.Equal(a.Size, b.Size);
                for (int x = 0; x < a.Width; x++)
                    for (int y = 0; y < a.Height; y++)
                        Assert.True(a.GetPixel(x, y) == b.GetPixel(x, y), "pixel " + x + ", " + y);
            }
        }

        [Fact]
        public void ScalePointerAndBulbAreDrawn()
        {
            // Default 150x350: the track spans y 35..315 at x 70..80 and the pointer fills x 85..95;
            // the scale's foot is at y 314, its first middle tick at y 301 and minor tick at y 308.
            LinearGauge gauge = new LinearGauge() { PointerColor = Color.Blue, PointerBulb = true, ScaleNumbersColor = Color.Magenta, Value = 50 };
            using (Bitmap bitmap = gauge.GetBitmap())
            {
                // Halfway along the track 35..315 is y 175, so y 250 lies inside the pointer and y
                // 100 lies above its tip.
                Assert.True(Is(bitmap, 90, 250, Color.Blue));
                Assert.False(Is(bitmap, 90, 100, Color.Blue));
                // y 325 is below the track's end at 315, where only the bulb asked for by
                // PointerBulb can be blue.
                Assert.True(Is(bitmap, 90, 325, Color.Blue));
                Assert.True(Is(bitmap, 67, 314, Color.Red));
                Assert.True(Is(bitmap, 73, 301, Color.Green));
                Assert.True(Is(bitmap, 77, 308, Color.Black));
                // Scale numbers are antialiased, so no pixel needs to be exactly magenta; any
                // strongly red-and-blue, low-green pixel in the strip left of the foot counts.
                bool number = false;
                for (int x = 0; x < 60; x++)
                    for (int y = 300; y < 330; y++)
                    {
                        Color pixel = bitmap.GetPixel(x, y);
                        number |= pixel.R > 150 && pixel.B > 150 && pixel.G < 100;
                    }
                Assert.True(number);
            }

            // Turning horizontal swaps width and height, so 150x350 becomes 350x150.
            gauge.Orientation = Orientation.Horizontal;
            Assert.Equal(new Size(350, 150), gauge.Size);
            using (Bitmap bitmap = gauge.GetBitmap())
            {
                // Laid flat, the pointer grows from the left: x 100 is inside it, x 250 is past
                // its tip, and x 27, left of the track, is the bulb.
                Assert.True(Is(bitmap, 100, 90, Color.Blue));
                Assert.False(Is(bitmap, 250, 90, Color.Blue));
                Assert.True(Is(bitmap, 27, 89, Color.Blue));
            }

            // A scale whose limits both lie below zero.
            LinearGauge below = new LinearGauge() { MinValue = -40, MaxValue = -10, Value = -25, PointerColor = Color.Blue };
            // On limits -40..-10, the value -25 sits halfway, the same fraction as 50 on 0..100,
            // so the same pointer pixel and scale foot are expected.
            using (Bitmap bitmap = below.GetBitmap())
            {
                Assert.True(Is(bitmap, 67, 314, Color.Red));
                Assert.True(Is(bitmap, 90, 250, Color.Blue));
            }
        }

        [Fact]
        public void ScaleIsDrawnOnTheChosenSides()
        {
            LinearGauge gauge = new LinearGauge();
            foreach (ScalePosition position in new[] { ScalePosition.Left, ScalePosition.Right, ScalePosition.Both })
            {
                gauge.ScalePosition = position;
                using (Bitmap bitmap = gauge.GetBitmap())
                {
                    // Left puts the scale's foot at x 67 and Right puts it at x 110; Both must
                    // show the foot at each.
                    Assert.Equal(position != ScalePosition.Right, Is(bitmap, 67, 314, Color.Red));
                    Assert.Equal(position != ScalePosition.Left, Is(bitmap, 110, 314, Color.Red));
                }
            }
        }

        [Fact]
        public void ValuesBreakingTheLimitsAreIgnored()
        {
            LinearGauge gauge = new LinearGauge();
            // 101 lies above the maximum 100 and -1 below the minimum 0, so both are dropped and
            // the default 50 stays.
            gauge.Value = 101;
            gauge.Value = -1;
            // Each of these would put a limit on the wrong side of the other limit or of the
            // value, and a zero step gives no spacing, so every setting is refused.
            gauge.MinValue = 100;
            gauge.MaxValue = 0;
            gauge.ScaleLinesMajorStepValue = 0;
            Assert.Equal(50, gauge.Value);
            Assert.Equal(0, gauge.MinValue);
            Assert.Equal(100, gauge.MaxValue);
            Assert.Equal(10, gauge.ScaleLinesMajorStepValue);
        }

        [Fact]
        public void RangesAreNamedAndKeepTheirLimits()
        {
            LinearGauge gauge = new LinearGauge();
            LinearGaugeRange first = new LinearGaugeRange(Color.Green, 0, 30);
            LinearGaugeRange second = new LinearGaugeRange(Color.Red, 70, 100);
            gauge.GaugeRanges.Add(first);
            gauge.GaugeRanges.Add(second);
            Assert.Equal("GaugeRange1", first.Name);
            Assert.Equal("GaugeRange2", second.Name);

            // Removing the first range frees GaugeRange1, and the next range added takes the
            // lowest unused number rather than 3.
            gauge.GaugeRanges.Remove(first);
            LinearGaugeRange third = new LinearGaugeRange();
            gauge.GaugeRanges.Add(third);
            Assert.Equal("GaugeRange1", third.Name);

            // Once owned, a range is held to the gauge's limits 0..100, so both values outside
            // them are refused.
            second.StartValue = -5;
            second.EndValue = 150;
            Assert.Equal(70, second.StartValue);
            Assert.Equal(100, second.EndValue);
        }

        [Fact]
        public void RangesAreDrawnOnTheTrackWithinTheLimits()
        {
            LinearGauge gauge = new LinearGauge();
            gauge.GaugeRanges.Add(new LinearGaugeRange(Color.Green, 0, 60));
            // Made before it has an owner, so its start below MinValue is kept; it is drawn after
            // the green band and would cover it.
            gauge.GaugeRanges.Add(new LinearGaugeRange(Color.Orange, -10, 100));
            using (Bitmap bitmap = gauge.GetBitmap())
            {
                // Green at y 250 shows the out-of-limits orange range was left out rather than
                // clipped, since a clipped orange band would cover the green one there.
                Assert.True(Is(bitmap, 75, 250, Color.Green));
                Assert.False(Is(bitmap, 75, 100, Color.Orange));
            }
        }

        [Fact]
        public void LabelIsDrawnInItsColourAtItsPosition()
        {
            LinearGauge gauge = new LinearGauge();
            gauge.GaugeLabels.Add(new GaugeLabel()
            {
                Text = "Label",
                Font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold),
                Color = Color.Blue,
                Position = new Point(20, 10)
            });
            using (Bitmap bitmap = gauge.GetBitmap())
            {
                // Every blue pixel in the whole render must lie within the 100x30 box at the
                // label's Position, and more than 20 of them show that text was drawn.
                int blue = Count(bitmap, Color.Blue);
                Assert.True(blue > 20);
                Assert.Equal(blue, Count(bitmap.Clone(new Rectangle(20, 10, 100, 30), bitmap.PixelFormat), Color.Blue));
            }
        }

        [Fact]
        public void RemovingARangeOrALabelRepaintsTheShownGauge()
        {
            LinearGauge gauge = new LinearGauge();
            LinearGaugeRange range = new LinearGaugeRange(Color.Orange, 0, 60);
            GaugeLabel label = new GaugeLabel() { Text = "Label", Font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold), Color = Color.Blue };
            gauge.GaugeRanges.Add(range);
            gauge.GaugeLabels.Add(label);
            using (Form form = new Form() { ClientSize = gauge.Size })
            {
                form.Controls.Add(gauge);
                form.Show();
                // The display is read instead of GetBitmap, so the assertions see only what a
                // repaint of the shown control actually put on screen.
                Bitmap before = Screen(gauge);
                Assert.True(Count(before, Color.Orange) > 0 && Count(before, Color.Blue) > 0);

                gauge.GaugeRanges.Remove(range);
                gauge.GaugeLabels.Remove(label);
                Bitmap after = Screen(gauge);
                Assert.Equal(0, Count(after, Color.Orange));
                Assert.Equal(0, Count(after, Color.Blue));
            }
        }

        // What the display shows of a gauge once pending events are handled.
        static Bitmap Screen(Control control)
        {
            // Ten rounds of DoEvents with short sleeps give the form time to appear and handle
            // queued paint messages before the screen is read.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Bitmap result = new Bitmap(control.Width, control.Height);
            using (Graphics graphics = Graphics.FromImage(result))
                graphics.CopyFromScreen(control.PointToScreen(Point.Empty), Point.Empty, control.Size);
            return result;
        }

        static int Count(Bitmap bitmap, Color color)
        {
            int count = 0;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (Is(bitmap, x, y, color))
                        count++;
            return count;
        }

        [Fact]
        public void LoadedGaugeDrawsWhatTheSavedOneDrew()
        {
            LinearGauge saved = new LinearGauge()
            {
                MaxValue = 200,
                MinValue = 120,
                Value = 150,
                ScaleLinesMajorStepValue = 20,
                ScaleLinesMinorNumOf = 4,
                PointerColor = Color.Blue,
                PointerBulb = true,
                ScalePosition = ScalePosition.Both,
                Orientation = Orientation.Horizontal
            };
            // A 2x2 background with two distinct pixels lets AssertDrawsTheSame notice if the
            // image is lost or altered by the round trip.
            Bitmap background = new Bitmap(2, 2);
            background.SetPixel(0, 0, Color.Yellow);
            background.SetPixel(1, 1, Color.Cyan);
            saved.BackgroundImage = background;
            saved.GaugeRanges.Add(new LinearGaugeRange(Color.Green, 120, 140));
            saved.GaugeRanges.Add(new LinearGaugeRange(Color.Orange, 150, 200));
            saved.GaugeLabels.Add(new GaugeLabel()
            {
                Text = "Load",
                Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold),
                Color = Color.Purple,
                Position = new Point(30, 10)
            });
            string xml;
            saved.Save(out xml);

            LinearGauge loaded = new LinearGauge();
            loaded.Load(ref xml);
            Assert.Equal(Orientation.Horizontal, loaded.Orientation);
            // Size follows the loaded orientation, 350x150 as on the saved gauge.
            Assert.Equal(new Size(350, 150), loaded.Size);
            // The saved minimum lies above a new gauge's maximum.
            Assert.Equal(120, loaded.MinValue);
            // 150 lies above a new gauge's maximum 100, so this passes only if the loaded limits
            // are in place before the value is taken.
            Assert.Equal(150, loaded.Value);
            Assert.Equal(new[] { "GaugeRange1", "GaugeRange2" }, loaded.GaugeRanges.Cast<LinearGaugeRange>().Select(r => r.Name));
            // A start of 150 also lies above a new gauge's maximum, so the range must keep it
            // while its owner's limits are loaded.
            Assert.Equal(150, loaded.GaugeRanges[1].StartValue);
            Assert.Equal(saved.GaugeLabels[0].Font, loaded.GaugeLabels[0].Font);
            Assert.Equal(new Point(30, 10), loaded.GaugeLabels[0].Position);
            AssertDrawsTheSame(saved, loaded);
        }

        [Fact]
        public void SettingsGoThroughFileStreamAndDocument()
        {
            // A DerivedGauge is loaded into plain LinearGauges and the other way round, so the
            // saved settings must not be tied to the concrete type.
            LinearGauge saved = new DerivedGauge() { Value = 75, BackgroundImage = null };
            string path = Path.GetTempFileName();
            saved.Save(path);
            LinearGauge fromFile = new LinearGauge();
            fromFile.Load(path);
            File.Delete(path);

            MemoryStream stream = new MemoryStream();
            // The stream goes from Save to Load without rewinding, so the two calls must leave or
            // set its position at the start of the data.
            saved.Save(stream);
            LinearGauge fromStream = new DerivedGauge();
            fromStream.Load(stream);

            XmlDocument document = new XmlDocument();
            saved.Save(document);
            LinearGauge fromDocument = new LinearGauge();
            fromDocument.Load(document);

            Assert.Equal(75, fromFile.Value);
            Assert.Equal(75, fromStream.Value);
            Assert.Equal(75, fromDocument.Value);
            // A null background comes back null rather than as an image.
            Assert.Null(fromDocument.BackgroundImage);
        }

        [Fact]
        public void LoadRefusesWhatItCannotRead()
        {
            LinearGauge gauge = new LinearGauge();
            Assert.Throws<FileNotFoundException>(() => gauge.Load(Path.Combine(Path.GetTempPath(), "no-such-gauge.xml")));
            // An empty stream read through GZipStream yields no data at all, which Load reports as
            // EndOfStreamException.
            Assert.Throws<EndOfStreamException>(() => gauge.Load(new GZipStream(new MemoryStream(), CompressionMode.Decompress)));

            gauge.GaugeRanges.Add(new LinearGaugeRange(Color.Green, 0, 60));
            string xml;
            gauge.Save(out xml);
            // The range list is handed a label.
            xml = xml.Replace("Gauges.LinearGaugeRange>", "Gauges.GaugeLabel>");
            // Load must reject the label element in the range list with XmlException rather than
            // take it as a range.
            Assert.Throws<XmlException>(() => new LinearGauge().Load(ref xml));
        }

        [Fact]
        public void SaveImageWritesTheGaugeInTheFormatAsked()
        {
            LinearGauge gauge = new LinearGauge();
            string path = Path.GetTempFileName();
            // The format is checked by the RawFormat GUID rather than the file name, since
            // GetTempFileName gives a .tmp name whatever the format.
            gauge.SaveImage(path, ImageFormat.Bmp);
            using (Image image = Image.FromFile(path))
            {
                Assert.Equal(ImageFormat.Bmp.Guid, image.RawFormat.Guid);
                Assert.Equal(gauge.Size, image.Size);
            }
            File.Delete(path);
        }

        [Fact]
        public void PrintMakesOnePageWithTheGaugeCentred()
        {
            LinearGauge gauge = new LinearGauge() { PointerColor = Color.Blue };
            // PreviewPrintController renders pages to images instead of a printer, so the printed
            // page can be inspected.
            PreviewPrintController controller = new PreviewPrintController();
            gauge.Printing.PrintController = controller;
            gauge.Printing.Print();

            PreviewPageInfo page = Assert.Single(controller.GetPreviewPageInfo());
            Bitmap image = (Bitmap)page.Image;
            // The default pointer pixel 90,250 is looked for shifted by half the page's free width
            // and height, which is where a centred gauge puts it.
            int left = (image.Width - gauge.Width) / 2, top = (image.Height - gauge.Height) / 2;
            Assert.True(Is(image, left + 90, top + 250, Color.Blue));
            // A blue pixel at the unshifted spot would mean the gauge was drawn at the page's
            // corner.
            Assert.False(Is(image, 90, 250, Color.Blue));
        }

        // Runs start, which shows a form and waits for it to close, and gives back the forms open
        // once it is idle with their visible controls; those forms are then closed.
        static Control[] ShowAndClose(Action start)
        {
            Control[] shown = null;
            EventHandler idle = null;
            // The handler removes itself first so it runs only once; closing every open form ends
            // the modal loop or Application.Run inside start and lets start return.
            idle = (sender, e) =>
            {
                Application.Idle -= idle;
                Form[] forms = Application.OpenForms.Cast<Form>().ToArray();
                // Forms and their visible direct children are collected before the forms are
                // closed, since closed forms leave Application.OpenForms.
                shown = forms.Concat(forms.SelectMany(form => form.Controls.Cast<Control>().Where(control => control.Visible))).ToArray();
                foreach (Form form in forms)
                    form.Close();
            };
            Application.Idle += idle;
            start();
            return shown;
        }

        [Fact]
        public void PreviewShowsTheGaugeInAPrintPreviewDialog()
        {
            LinearGauge gauge = new LinearGauge();
            Control[] shown = ShowAndClose(gauge.Printing.Preview);
            // The dialog's Document must be the gauge's own Printing object.
            Assert.Same(gauge.Printing, Assert.Single(shown.OfType<PrintPreviewDialog>()).Document);
        }

        [Fact]
        public void ExampleOpensAFormWithAGaugeRangesAndALabel()
        {
            // Example.exe is loaded from the test assembly's folder and its entry point is invoked
            // with no arguments, matching Main's empty parameter list.
            MethodInfo main = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe")).EntryPoint;
            Control[] shown = ShowAndClose(() => main.Invoke(null, null));
            // Exactly one LinearGauge must be among the visible controls, holding the example's
            // two ranges and one label.
            LinearGauge gauge = Assert.Single(shown.OfType<LinearGauge>());
            Assert.Equal(2, gauge.GaugeRanges.Count);
            Assert.Single(gauge.GaugeLabels);
        }
    }
}
