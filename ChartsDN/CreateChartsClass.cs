using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using ReqRespDNClient;

namespace ChartsDN
{
    /// <summary>
    /// Draws a report's chart from its description, an XMLArchive fragment out of the service's data exchange:
    /// FILE (the PNG to write), TITLE, WIDTH, HEIGHT (pixels, default 640x480), SERIESCOUNT, then one Obj-Series
    /// per series with NAME and POINTCOUNT, and in it one Obj-Point per point with X and Y (numbers).
    /// </summary>
    public class CreateChartsClass
    {
        static readonly Color[] m_colors = { Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple, Color.Teal };

        /// <summary>
        /// Never throws: every failure is reported through err. On success err is left as the
        /// caller passed it.
        /// </summary>
        public void CreateGraphicForReportFromXML(string xml, ref string err)
        {
            try
            {
                if (string.IsNullOrEmpty(xml))
                {
                    err = "No chart description";
                    return;
                }
                XMLArchive arch = new XMLArchive(eXMLArchiveMode.eLoad);
                arch.SetXML(xml);
                string file = "", title = "";
                uint width = 0, height = 0, seriesCount = 0;
                arch.ReadFromArchive("FILE", ref file, "");
                arch.ReadFromArchive("TITLE", ref title, "");
                // Missing WIDTH or HEIGHT gives 640x480.
                arch.ReadFromArchive("WIDTH", ref width, 640);
                arch.ReadFromArchive("HEIGHT", ref height, 480);
                arch.ReadFromArchive("SERIESCOUNT", ref seriesCount, 0);
                if (file.Length == 0)
                {
                    err = "No image file in the chart description";
                    return;
                }

                List<string> names = new List<string>();
                List<List<PointF>> series = new List<List<PointF>>();
                // The bounds start inverted, so the first point sets all four.
                float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
                for (uint s = 0; s < seriesCount; s++)
                {
                    using (new XMLStartElement(arch, "Obj-Series"))
                    {
                        string name = "";
                        uint pointCount = 0;
                        arch.ReadFromArchive("NAME", ref name, "");
                        arch.ReadFromArchive("POINTCOUNT", ref pointCount, 0);
                        List<PointF> points = new List<PointF>();
                        for (uint p = 0; p < pointCount; p++)
                        {
                            using (new XMLStartElement(arch, "Obj-Point"))
                            {
                                string x = "", y = "";
                                arch.ReadFromArchive("X", ref x, "");
                                arch.ReadFromArchive("Y", ref y, "");
                                // The invariant culture makes "1.5" parse the same under any
                                // locale. A missing or non-numeric X or Y throws and ends in err.
                                PointF pt = new PointF(float.Parse(x, CultureInfo.InvariantCulture), float.Parse(y, CultureInfo.InvariantCulture));
                                minX = Math.Min(minX, pt.X); maxX = Math.Max(maxX, pt.X);
                                minY = Math.Min(minY, pt.Y); maxY = Math.Max(maxY, pt.Y);
                                points.Add(pt);
                            }
                        }
                        names.Add(name);
                        series.Add(points);
                    }
                }
                // The bounds are still inverted only when no series held a point.
                if (minX > maxX)
                {
                    err = "No points in the chart description";
                    return;
                }
                // A flat range is widened by 1 so the scaling below never divides by zero. For
                // example, when every Y is 5 the axis runs 5..6 and the line lies on the bottom
                // edge.
                if (maxX == minX) maxX = minX + 1;
                if (maxY == minY) maxY = minY + 1;

                // At the default 640x480 the plot area is 470x420 starting at (50,30). That leaves
                // 120 px at the right for the legend.
                using (Bitmap bmp = new Bitmap((int)width, (int)height))
                using (Graphics g = Graphics.FromImage(bmp))
                using (Font font = new Font(FontFamily.GenericSansSerif, 8f))
                {
                    // Plot area, with room for the y labels at the left, the title above and the legend at the right.
                    RectangleF plot = new RectangleF(50, 30, width - 170, height - 60);
                    g.Clear(Color.White);
                    g.DrawString(title, font, Brushes.Black, plot.Left, 8);
                    g.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
                    g.DrawLine(Pens.Black, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
                    g.DrawString(maxY.ToString("G5", CultureInfo.InvariantCulture), font, Brushes.Black, 2, plot.Top - 6);
                    g.DrawString(minY.ToString("G5", CultureInfo.InvariantCulture), font, Brushes.Black, 2, plot.Bottom - 6);
                    g.DrawString(minX.ToString("G5", CultureInfo.InvariantCulture), font, Brushes.Black, plot.Left, plot.Bottom + 4);
                    g.DrawString(maxX.ToString("G5", CultureInfo.InvariantCulture), font, Brushes.Black, plot.Right - 30, plot.Bottom + 4);
                    for (int i = 0; i < series.Count; i++)
                    {
                        // Colours repeat after six series, so the seventh series is blue again.
                        using (Pen pen = new Pen(m_colors[i % m_colors.Length], 2))
                        {
                            // Linear mapping into the plot area. With X from 0 to 10 and a 470 px
                            // width, X=5 lands at 50+235=285. Y is flipped because pixel rows grow
                            // downward.
                            PointF[] pts = series[i].ConvertAll(pt => new PointF(plot.Left + (pt.X - minX) / (maxX - minX) * plot.Width,
                                plot.Bottom - (pt.Y - minY) / (maxY - minY) * plot.Height)).ToArray();
                            // A single point cannot form a line, so it is drawn as a 4 px dot. An
                            // empty series gets only its legend entry.
                            if (pts.Length > 1)
                                g.DrawLines(pen, pts);
                            else if (pts.Length == 1)
                                g.FillEllipse(pen.Brush, pts[0].X - 2, pts[0].Y - 2, 4, 4);
                            // Legend rows are 16 px apart, the first 6 px below the top of the
                            // plot.
                            float legendY = plot.Top + 16 * i + 6;
                            g.DrawLine(pen, plot.Right + 10, legendY, plot.Right + 30, legendY);
                            g.DrawString(names[i], font, Brushes.Black, plot.Right + 35, legendY - 6);
                        }
                    }
                    bmp.Save(file, ImageFormat.Png);
                }
            }
            catch (Exception e)
            {
                err = "CreateGraphicForReportFromXML: " + e.Message;
            }
        }
    }
}
