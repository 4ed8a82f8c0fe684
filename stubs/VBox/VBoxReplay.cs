// Stand-in for the VBox device, the GPS data logger the app reads samples from: it replays a
// samples file at the file's sample rate on a background thread, one event per sample. The file
// is CSV: a header row naming the VBoxData members each column sets (SampleRateHz is needed), and
// optional CAN columns whose header starts with "CAN" and gives the channel's name and units.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Melmevo.DataSource;

namespace VBox
{
    public class VBoxSampleEventArgs : EventArgs
    {
        public VBoxSampleEventArgs(VBoxData data, List<CanChannel> canData)
        {
            Data = data;
            CanData = canData;
        }

        public VBoxData Data { get; private set; }
        /// <summary>
        /// The sample's CAN values in the file's column order; null when the file has none.
        /// </summary>
        public List<CanChannel> CanData { get; private set; }
    }

    public class VBoxReplay
    {
        private readonly List<VBoxSampleEventArgs> samples = new List<VBoxSampleEventArgs>();

        /// <summary>
        /// The headers of the file's CAN columns, in order.
        /// </summary>
        public List<string> CanChannelNames { get; } = new List<string>();

        public event EventHandler<VBoxSampleEventArgs> NewSample;

        public VBoxReplay(string fileName)
        {
            string[] lines = File.ReadAllLines(fileName);
            string[] headers = lines[0].Split(',');
            PropertyInfo[] members = new PropertyInfo[headers.Length];
            for (int column = 0; column < headers.Length; column++)
            {
                string header = headers[column].Trim();
                if (header.StartsWith("CAN", StringComparison.Ordinal))
                    CanChannelNames.Add(header);
                else
                    members[column] = typeof(VBoxData).GetProperty(header) ?? throw new InvalidDataException("No VBoxData member is named " + header);
            }
            for (int line = 1; line < lines.Length; line++)
            {
                if (lines[line].Trim().Length == 0)
                    continue;
                string[] fields = lines[line].Split(',');
                VBoxData data = new VBoxData();
                List<CanChannel> canData = CanChannelNames.Count > 0 ? new List<CanChannel>() : null;
                for (int column = 0; column < headers.Length; column++)
                {
                    if (members[column] == null)
                        canData.Add(new CanChannel(double.Parse(fields[column], CultureInfo.InvariantCulture)));
                    else
                        members[column].SetValue(data, Parse(members[column].PropertyType, fields[column].Trim()));
                }
                samples.Add(new VBoxSampleEventArgs(data, canData));
            }
        }

        private static object Parse(Type type, string text)
        {
            if (type == typeof(bool))
                return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            double value = double.Parse(text, CultureInfo.InvariantCulture);
            // The unit types (SpeedKilometresPerHour and the like) are made from a double.
            return type == typeof(double) ? value : type.GetMethod("op_Implicit", new[] { typeof(double) }).Invoke(null, new object[] { value });
        }

        /// <summary>
        /// Replays the samples once, in time, on a background thread.
        /// </summary>
        public void Start()
        {
            Thread thread = new Thread(() =>
            {
                foreach (VBoxSampleEventArgs sample in samples)
                {
                    NewSample?.Invoke(this, sample);
                    Thread.Sleep(TimeSpan.FromSeconds(1 / sample.Data.SampleRateHz));
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
