/*
 * Renders a small 110 by 90 pixel column chart as PNG into memory. GenerateChart takes seven
 * randomly sized items from GetPrices and adds one column per item to a series tied to the chart
 * area ca1. Chart and area get transparent backgrounds and hidden grid lines. Each call replaces
 * the chart property, and the returned stream is rewound for reading. Price is the label and count
 * pair behind each column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.DataVisualization.Charting;
using System.IO;
using System.Web.UI.DataVisualization;

namespace DaltaVik.CustomerUI.Domain
{
   
    public class MIFChart
    {
        /// <summary>
        /// Seeded from the clock ticks cast to int, so instances created at different times draw
        /// different sequences.
        /// </summary>
        private Random r = new Random((int)DateTime.Now.Ticks);
        public Chart chart { get; set; }

        public MemoryStream GenerateChart()
        {
            List<Price> orders = GetPrices().ToList();

            //create a new chart for asp.net and
            //set the color and pallete so that
            //the chart background does not get the
            //border and background colors
            chart = new Chart();
            chart.BackColor = System.Drawing.Color.Transparent;
            chart.BorderSkin.SkinStyle = BorderSkinStyle.None;
            chart.BorderlineDashStyle = ChartDashStyle.Solid;
            chart.Palette = ChartColorPalette.None;
            chart.BorderlineWidth = 0;
            chart.Width = System.Web.UI.WebControls.Unit.Pixel(110);
            chart.Height = System.Web.UI.WebControls.Unit.Pixel(90);
            //adding a column series with one point per item
            Series series1 = new Series("Series1");
            // Must match the name given to the chart area created below.
            series1.ChartArea = "ca1";
            series1.ChartType = SeriesChartType.Column;
            series1.BorderColor = System.Drawing.Color.FromArgb(180, 26, 59, 105);

                foreach (var itm in orders)
                    series1.Points.Add(new DataPoint() { AxisLabel = itm.Model, YValues = new double[] { itm.Count } });
          
            chart.Series.Add(series1);
            //Here we set up the chart area with a transparent
            //background and no grid lines
            ChartArea ca1 = new ChartArea("ca1");
            ca1.BackColor = System.Drawing.Color.Transparent;
            ca1.AxisY.IsMarginVisible = false;
            ca1.AxisY.IsInterlaced = false;
            ca1.AxisY.MajorGrid.LineColor = System.Drawing.Color.Transparent;

            ca1.AxisX.IsInterlaced = false;
            ca1.AxisX.IsMarginVisible = false;
            ca1.AxisX.MajorGrid.LineColor = System.Drawing.Color.Transparent;
            chart.ChartAreas.Add(ca1);

            //Finaly when all is done we save the byte stream to a memory stream and return it.
            MemoryStream ms = new MemoryStream();
            chart.SaveImage(ms, ChartImageFormat.Png);
            // Rewinds so the reader starts at the first PNG byte, not at the end where saving left
            // the position.
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            return ms;

        }

        //Method for getting some random data for the chart
        private IEnumerable<Price> GetPrices()
        {
            // Yields models 1 through 7, each with a count from 5 to 29, since Next excludes its
            // upper bound.
            var i = 1;
            while (i < 8)
            {
                yield return
                    new Price() { Model = "Model " + i.ToString(), Count = r.Next(5, 30) };
                i++;
            }
        }

        
    }
    
    public class Price
    {
        public string Model { get; set; }
        public double Count { get; set; }
    }
}
