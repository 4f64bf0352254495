using System.Drawing;
using System.IO;
using ChartsDN;
using Xunit;

namespace Tests
{
    public class ChartsDNTests
    {
        const string TwoSeries = "<TITLE>t</TITLE><WIDTH>300</WIDTH><HEIGHT>200</HEIGHT><SERIESCOUNT>2</SERIESCOUNT>"
            + "<Obj-Series><NAME>up</NAME><POINTCOUNT>2</POINTCOUNT><Obj-Point><X>0</X><Y>0</Y></Obj-Point><Obj-Point><X>10</X><Y>5.5</Y></Obj-Point></Obj-Series>"
            + "<Obj-Series><NAME>down</NAME><POINTCOUNT>2</POINTCOUNT><Obj-Point><X>0</X><Y>5.5</Y></Obj-Point><Obj-Point><X>10</X><Y>0</Y></Obj-Point></Obj-Series>";

        /// <summary>
        /// Each call makes a new random directory but not the file, so a test can check afterwards
        /// whether anything was written there.
        /// </summary>
        static string TempPng()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "chart.png");
        }

        /// <summary>
        /// Matches exact ARGB values, alpha included, so blended edge pixels of another shade are
        /// not counted.
        /// </summary>
        static int CountPixels(Bitmap bmp, Color c)
        {
            int n = 0;
            for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                    if (bmp.GetPixel(x, y).ToArgb() == c.ToArgb())
                        n++;
            return n;
        }

        [Fact]
        public void TwoSeriesDescriptionGivesPngWithBothLines()
        {
            string file = TempPng();
            string err = "";
            new CreateChartsClass().CreateGraphicForReportFromXML("<FILE>" + file + "</FILE>" + TwoSeries, ref err);
            Assert.Equal("", err);
            using (Bitmap bmp = new Bitmap(file))
            {
                Assert.Equal(300, bmp.Width);
                Assert.Equal(200, bmp.Height);
                // Each series' line crosses the plot: well over its 130 pixels' width in its colour.
                Assert.True(CountPixels(bmp, Color.Blue) > 200);
                Assert.True(CountPixels(bmp, Color.Red) > 200);
            }
        }

        /// <summary>
        /// Cases: empty input, an unclosed SERIESCOUNT, a series with no points, an empty FILE, and
        /// a path below chart.png, which does not exist.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("<FILE>{0}</FILE><SERIESCOUNT>2")]
        [InlineData("<FILE>{0}</FILE><SERIESCOUNT>1</SERIESCOUNT><Obj-Series><NAME>a</NAME><POINTCOUNT>0</POINTCOUNT></Obj-Series>")]
        [InlineData("<FILE></FILE>" + TwoSeries)]
        [InlineData("<FILE>{0}/no-such-dir/x.png</FILE>" + TwoSeries)]
        public void BadDescriptionSetsErrAndWritesNoFile(string xml)
        {
            string file = TempPng();
            string err = "";
            // Only the cases holding {0} get the temp path.
            new CreateChartsClass().CreateGraphicForReportFromXML(xml.Replace("{0}", file), ref err);
            Assert.NotEqual("", err);
            Assert.False(File.Exists(file));
        }
    }
}
