/*
 * Holds the program's settings, the reply returned by its service, shared serialization helpers
 * and a few styled WinForms controls. miServiceHelper.GetSetup loads miTorraRoSetup from the XML
 * file TorraRo.cfg in the application's base directory and writes a default file when none exists;
 * SaveSetup overwrites that same file with the same serializer type, so the two must keep the path
 * and type in step. The two JSON helpers share one set of date and culture settings, so text
 * written by JsonSerializeObject reads back through JsonDeserializeObject, which can also take
 * extra converters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TorraRo
{
    /// <summary>
    /// Settings persisted as XML. OnDeserialization runs only when a formatter that honours
    /// IDeserializationCallback, such as BinaryFormatter, has rebuilt the object; it puts a default
    /// EftSetup in place when the stored data had none.
    /// </summary>
    [Serializable()]
    public class miTorraRoSetup : System.Runtime.Serialization.IDeserializationCallback
    {
        /// <summary>
        /// XmlSerializer calls this parameterless constructor before it sets any element, so an
        /// element missing from TorraRo.cfg keeps the default set here rather than becoming null.
        /// </summary>
        public miTorraRoSetup()
        {
            LanguageCode = "el-GR";
            LogLevel = 0;
            ServiceUrl = "http://localhost:9871/";
            FiscalSetup = new FiscalFiles.miFiscalSetting();
            PrintingChannels = new List<miPrintingChannel>();
            EftSetup = new Efts.miEftPosSetting();
        }

        [System.Xml.Serialization.XmlElement()]
        public string LanguageCode { get; set; }

        [System.Xml.Serialization.XmlElement()]
        public short LogLevel { get; set; }

        [System.Xml.Serialization.XmlElement()]
        public string ServiceUrl { get; set; }

        [System.Xml.Serialization.XmlElement()]
        public FiscalFiles.miFiscalSetting FiscalSetup { get; set; }

        /// <summary>
        /// It has no XmlElement attribute, but as a public read/write property it is still written
        /// and read by XmlSerializer under its own name.
        /// </summary>
        public Efts.miEftPosSetting EftSetup { get; set; }

        [System.Xml.Serialization.XmlElement()]
        public List<miPrintingChannel> PrintingChannels { get; set; }

        public void OnDeserialization(object sender)
        {
            if (this.EftSetup == null)
            {
                this.EftSetup = new Efts.miEftPosSetting();
            }
        }
    }

    [Serializable()]
    public class miPrintingChannel
    {
        public short ID { get; set; }

        public string PrinterName { get; set; }
    }

    /// <summary>
    /// Carries both XML and DataContract attributes, so its three members keep the same names in
    /// either serializer. OK starts false, so a reply counts as success only where it is set
    /// explicitly.
    /// </summary>
    [Serializable()]
    [System.Runtime.Serialization.DataContract()]
    public class miTorraRoServiceResponse
    {
        public miTorraRoServiceResponse()
        {
            OK = false;
        }
        [System.Xml.Serialization.XmlElement()]
        [System.Runtime.Serialization.DataMember()]
        public bool OK { get; set; }

        [System.Xml.Serialization.XmlElement()]
        [System.Runtime.Serialization.DataMember()]
        public string Error { get; set; }

        [System.Xml.Serialization.XmlElement()]
        [System.Runtime.Serialization.DataMember()]
        public string Result { get; set; }
    }

    class miServiceHelper
    {
        /// <summary>
        /// Appends the endpoint name after exactly one slash: "base" and "base/" both become
        /// "base/TorraRoService". url must not be null, because EndsWith is called on it.
        /// </summary>
        public static string GetServiceAddress(string url)
        {
            string uri = url;

            if (!uri.EndsWith(@"/"))
            {
                uri += @"/";
            }

            uri += "TorraRoService";
            return uri;
        }

        /// <summary>
        /// Always returns a setup and never null. A missing file is created with defaults and those
        /// defaults are returned. A file that cannot be opened or parsed gives defaults without
        /// being rewritten, so the bad file stays until SaveSetup replaces it.
        /// </summary>
        public static miTorraRoSetup GetSetup()
        {
            miTorraRoSetup setup = null;
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TorraRo.cfg");
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(miTorraRoSetup));
            if (!File.Exists(fileName))
            {
                setup = new miTorraRoSetup();
                // This write is outside any try, so a failure to create the file (for example, a
                // read-only folder) propagates to the caller.
                using (FileStream tempFileStream = new FileStream(fileName, FileMode.Create))
                {
                    xmlSerializer.Serialize(tempFileStream, setup);
                }
            }
            else
            {
                try
                {
                    // FileShare.Read lets other readers open the file at the same time, but not a
                    // writer such as SaveSetup.
                    using (FileStream tempFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        setup = (miTorraRoSetup)xmlSerializer.Deserialize(tempFileStream);
                        tempFileStream.Close();
                    }
                }
                catch
                {
                    // Any exception, whether an I/O error or malformed XML, falls back to defaults
                    // here.
                    setup = new miTorraRoSetup();
                }
            }

            return setup;
        }

        public static void SaveSetup(miTorraRoSetup setup)
        {
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TorraRo.cfg");
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(miTorraRoSetup));
            // FileMode.Create truncates an existing file, so the whole file is replaced by the
            // serialized setup.
            using (FileStream tempFileStream = new FileStream(fileName, FileMode.Create))
            {
                xmlSerializer.Serialize(tempFileStream, setup);
            }
        }

        /// <summary>
        /// Uses the same settings as JsonSerializeObject. Dates are read and written in the
        /// invariant culture, as seconds with three fractional digits and no zone suffix, and with
        /// Unspecified kind, so no time-zone conversion happens on either side. When converters are
        /// given, they replace the settings' converter list.
        /// </summary>
        public static T JsonDeserializeObject<T>(string data, List<Newtonsoft.Json.JsonConverter> converters = null)
        {
            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();

            settings.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat;
            settings.Culture = System.Globalization.CultureInfo.InvariantCulture;
            settings.DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Unspecified;
            settings.DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff";
            if (converters != null)
            {
                settings.Converters = converters;
            }
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(data, settings);
            return result;
        }

        public static string JsonSerializeObject(object graph)
        {
            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();

            settings.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat;
            settings.Culture = System.Globalization.CultureInfo.InvariantCulture;
            settings.DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Unspecified;
            settings.DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff";
            string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(graph, settings);

            return jsonString;
        }

        /// <summary>
        /// When compresses is true, data must be a GZip stream wrapping a BinaryFormatter payload,
        /// which is read through the GZipStream. Passing false for leaveOpen makes disposing the
        /// GZipStream close the MemoryStream as well.
        /// </summary>
        public static object Deserialize(byte[] data, bool compresses)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            if (compresses)
            {
                using (MemoryStream tempMemoryStream = new MemoryStream(data))
                using (System.IO.Compression.GZipStream gzipStream = new System.IO.Compression.GZipStream(tempMemoryStream, System.IO.Compression.CompressionMode.Decompress, false))
                {
                    tempMemoryStream.Position = 0L;
                    data = null;
                    return binFormatter.Deserialize(gzipStream);
                }
            }
            else
            {
                using (MemoryStream tempMemoryStream = new MemoryStream(data))
                {
                    return binFormatter.Deserialize(tempMemoryStream);
                }
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException when the root object of the graph is not a T.
        /// </summary>
        public static T Deserialize<T>(byte[] data, bool compresses)
        {
            return (T)miServiceHelper.Deserialize(data, compresses);
        }
    }
    class miComboClass : List<miComboItem>
    {
    }

    class miComboItem
    {
        public string ID { get; set; }

        public string Caption { get; set; }

        public miComboItem()
        {
        }

        /// <summary>
        /// An empty or null caption falls back to the id: ("7", "") gives Caption "7", so the item
        /// always has visible text.
        /// </summary>
        public miComboItem(string id, string caption)
        {
            this.ID = id;
            if (!string.IsNullOrEmpty(caption))
            {
                this.Caption = caption;
            }
            else
            {
                this.Caption = id;
            }
        }
    }

    /// <summary>
    /// After the native paint, draws a one-pixel ActiveBorder frame and a vertical separator left
    /// of the drop-down button. buttonWidth is read from the system metric when the control is
    /// constructed.
    /// </summary>
    class miComboBox : System.Windows.Forms.ComboBox
    {
        const int WM_PAINT = 0x000F;

        int buttonWidth = SystemInformation.HorizontalScrollBarArrowWidth;

        public miComboBox()
        {
            this.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.BackColor = SystemColors.Window;
            this.FormattingEnabled = true;
        }

        protected override void WndProc(ref Message m)
        {
            // The base paint runs first so the frame and separator are drawn over it; drawn before
            // it, they would be painted over.
            base.WndProc(ref m);

            if (m.Msg == WM_PAINT && this.DropDownStyle != ComboBoxStyle.Simple)
            {
                using (Graphics g = Graphics.FromHwnd(Handle))
                {
                    using (Pen p = new Pen(System.Drawing.SystemColors.ActiveBorder))
                    {
                        // DrawRectangle includes the far edge, so Width - 1 and Height - 1 keep
                        // the frame within pixels 0..Width-1.
                        g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
                        // In Popup style the line moves one pixel left. With Width 120 and
                        // buttonWidth 17, x = 120 - 17 - 1 = 102.
                        int offset = this.FlatStyle == FlatStyle.Popup ? 1 : 0;
                        g.DrawLine(p, Width - buttonWidth - offset, 0, Width - buttonWidth - offset, Height);
                    }
                }
            }

        }
    }

    class miButton : System.Windows.Forms.Button
    {
        public miButton()
        {
            this.BackColor = SystemColors.ButtonFace;
            // With visual styles active, the ButtonFace BackColor shows only when
            // UseVisualStyleBackColor is false.
            this.UseVisualStyleBackColor = false;
        }
    }
}
