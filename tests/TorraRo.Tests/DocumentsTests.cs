/*
 * Drives the PRINTFILE and PRINTDOC commands through miTorraRoServiceHost.ExecuteCommand with JSON
 * argument arrays, after saving a setup with one printing channel, and then inspects the files
 * left in Printed/(printer) to see what each job held. Helpers build the receipt DataSet, the two
 * argument lists and a unique printer name, and each test saves its setup before it calls the
 * service. Further tests round-trip a typed DataSet through the converters, render the text to
 * sign with miDocReport.GetTextToSign, and drive SetupF and its modal printer picker with a timer
 * to check how channels are renumbered when saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using TorraRo.FiscalFiles;
using TorraRo.Reports;
using TorraRo.Service;
using Xunit;

namespace TorraRo.Tests
{
    /// <summary>
    /// PRINTFILE and PRINTDOC through the service with a saved TorraRo.cfg, the report rendering
    /// they rest on, and the printing channels of Setup. Each test prints to a printer of its own,
    /// so its jobs are the files of Printed/(printer).
    /// </summary>
    public class DocumentsTests
    {
        /// <summary>
        /// Short ASCII bytes that begin with the PDF header; each printed copy is compared byte for
        /// byte against them.
        /// </summary>
        private static readonly byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj << /Type /Catalog >> endobj\n%%EOF\n");

        /// <summary>
        /// Read from disk on each access, three folders above TestFiles.BaseDir, and passed as the
        /// template argument of PRINTDOC and of GetTextToSign.
        /// </summary>
        private static string Frx
        {
            get { return File.ReadAllText(Path.Combine(TestFiles.BaseDir, "..", "..", "..", "Receipt.frx")); }
        }

        /// <summary>
        /// A GUID in N format (32 hex digits, no hyphens) makes the printer name, and so its
        /// Printed folder, unique, so jobs of other tests never enter the counts.
        /// </summary>
        private static string NewPrinter()
        {
            return "TestPrinter-" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Saves a setup with exactly one printing channel, so any other channel number is either
        /// rejected or has no printer, which the refusal theory uses; the fiscal setting is
        /// replaced only when one is given.
        /// </summary>
        private static void SaveChannel(short id, string printer, miFiscalSetting fiscal = null)
        {
            miTorraRoSetup setup = new miTorraRoSetup();
            setup.PrintingChannels.Add(new miPrintingChannel { ID = id, PrinterName = printer });
            if (fiscal != null)
            {
                setup.FiscalSetup = fiscal;
            }
            TestFiles.SaveSetup(setup);
        }

        /// <summary>
        /// Sorting by path gives the order the tests treat as print order (files[0] is the first
        /// copy); a printer that never printed has no folder and gives an empty array instead of an
        /// exception.
        /// </summary>
        private static string[] Printed(string printer)
        {
            string folder = Path.Combine(TestFiles.BaseDir, "Printed", printer);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(p => p).ToArray() : new string[0];
        }

        /// <summary>
        /// One Company row of strings and two Lines rows; the first item ends in a character that
        /// ISO-8859-7 cannot hold, so encoding loss shows up in the rendered text. The ELine JSON
        /// travels in ExtendedProperties, and a null eLine leaves the key out entirely.
        /// </summary>
        private static DataSet Receipt(string eLine)
        {
            DataSet ds = new DataSet();
            DataTable company = ds.Tables.Add("Company");
            foreach (string column in new[] { "Name", "CopyDescr", "ReprintReason", "Total" })
            {
                company.Columns.Add(column, typeof(string));
            }
            company.Rows.Add("ΚΑΦΕΤΕΡΙΑ Η ΓΩΝΙΑ", "", "", "4.30");
            DataTable lines = ds.Tables.Add("Lines");
            lines.Columns.Add("Item", typeof(string));
            lines.Columns.Add("Amount", typeof(string));
            lines.Rows.Add("Καφές ☕", "2.50");
            lines.Rows.Add("Τσάι", "1.80");
            if (eLine != null)
            {
                ds.ExtendedProperties.Add("ELine", eLine);
            }
            return ds;
        }

        /// <summary>
        /// PRINTDOC arguments in order: the DataSet written with poDataSetConverter, the template,
        /// the culture, the channel, the fiscal flag, the copy count and the copy descriptions as a
        /// JSON array, then any extras. The whole list is serialized again, so the DataSet and the
        /// copy array travel as JSON strings inside a JSON array.
        /// </summary>
        private static miTorraRoServiceResponse PrintDoc(DataSet ds, string channel, string fiscal, string[] copies, params string[] more)
        {
            List<string> args = new List<string>
            {
                JsonConvert.SerializeObject(ds, new poDataSetConverter()), Frx, "en-US", channel, fiscal,
                copies.Length.ToString(), JsonConvert.SerializeObject(copies)
            };
            args.AddRange(more);
            return new miTorraRoServiceHost().ExecuteCommand("PRINTDOC", JsonConvert.SerializeObject(args));
        }

        /// <summary>
        /// PRINTFILE takes the file as Base64, a name ("invoice", which each job file ends with as
        /// invoice.pdf), the channel and the copy count, all as strings.
        /// </summary>
        private static miTorraRoServiceResponse PrintFile(byte[] data, string channel, string copies = "1")
        {
            string[] args = { Convert.ToBase64String(data), "invoice", channel, copies };
            return new miTorraRoServiceHost().ExecuteCommand("PRINTFILE", JsonConvert.SerializeObject(args));
        }

        [Fact]
        public void PrintFile_PrintsEachCopyOfThePdfToTheChannelsPrinter()
        {
            string printer = NewPrinter();
            SaveChannel(3, printer);

            // Channel 3 with copy count "2" must give two job files, each equal to the input
            // bytes.
            miTorraRoServiceResponse resp = PrintFile(Pdf, "3", "2");

            Assert.True(resp.OK, resp.Error);
            string[] files = Printed(printer);
            Assert.Equal(2, files.Length);
            foreach (string file in files)
            {
                Assert.EndsWith("invoice.pdf", file);
                Assert.Equal(Pdf, File.ReadAllBytes(file));
            }
        }

        [Fact]
        public void PrintFile_NotAPdf_AnswersAnErrorAndPrintsNothing()
        {
            string printer = NewPrinter();
            SaveChannel(1, printer);

            // Five ASCII bytes with no PDF header; the error must mention PDF and the printer
            // folder must stay empty.
            miTorraRoServiceResponse resp = PrintFile(Encoding.ASCII.GetBytes("hello"), "1");

            Assert.False(resp.OK);
            Assert.Contains("PDF", resp.Error);
            Assert.Empty(Printed(printer));
        }

        /// <summary>
        /// Only channel 1 is saved: 0 and 10 give sInvalidPrintChannel while 4 gives
        /// sNoPrinterInChannel, and each expected text is the resource string formatted with the
        /// channel number.
        /// </summary>
        [Theory]
        [InlineData("PRINTFILE", 0, "sInvalidPrintChannel")]
        [InlineData("PRINTFILE", 10, "sInvalidPrintChannel")]
        [InlineData("PRINTFILE", 4, "sNoPrinterInChannel")]
        [InlineData("PRINTDOC", 10, "sInvalidPrintChannel")]
        [InlineData("PRINTDOC", 4, "sNoPrinterInChannel")]
        public void Print_ToAChannelWithoutPrinter_IsRefused(string command, short channel, string message)
        {
            string printer = NewPrinter();
            SaveChannel(1, printer);

            // PRINTDOC is sent with fiscal flag "0" and one ORIGINAL copy, so the missing ELine
            // plays no part and the refusal comes from the channel.
            miTorraRoServiceResponse resp = command == "PRINTFILE"
                ? PrintFile(Pdf, channel.ToString())
                : PrintDoc(Receipt(null), channel.ToString(), "0", new[] { "ORIGINAL" });

            Assert.False(resp.OK);
            Assert.Equal(string.Format(Resources.ResourceManager.GetString(message), channel), resp.Error);
            Assert.Empty(Printed(printer));
        }

        [Fact]
        public void PrintDoc_NotFiscal_PrintsEachCopyWithItsDescriptionAndTheReprintReason()
        {
            string printer = NewPrinter();
            SaveChannel(2, printer);

            // The one extra argument is the reprint reason; the second text line of each job joins
            // the copy description and the reason with a space, e.g. "COPY Lost receipt".
            miTorraRoServiceResponse resp = PrintDoc(Receipt(null), "2", "0", new[] { "ORIGINAL", "COPY" }, "Lost receipt");

            Assert.True(resp.OK, resp.Error);
            // A non-fiscal print answers an empty Result, whereas the fiscal path returns a
            // miFiscalResult as JSON.
            Assert.Equal(string.Empty, resp.Result);
            string[] files = Printed(printer);
            Assert.Equal(2, files.Length);
            string[] copies = { "ORIGINAL", "COPY" };
            for (int i = 0; i < 2; i++)
            {
                // Jobs are read as UTF-8, and indices 2 and 3 hold the Lines rows, so the Greek
                // text and the extra character must come through unchanged.
                string[] lines = File.ReadAllLines(files[i], Encoding.UTF8);
                Assert.Equal(copies[i] + " Lost receipt", lines[1]);
                Assert.Equal(new[] { "Καφές ☕ 2.50", "Τσάι 1.80" }, lines.Skip(2).Take(2));
            }
        }

        [Fact]
        public void PrintDoc_NotFiscal_PrintsTheCallersSignatureAndQRCode()
        {
            string printer = NewPrinter();
            SaveChannel(2, printer);

            // After an empty reprint reason come a signature and a QR code string; a non-fiscal
            // print puts them as the last two lines of the job.
            miTorraRoServiceResponse resp = PrintDoc(Receipt(null), "2", "0", new[] { "ORIGINAL" }, "", "SIG-42", "https://qr.example/42");

            Assert.True(resp.OK, resp.Error);
            string[] lines = File.ReadAllLines(Assert.Single(Printed(printer)), Encoding.UTF8);
            Assert.Equal(new[] { "SIG-42", "https://qr.example/42" }, lines.Skip(lines.Length - 2));
        }

        /// <summary>
        /// Three refusals: no ELine property at all gives sNoELineData; ELine JSON without TIN or
        /// without InvoiceType gives sELineMissing, filled with the sTin or sGsisCode text of the
        /// missing field.
        /// </summary>
        [Theory]
        [InlineData(null, "sNoELineData", null)]
        [InlineData("{\"InvoiceType\":\"11.1\"}", "sELineMissing", "sTin")]
        [InlineData("{\"TIN\":\"123456789\"}", "sELineMissing", "sGsisCode")]
        public void PrintDoc_Fiscal_WithoutELineData_IsRefused(string eLine, string message, string missing)
        {
            string printer = NewPrinter();
            SaveChannel(1, printer);

            miTorraRoServiceResponse resp = PrintDoc(Receipt(eLine), "1", "1", new[] { "ORIGINAL" });

            Assert.False(resp.OK);
            string expected = Resources.ResourceManager.GetString(message);
            if (missing != null)
            {
                expected = string.Format(expected, Resources.ResourceManager.GetString(missing));
            }
            Assert.Equal(expected, resp.Error);
            Assert.Empty(Printed(printer));
        }

        [Fact]
        public void PrintDoc_FiscalOnDiginet_ReturnsAndPrintsTheFirstCopysSignature()
        {
            string printer = NewPrinter();
            // Fiscal setting of the DIGINET kind over Ethernet at the loopback address, with a
            // fresh signature folder given a trailing backslash.
            SaveChannel(1, printer, new miFiscalSetting
            {
                Kind = miFiscalHelper.FiscalKind_DIGINET,
                ConnectionType = miFiscalConnectionTypeEnum.Ethernet,
                IPAddress = "127.0.0.1",
                SerialNo = "DGN00000001",
                SignatureDirectory = TestFiles.NewFolder() + "\\",
                CompanyFiscalText = "ΑΦΜ 123456789"
            });
            // Amounts agree with the receipt: 3.47 net plus 0.83 VAT is the 4.30 total of the
            // Company row.
            miFiscalELine eLine = new miFiscalELine
            {
                TIN = "123456789", CustomerTIN = "000000000", DocSeries = "ΑΛΠ", DocNumber = "7",
                InvoiceType = "11.1", OfficialDateTime = DateTime.Now, ANetValue = 3.47m, AVAT = 0.83m, Total = 4.30m
            };

            // Fiscal flag "1" with two copies: the signature returned in the result must end the
            // first job, together with the QR code, and must not appear anywhere in the second.
            miTorraRoServiceResponse resp = PrintDoc(Receipt(miServiceHelper.JsonSerializeObject(eLine)), "1", "1", new[] { "ORIGINAL", "COPY" });

            Assert.True(resp.OK, resp.Error);
            miFiscalResult result = JsonConvert.DeserializeObject<miFiscalResult>(resp.Result);
            Assert.False(string.IsNullOrEmpty(result.Signature));
            string[] files = Printed(printer);
            Assert.Equal(2, files.Length);
            string[] first = File.ReadAllLines(files[0], Encoding.UTF8);
            Assert.Equal(new[] { result.Signature, result.QRCode }, first.Skip(first.Length - 2));
            Assert.DoesNotContain(result.Signature, File.ReadAllText(files[1], Encoding.UTF8));
        }

        [Fact]
        public void PrintDoc_ReadsANullNestedTable()
        {
            string printer = NewPrinter();
            SaveChannel(2, printer);
            DataSet ds = Receipt(null);
            // Adding a column to a table that already has a row leaves that row's value DBNull, so
            // the converters must write and read back a null nested table.
            ds.Tables["Company"].Columns.Add("Notes", typeof(DataTable));

            miTorraRoServiceResponse resp = PrintDoc(ds, "2", "0", new[] { "ORIGINAL" });

            Assert.True(resp.OK, resp.Error);
            Assert.Single(Printed(printer));
        }

        /// <summary>
        /// A typed DataSet: its constructor already makes the tables, their columns and the relation.
        /// </summary>
        public class TypedReceipt : DataSet
        {
            /// <summary>
            /// Once construction ends, the tables and the relation already exist, so reading must
            /// put the rows into these tables for the CompanyLines relation to find them.
            /// </summary>
            public TypedReceipt()
            {
                DataTable company = Tables.Add("Company");
                company.Columns.Add("Id", typeof(int));
                DataTable lines = Tables.Add("Lines");
                lines.Columns.Add("CompanyId", typeof(int));
                lines.Columns.Add("Item", typeof(string));
                Relations.Add("CompanyLines", company.Columns["Id"], lines.Columns["CompanyId"]);
            }
        }

        [Fact]
        public void DataSetConverter_ReadsIntoATypedDataSet()
        {
            TypedReceipt sent = new TypedReceipt();
            sent.Tables["Company"].Rows.Add(1);
            sent.Tables["Lines"].Rows.Add(1, "Καφές");

            // Writing needs only poDataSetConverter, reading also uses poDataTableConverter; the
            // child row is reached through CompanyLines, which works only if Id 1 and CompanyId 1
            // came back into the constructor's tables.
            TypedReceipt read = JsonConvert.DeserializeObject<TypedReceipt>(JsonConvert.SerializeObject(sent, new poDataSetConverter()), new poDataTableConverter(), new poDataSetConverter());

            Assert.Equal("Καφές", read.Tables["Company"].Rows[0].GetChildRows("CompanyLines").Single()["Item"]);
        }

        [Fact]
        public void GetTextToSign_RendersTheBandsAfterTheFiscalTextInIso88597()
        {
            // PrepareTemp runs first, since the returned file is expected under Temp/FilesToSign
            // of BaseDir.
            TestFiles.PrepareTemp();
            DataSet ds = Receipt(null);
            ds.Tables["Company"].Rows[0]["CopyDescr"] = "ΠΡΩΤΟΤΥΠΟ";

            string file = new miDocReport().GetTextToSign(ds, Frx, "ΑΦΜ 123456789");

            Assert.StartsWith(Path.Combine(TestFiles.BaseDir, "Temp", "FilesToSign"), file);
            // Expected text in ISO-8859-7: the fiscal text comes first, the character outside that
            // code page becomes "?", "ΠΡΩΤΟΤΥΠΟ " keeps a trailing space from the empty
            // ReprintReason, and two empty lines close the text.
            string[] expected =
            {
                "ΑΦΜ 123456789",
                "ΚΑΦΕΤΕΡΙΑ Η ΓΩΝΙΑ",
                "ΠΡΩΤΟΤΥΠΟ ",
                "Καφές ? 2.50",
                "Τσάι 1.80",
                "Total 4.30",
                "",
                ""
            };
            Assert.Equal(expected, File.ReadAllLines(file, Encoding.GetEncoding("iso-8859-7")));
        }

        [Fact]
        public void SetupPrinters_AddAndDelete_OKSavesTheRenumberedChannels()
        {
            // Saved out of ID order, as when channel 3 was added before channel 1.
            miTorraRoSetup setup = new miTorraRoSetup();
            setup.PrintingChannels.Add(new miPrintingChannel { ID = 3, PrinterName = "P3" });
            setup.PrintingChannels.Add(new miPrintingChannel { ID = 1, PrinterName = "P1" });
            TestFiles.SaveSetup(setup);

            // The form is shown so that its controls are visible, since Button.PerformClick raises
            // Click only on a control that can be selected.
            using (SetupF form = new SetupF())
            {
                form.Setup = setup;
                form.Show();
                // Set by the timer to the channel number the picker opens with; with 1 and 3
                // saved, the test expects 2.
                short preselected = 0;
                // The picker is modal; the timer runs inside its loop and picks P2 as if installed.
                Timer timer = new Timer { Interval = 50 };
                // Each 50 ms tick returns until a SelectPrinterF is open; once one is found the
                // timer is stopped first, so later ticks cannot click again.
                timer.Tick += (s, e) =>
                {
                    SelectPrinterF picker = Application.OpenForms.OfType<SelectPrinterF>().FirstOrDefault();
                    if (picker == null)
                    {
                        return;
                    }
                    timer.Stop();
                    // ChannelNo is read before OK closes the picker.
                    preselected = picker.ChannelNo;
                    ComboBox printers = (ComboBox)picker.Controls.Find("ctrlPrinter", true)[0];
                    // P2 is added to the list by hand, so the choice does not depend on the
                    // printers of the machine.
                    printers.Items.Add("P2");
                    printers.SelectedItem = "P2";
                    ((Button)picker.Controls.Find("btnOK", true)[0]).PerformClick();
                };
                timer.Start();
                ((Button)form.Controls.Find("btnAdd", true)[0]).PerformClick();
                // Reached only after the modal picker closes, since the btnAdd click blocks inside
                // the picker's message loop.
                timer.Dispose();
                Assert.Equal(2, preselected);

                DataGridView grid = (DataGridView)form.Controls.Find("gridPrinters", true)[0];
                grid.ClearSelection();
                // The row is found by the ID in its first cell rather than by index, because the
                // grid holds P3, P1 and the new P2 and their row order is not asserted.
                grid.Rows.Cast<DataGridViewRow>().Single(r => Convert.ToInt16(r.Cells[0].Value) == 1).Selected = true;
                ((Button)form.Controls.Find("btnDelete", true)[0]).PerformClick();
                ((Button)form.Controls.Find("button1", true)[0]).PerformClick();
                // The result is checked from disk afterwards through miServiceHelper.GetSetup, not
                // from the form.
                form.Close();
            }

            // Each saved channel is rendered as ID=PrinterName in saved order; after channel 1 is
            // deleted, P3 is expected before P2.
            var saved = miServiceHelper.GetSetup().PrintingChannels.Select(p => p.ID + "=" + p.PrinterName);
            // Each channel keeps its printer: 2 and 3 become 1 and 2.
            Assert.Equal(new[] { "2=P3", "1=P2" }, saved);
        }
    }
}
