/*
 * Checks resource strings, images and forms under en-US and el-GR. Every string property of
 * Resources is read under both UI cultures and compared. Chosen messages are formatted with the
 * arguments their callers pass. The MainF menu and the SetupF layout are built in each language
 * and inspected. InCulture swaps the thread's UI culture around each lookup and puts the old one
 * back in finally, so a failed check leaves no culture behind.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace TorraRo.Tests
{
    public class ResourcesTests
    {
        private static readonly CultureInfo English = new CultureInfo("en-US");
        private static readonly CultureInfo Greek = new CultureInfo("el-GR");

        /// <summary>
        /// Returns the distinct {n} placeholders sorted and comma-joined: "{1} of {0} {0}" gives
        /// "{0},{1}", so the order and repeats in a text do not matter.
        /// </summary>
        private static string Placeholders(string text)
        {
            return String.Join(",", Regex.Matches(text, @"\{\d+\}").Cast<Match>().Select(m => m.Value).Distinct().OrderBy(v => v));
        }

        /// <summary>
        /// Runs the action with the thread's UI culture set as MainF.SetLanguage sets it.
        /// </summary>
        private static T InCulture<T>(CultureInfo culture, Func<T> action)
        {
            CultureInfo old = System.Threading.Thread.CurrentThread.CurrentUICulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            try
            {
                return action();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = old;
            }
        }

        [Fact]
        public void EveryMessageHasEnglishAndGreekTextWithTheSamePlaceholders()
        {
            List<string> faults = new List<string>();
            // A text counts as a fault when either one is blank, both are identical, or their
            // placeholder sets differ. Faults are collected rather than asserted one by one, so a
            // single run lists every bad message.
            foreach (PropertyInfo pi in typeof(Resources).GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(string)))
            {
                string en = InCulture(English, () => (string)pi.GetValue(null));
                string el = InCulture(Greek, () => (string)pi.GetValue(null));
                if (String.IsNullOrWhiteSpace(en) || String.IsNullOrWhiteSpace(el) || en == el || Placeholders(en) != Placeholders(el))
                    faults.Add(pi.Name + ": '" + en + "' / '" + el + "'");
            }
            Assert.Empty(faults);
        }

        [Theory]
        [InlineData("sNoPrinterInChannel", 3, "3")]
        [InlineData("sDirNotExists", "/tmp/none\\", "/tmp/none\\")]
        [InlineData("sMissingPrevZ", 41, "41")]
        public void MessagesTakeTheArgumentsTheirCallersPass(string name, object argument, string expected)
        {
            foreach (CultureInfo culture in new[] { English, Greek })
            {
                // Reads the raw text for an explicit culture rather than the thread's and formats
                // it with the one argument. A brace left over would mean the text uses a
                // placeholder beyond {0}.
                string raw = Resources.ResourceManager.GetString(name, culture);
                string text = String.Format(raw, argument);
                Assert.DoesNotContain("{", text);
                Assert.Contains(expected, text);
            }
        }

        [Fact]
        public void ImagesAndIconLoad()
        {
            Assert.Equal(new Size(16, 16), Resources.Add.Size);
            Assert.Equal(new Size(16, 16), Resources.Delete.Size);
            Assert.Equal(new Size(16, 16), Resources.folder_16x16.Size);
            Assert.NotNull(Resources.Loading);
            // The icon is built at 16x16 from the resource and disposed after the width check.
            using (Icon icon = new Icon(Resources.esmart, 16, 16))
            {
                Assert.Equal(16, icon.Width);
            }
        }

        [Fact]
        public void TestDocumentCarriesTinAndDateInIso88597()
        {
            // TestToSign takes the TIN as {0} and the date as {1}. The round trip in the last
            // check fails if any character has no iso-8859-7 form, since GetBytes would replace
            // it.
            string text = String.Format(NonResources.TestToSign, "094014201", "05/03/2024");
            Encoding iso = Encoding.GetEncoding("iso-8859-7");
            Assert.Contains("094014201", text);
            Assert.Contains("05/03/2024", text);
            Assert.Equal(text, iso.GetString(iso.GetBytes(text)));
        }

        /// <summary>
        /// Builds a MainF in the given culture and collects the text of each top-level context menu
        /// item and its direct sub-items, in order. The two language lists then pair up by index.
        /// </summary>
        private static List<string> MenuTexts(CultureInfo culture)
        {
            return InCulture(culture, () =>
            {
                using (MainF main = new MainF())
                {
                    List<string> texts = new List<string>();
                    foreach (ToolStripMenuItem item in main.ContextMenuStrip.Items.OfType<ToolStripMenuItem>())
                    {
                        texts.Add(item.Text);
                        texts.AddRange(item.DropDownItems.OfType<ToolStripMenuItem>().Select(sub => sub.Text));
                    }
                    return texts;
                }
            });
        }

        [Fact]
        public void MenuHasTextInBothLanguages()
        {
            // Greek first, as the program starts with its default el-GR and then switches.
            List<string> el = MenuTexts(Greek);
            List<string> en = MenuTexts(English);
            // Eleven texts counting top-level items and sub-items together.
            Assert.Equal(11, en.Count);
            Assert.Contains("Setup", en);
            Assert.Contains("Exit", en);
            Assert.Equal(en.Count, el.Count);
            for (int i = 0; i < en.Count; i++)
            {
                Assert.False(String.IsNullOrEmpty(en[i]));
                Assert.False(String.IsNullOrEmpty(el[i]));
                Assert.NotEqual(en[i], el[i]);
            }
        }

        /// <summary>
        /// Each control must have a positive size and lie inside its parent's client area. Each
        /// sibling pair is tested for overlap once, because only siblings whose names sort after
        /// the current one are compared. Tab pages must have text and are checked recursively as
        /// parents.
        /// </summary>
        private static void CheckLayout(Control parent, List<string> faults)
        {
            List<Control> children = parent.Controls.Cast<Control>().ToList();
            foreach (Control c in children)
            {
                if (c.Width <= 0 || c.Height <= 0 || !parent.ClientRectangle.Contains(c.Bounds))
                    faults.Add(c.Name + " " + c.Bounds + " outside " + parent.Name + " " + parent.ClientRectangle);
                foreach (Control other in children.Where(o => o != c && String.CompareOrdinal(o.Name, c.Name) > 0))
                {
                    if (c.Bounds.IntersectsWith(other.Bounds))
                        faults.Add(c.Name + " " + c.Bounds + " overlaps " + other.Name + " " + other.Bounds);
                }
                if (c is TabControl)
                {
                    foreach (TabPage page in ((TabControl)c).TabPages)
                    {
                        if (String.IsNullOrEmpty(page.Text))
                            faults.Add(page.Name + " has no text");
                        CheckLayout(page, faults);
                    }
                }
            }
        }

        [Theory]
        [InlineData("en-US", "Setup")]
        [InlineData("el-GR", "Ρυθμίσεις")]
        public void SetupDialogShowsEveryFieldWithoutOverlap(string language, string title)
        {
            List<string> faults = new List<string>();
            // The form is created and shown inside the culture so its texts load in that language;
            // its layout is checked while it is shown, then it is closed.
            InCulture(new CultureInfo(language), () =>
            {
                using (SetupF form = new SetupF())
                {
                    form.Setup = new miTorraRoSetup();
                    form.Show();
                    Assert.Equal(title, form.Text);
                    CheckLayout(form, faults);
                    form.Close();
                }
                return faults;
            });
            Assert.Empty(faults);
        }
    }
}
