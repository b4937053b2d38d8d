/*
 * Draws the sales-per-hour chart as a PNG file. Bars and the orange line are summed per time slot
 * from Series_01 and Series_02. The Rows lists already hold one value per slot and are plotted by
 * index. All values share one vertical scale from zero to their maximum.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
    public static class ImageProcessor
    {
        /// <summary>
        /// With these margins the plot area is 810 by 330 pixels.
        /// </summary>
        private const int Width = 900;
        private const int Height = 420;
        private const int Left = 70;
        private const int Right = 20;
        private const int Top = 40;
        private const int Bottom = 50;

        /// <summary>
        /// Draws the sales-per-hour chart as a PNG named result.Date in the folder
        /// Constants.IMAGE_LOCATION_PATH of the web application: per time slot of _x, the turnover
        /// of Series_01 (bars) and Series_02 (line), and the rows of the extra series (lines).
        /// Returns the file's path.
        /// </summary>
        public static string CreateImage(ChartResult result)
        {
            // Each label is parsed with the server's current culture, and a label that cannot be
            // parsed throws.
            var slots = result._x.Select(DateTime.Parse).ToList();
            var series = new List<KeyValuePair<Color, List<decimal>>>
            {
                new KeyValuePair<Color, List<decimal>>(Color.DarkOrange, slots.Select(s => Sum(result.Series_02, s)).ToList()),
                new KeyValuePair<Color, List<decimal>>(Color.SeaGreen, result.Rows_02),
                new KeyValuePair<Color, List<decimal>>(Color.MediumPurple, result.Rows_03),
                new KeyValuePair<Color, List<decimal>>(Color.Firebrick, result.Rows_04)
            };
            var bars = slots.Select(s => Sum(result.Series_01, s)).ToList();

            // DefaultIfEmpty gives 0 when there are no slots and no values.
            var max = bars.Concat(series.SelectMany(x => x.Value)).DefaultIfEmpty(0).Max();
            if (max <= 0)
            {
                // A scale of 1 keeps the division in y from dividing by zero when every value is
                // zero or below.
                max = 1;
            }

            var folder = HostingEnvironment.MapPath(Constants.IMAGE_LOCATION_PATH);
            Directory.CreateDirectory(folder);
            // result.Date is used unchanged as the file name.
            var file = Path.Combine(folder, result.Date);

            using (var bitmap = new Bitmap(Width, Height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 8))
            {
                graphics.Clear(Color.White);
                var plotWidth = Width - Left - Right;
                var plotHeight = Height - Top - Bottom;
                // Each slot gets an equal share of the width, so 24 slots give 810 / 24 = 33.75
                // pixels.
                var step = slots.Count == 0 ? plotWidth : (float)plotWidth / slots.Count;
                // The mapping maps max to pixel 40, 0 to pixel 370 and max / 2 to pixel 205.
                Func<decimal, float> y = v => Top + plotHeight - (float)(v / max) * plotHeight;

                graphics.DrawLine(Pens.Black, Left, Top, Left, Top + plotHeight);
                graphics.DrawLine(Pens.Black, Left, Top + plotHeight, Left + plotWidth, Top + plotHeight);
                // Five grid lines mark 0, 1/4, 1/2, 3/4 and the full maximum, with each label
                // raised 6 pixels.
                for (int i = 0; i <= 4; i++)
                {
                    var value = max * i / 4;
                    graphics.DrawLine(Pens.LightGray, Left, y(value), Left + plotWidth, y(value));
                    graphics.DrawString(value.ToString("#,0"), font, Brushes.Black, 2, y(value) - 6);
                }

                for (int i = 0; i < slots.Count; i++)
                {
                    var x = Left + i * step;
                    // Each bar fills the middle 70% of its slot. At 33.75 pixels per slot, a bar
                    // is about 23.6 pixels wide and starts 5.06 pixels into the slot.
                    graphics.FillRectangle(Brushes.SteelBlue, x + step * 0.15f, y(bars[i]), step * 0.7f, Top + plotHeight - y(bars[i]));
                    // Only even slots get a time label, so 24 slots show 12 labels.
                    if (i % 2 == 0)
                    {
                        graphics.DrawString(slots[i].ToString("HH:mm"), font, Brushes.Black, x, Top + plotHeight + 4);
                    }
                }

                // DrawLines needs at least two points, and each point sits at the centre of its
                // slot.
                foreach (var line in series.Where(x => x.Value != null && x.Value.Count > 1))
                {
                    using (var pen = new Pen(line.Key, 2))
                    {
                        graphics.DrawLines(pen, line.Value.Select((v, i) => new PointF(Left + i * step + step / 2, y(v))).ToArray());
                    }
                }

                // The legend colours match the bars and the Rows_02..04 lines, and the orange
                // Series_02 line has no entry. Entries are 200 pixels apart from x = 70.
                var legend = new[] { result.LocationString_01, result.LocationString_02, result.LocationString_03, result.LocationString_04 };
                var colours = new[] { Color.SteelBlue, Color.SeaGreen, Color.MediumPurple, Color.Firebrick };
                for (int i = 0; i < legend.Length; i++)
                {
                    if (!string.IsNullOrEmpty(legend[i]))
                    {
                        using (var brush = new SolidBrush(colours[i]))
                        {
                            graphics.DrawString(legend[i], font, brush, Left + i * 200, 10);
                        }
                    }
                }

                bitmap.Save(file, ImageFormat.Png);
            }
            return file;
        }

        /// <summary>
        /// Points match on the time of day only, so 10:00 on two different dates both add to the
        /// 10:00 slot.
        /// </summary>
        private static decimal Sum(ChartSeries series, DateTime slot)
        {
            return series.Where(p => p.Key.TimeOfDay == slot.TimeOfDay).Sum(p => p.Value);
        }
    }
}
