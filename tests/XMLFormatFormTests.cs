/*
 * Drives the main window through its toolbar buttons and compares the editor text, the clipboard
 * or files with expected strings. Message boxes are caught by a timer that reads and closes them
 * while they are open. Parallel runs are disabled because the tests share the clipboard and
 * Application.OpenForms.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace XMLFormat {
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using XMLFormat.Properties;
    using Xunit;

    /// <summary>
    /// ツールバーのボタンからメイン ウィンドウの各機能を確かめます。
    /// </summary>
    public class XMLFormatFormTests : IDisposable {
        /// <summary>
        /// Covers, in one document, a declaration, a single-quoted attribute, text, a self-closed
        /// element, an empty tag pair, whitespace-only content and mixed content.
        /// </summary>
        private const string Input = "<?xml version=\"1.0\" encoding=\"Shift_JIS\"?><a x='1'><b>t</b><c/><d></d><e>  </e><f>m<g/>n</f></a>";
        /// <summary>
        /// Quotes become double, &lt;c/&gt; gains a space, the spaces in &lt;e&gt; vanish, and
        /// mixed content in &lt;f&gt; stays on one line.
        /// </summary>
        private const string Formatted = "<?xml version=\"1.0\" encoding=\"Shift_JIS\"?>\n<a x=\"1\">\n  <b>t</b>\n  <c />\n  <d></d>\n  <e></e>\n  <f>m<g />n</f>\n</a>";

        private readonly XMLFormatForm form = new XMLFormatForm();
        private readonly RichTextBox editor;

        public XMLFormatFormTests() {
            // Showing the form creates its window handle, which the editor and clipboard
            // operations need.
            form.Show();
            editor = form.Controls.OfType<RichTextBox>().Single();
        }

        public void Dispose() {
            form.Dispose();
        }

        /// <summary>
        /// ツールバーのボタンを押し、表示されたメッセージ ボックスの本文を返します。
        /// </summary>
        private string Click(string label) {
            // PerformClick runs the handler synchronously, so any message box opens while
            // Message's timer is running.
            return Message(() => form.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == label).PerformClick());
        }

        /// <summary>
        /// 操作の間に表示されたメッセージ ボックスの本文を読んで閉じます。表示されなければ null です。
        /// </summary>
        private string Message(Action action) {
            string message = null;
            // A modal box runs its own message loop, so this Windows Forms timer keeps ticking
            // while the action is blocked inside it.
            using (var timer = new Timer { Interval = 50 }) {
                timer.Tick += (s, e) => {
                    // Any open form other than the main window is taken to be the box; while none
                    // is open the tick does nothing and the next tick polls again.
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                    if (box == null) return;
                    // Reads the text through the non-public field msgbox_text on that form's type,
                    // then closes the box so the action can return.
                    message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.Close();
                };
                timer.Start();
                action();
            }
            return message;
        }

        [Fact]
        public void FormatKeepsDeclarationAndShowsEmptyElementsOnOneLine() {
            editor.Text = Input;
            // Null means no error box appeared during formatting.
            Assert.Null(Click("整形"));
            Assert.Equal(Formatted, editor.Text);
        }

        [Fact]
        public void FormatWithoutDeclarationKeepsCommentsAndCData() {
            editor.Text = "<a><!--c--><b><![CDATA[<x>]]></b></a>";
            Click("整形");
            Assert.Equal("<a>\n  <!--c-->\n  <b><![CDATA[<x>]]></b>\n</a>", editor.Text);
        }

        [Fact]
        public void MalformedXmlShowsErrorAndKeepsText() {
            editor.Text = "<a><b></a>";
            // Replace returns before touching the editor, so the malformed text is left as typed.
            Assert.Equal(Resources.EMSG_PARSE_ERROR, Click("整形"));
            Assert.Equal("<a><b></a>", editor.Text);
        }

        [Fact]
        public void OpenReadsDeclaredEncodingAndSaveWritesIt() {
            // GetTempFileName creates the file; the text written into it includes non-ASCII
            // characters, so a wrong decoding would not match.
            var path = Path.GetTempFileName();
            var sjis = Encoding.GetEncoding("Shift_JIS");
            File.WriteAllText(path, Input.Replace(">t<", ">日本<"), sjis);
            form.OpenFile(path);
            Assert.Equal(Formatted.Replace(">t<", ">日本<"), editor.Text);
            // Deleting the file first means the next assertion can only pass on what SaveFile
            // wrote.
            File.Delete(path);
            form.SaveFile(path);
            // Reading back as Shift_JIS checks that the save followed the declared encoding.
            Assert.Equal(editor.Text, File.ReadAllText(path, sjis));
            File.Delete(path);
        }

        [Fact]
        public void SaveOfTextThatIsNotXmlWritesNoFile() {
            // A fresh unique name guarantees the file does not exist before the call.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            editor.Text = "not xml";
            Assert.Equal(Resources.EMSG_PARSE_ERROR, Message(() => form.SaveFile(path)));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void PasteShowsClipboardXmlFormattedOrAnError() {
            Clipboard.SetText(Input);
            Click("貼り付け");
            Assert.Equal(Formatted, editor.Text);
            Clipboard.SetText("not xml");
            // The failed second paste leaves the first paste's formatted text in place.
            Assert.Equal(Resources.EMSG_PARSE_CLIP_FORMAT, Click("貼り付け"));
            Assert.Equal(Formatted, editor.Text);
        }

        [Fact]
        public void CutCopyAndDeleteWorkOnSelection() {
            editor.Text = "abcdef";
            editor.Select(0, 2);
            Click("コピー");
            Assert.Equal("ab", Clipboard.GetText());
            editor.Select(2, 2);
            Click("切り取り");
            Assert.Equal("cd", Clipboard.GetText());
            // After the cut, "abcdef" is "abef", so this selects "e", and deleting it leaves
            // "abf".
            editor.Select(2, 1);
            Click("削除");
            Assert.Equal("abf", editor.Text);
        }

        [Fact]
        public void UndoBringsBackTextBeforeFormatAndRedoReappliesIt() {
            editor.SelectedText = Input;
            Click("整形");
            Click("元に戻す");
            // A single Undo is enough because Replace cleared the history before its one
            // replacement.
            Assert.Equal(Input, editor.Text);
            Click("やり直し");
            Assert.Equal(Formatted, editor.Text);
        }

        [Fact]
        public void HelpShowsNameAndVersion() {
            Assert.Matches(@"^XMLFormat \d+\.\d+", Click("ヘルプ"));
        }

        [Fact]
        public void CloseClosesWindow() {
            Click("閉じる");
            // Closing a modeless form also disposes it.
            Assert.True(form.IsDisposed);
        }
    }
}
