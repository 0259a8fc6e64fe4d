/*
 * Collects per-sprite timing samples in ticks and writes them out as an HTML line chart. Samples
 * come in through Record, which feeds one Record object per ID. Update and report generation both
 * call Purge, which keeps only the IDs with the largest tick totals. SaveReport writes a
 * timestamped file beside the executable, built by GetHtmlCode, which turns each remaining record
 * into a Highcharts series through GetSeries. Three shared trackers, for sprites, drawing and the
 * update step, are created lazily on first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Reflection;

namespace Owlboy
{
    public class PerformanceTracker
    {
        /// <summary>
        /// Upper bound on records kept after a purge; the largest totals win.
        /// </summary>
        private const int TargetRecords = 20;

        private const int PurgeFrequency = 2000;
        private const int RecordFrequency = 10;
        private const int MinTicks = 80;

        /// <summary>
        /// Keyed by sprite ID, so each ID has one Record and the report lists series in sorted key
        /// order.
        /// </summary>
        private SortedList<string, Record> records;
        private Queue<Double> times;

        private string title;

        private int m_counter;

        private static PerformanceTracker m_sprites;
        /// <summary>
        /// Created on first access and then shared; Draw and Step below work the same way.
        /// </summary>
        public static PerformanceTracker Sprites
        {
            get
            {
                return m_sprites ?? (m_sprites = new PerformanceTracker("Sprites"));
            }
        }

        private static PerformanceTracker m_draw;
        public static PerformanceTracker Draw
        {
            get
            {
                return m_draw ?? (m_draw = new PerformanceTracker("Draw"));
            }
        }

        private static PerformanceTracker m_update;
        /// <summary>
        /// The instance behind Step is titled "Update", so its report files and series names carry
        /// that title.
        /// </summary>
        public static PerformanceTracker Step
        {
            get
            {
                return m_update ?? (m_update = new PerformanceTracker("Update"));
            }
        }



        public PerformanceTracker(string title)
        {
            this.title = title;
            records = new SortedList<string, Record>();
            times = new Queue<double>();
            Counter = 0;
        }

        private int Counter 
        {
            get 
            {
                return m_counter;
            }
            set 
            {
                m_counter = value;
            }
        }

        public void Update(Double gameTime)
        {
            // Purging happens only when the counter is a multiple of PurgeFrequency; the game time
            // is queued either way.
            if (m_counter % PurgeFrequency == 0)
            {
                Purge();
            }

            times.Enqueue(gameTime);
        }

        public void Record(string spriteID, long ticks)
        {
            if (spriteID == null)
            {
                return;
            }

            // Samples are stored only when the counter is a multiple of RecordFrequency; otherwise
            // the call does nothing.
            if (Counter % RecordFrequency == 0)
            {
                if (!records.ContainsKey(spriteID))
                {
                    var rec = new Record(spriteID);
                    rec.AddTick(ticks);
                    records.Add(spriteID, rec);
                }
                else
                {
                    records[spriteID].AddTick(ticks);
                }
            }
        }

        public void SaveReport()
        {
            // The report folder is the executable's folder: the executable's file name is stripped
            // from the assembly path and a PerfLogs subfolder is added.
            var folder = Assembly.GetExecutingAssembly().Location;
            folder = folder.Replace("Owlboy.exe", "");
            folder += "PerfLogs\\";

            Directory.CreateDirectory(folder);
            DirectoryInfo dir = new DirectoryInfo(folder);
            // Listed before the new report is written, so the new file is never a candidate for
            // deletion.
            FileInfo[] files = dir.GetFiles();

            DateTime now = System.DateTime.Now;
            // Each save writes one file, named with the title, "-report-" and a year-to-second
            // timestamp; two saves of the same tracker within one second write to the same file.
            folder = folder + title + "-report-" +
                now.ToString("yyyyMMddHHmmss") + ".html";

            FileInfo oldest = null;
            DateTime oldestDate = DateTime.MaxValue;

            foreach (FileInfo f in files)
            {
                // The file with the earliest last-write time is picked only when more than five
                // files are already present, and only that one file is deleted per save.
                if (files.Length > 5 && f.LastWriteTimeUtc < oldestDate)
                {
                    oldest = f;
                    oldestDate = f.LastWriteTimeUtc;
                }
            }

            if (oldest != null)
            {
                oldest.Delete();
            }

            File.WriteAllText(folder, GetHtmlCode());
        }

        private void Purge()
        {

            // Records compare larger TotalTicks first, so sorting by that comparison puts the
            // heaviest at the front and only the first TargetRecords survive. With 20 or fewer
            // records nothing changes.
            if (records.Count > TargetRecords)
            {
                var recordList = records.Values.ToList();
                recordList.TimSort();
                records.Clear();
                for (int i = 0; i < TargetRecords; i++)
                {
                    var r = recordList[i];
                    var id = r.ID;
                    if (!records.ContainsKey(id))
                    {
                        records.Add(id, r);
                    }
                    else
                    {
                        records[id] = r;
                    }
                }
            }

        }

        private string GetHtmlCode()
        {
            Purge();

            List<string> series = records.Keys.Select(GetSeries).ToList();
            string seriesXP = "";

            // Series are joined with commas, none after the last, to form the body of a JavaScript
            // array.
            for (int i = 0; i < series.Count; i++)
            {
                var s = series[i];
                seriesXP += s;
                if (i != series.Count - 1)
                {
                    seriesXP += ",";
                }
            }

            // Braces in the page are doubled for string.Format, and the single {0} receives the
            // joined series list. The page loads jQuery and Highcharts from their public hosts
            // when opened.
            var htc = string.Format(@"
<!DOCTYPE html>
<html>
<head>
<meta http-equiv=""content-type"" content=""text/html; charset=UTF-8"">
<title> - jsFiddle demo</title>
  
<script type=""text/javascript"" src=""http://code.jquery.com/jquery-1.9.1.js""></script>

<script type=""text/javascript"">//<![CDATA[ 
    $(function () {{
            $('#container').highcharts({{
                chart: {{
                    zoomType: 'x',
                    spacingRight: 20,
                    type: 'line'
                }},
                title: {{
                    text: 'Ticks over time'
                }},
                subtitle: {{
                    text: document.ontouchstart === undefined ?
                        'Click and drag in the plot area to zoom in' :
                        'Drag your finger over the plot to zoom in'
                }},
                xAxis: {{
                    type: 'linear',
                    maxZoom: 20, // fourteen days
                    title: {{
                        text: null
                    }}
                }},
                yAxis: {{
                    type: 'logarithmic',
                    title: {{
                        text: 'Ticks'
                    }}
                }},
                tooltip: {{
                    shared: true
                }},
                legend: {{
                    enabled: false
                }},
                plotOptions: {{
                    line: {{
                        fillColor: {{
                            linearGradient: {{ x1: 0, y1: 0, x2: 0, y2: 1}},
                            stops: [
                                [0, Highcharts.getOptions().colors[0]],
                                [1, Highcharts.Color(Highcharts.getOptions().colors[0]).setOpacity(0).get('rgba')]
                            ]
                        }},
                        lineWidth: 1,
                        marker: {{
                            enabled: false
                        }},
                        shadow: false,
                        states: {{
                            hover: {{
                                lineWidth: 1
                            }}
                        }},
                        threshold: null
                    }}
                }},
    
                series: [{0}]
            }});
        }});
    //]]>  

</script>

</head>
<body>
<script src=""http://code.highcharts.com/highcharts.js""></script>
<script src=""http://code.highcharts.com/modules/exporting.js""></script>
<div id=""container"" style=""min-width: 400px; height: 400px; margin: 0 auto""></div>
</body>
</html>"
            , seriesXP);


            return htc;
        }

        private string GetSeries(string id)
        {
            var record = records[id];

            string sUnderscored = title + "-" + record.ID;
            // Backslashes and single quotes are escaped because the name goes inside a
            // single-quoted JavaScript string: title Draw and ID a'b become Draw-a\'b.
            sUnderscored = sUnderscored.Replace("\\", "\\\\").Replace("'", "\\'");

            // Always MaxCount values, zero-padded at the front, so every series has the same
            // length.
            var things = record.GetTicksList();


            string thingsXP = "";

            for (int j = 0; j < things.Count; j++)
            {
                var t = things[j];
                thingsXP += t.ToString(CultureInfo.InvariantCulture);
                if (j != things.Count - 1)
                {
                    thingsXP += ",";
                }
            }

            string result = string.Format(@"{{
                type: 'line',
                name: '{0}',
                data: [
                    {1}
                ]
            }}", sUnderscored, thingsXP);

            return result;
        }
    }
}
