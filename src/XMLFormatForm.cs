/*
 * Holds one editor window that pretty-prints XML. The format, open and paste actions each pass a
 * reader to Replace. The reader parses with whitespace dropped, then runs Format, and Replace puts
 * the result into the editor only if no XmlException was thrown. Saving goes the other way: it
 * re-parses the editor text with whitespace kept and writes it as shown. The editor is the only
 * shared state.
 */
namespace XMLFormat {
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;
    using XMLFormat.Properties;

    /// <summary>
    /// XML を整形してエディタに表示するメイン ウィンドウです。
    /// </summary>
    class XMLFormatForm : Form {
        /// <summary>
        /// Word wrap is off so that deep indentation stays on one line and scrolls sideways instead
        /// of folding.
        /// </summary>
        private readonly RichTextBox editor = new RichTextBox { Dock = DockStyle.Fill, WordWrap = false };

        /// <summary>
        /// ツールバーとエディタを組み立てます。
        /// </summary>
        public XMLFormatForm() {
            Text = "XMLFormat";
            Size = new Size(900, 600);
            var tools = new ToolStrip();
            // Parse drops insignificant whitespace, so any indentation already in the editor is
            // discarded and rebuilt rather than added to.
            tools.Items.Add("整形", Resources.file_text_1_w, (s, e) => Replace(Resources.EMSG_PARSE_ERROR, () => Format(Parse(editor.Text))));
            tools.Items.Add("開く", Resources.fol_op_w, (s, e) => {
                using (var dialog = new OpenFileDialog { Filter = Resources.FILE_OPEN_TEMPLATE }) {
                    if (dialog.ShowDialog(this) == DialogResult.OK) OpenFile(dialog.FileName);
                }
            });
            tools.Items.Add("保存", Resources.save_w, (s, e) => {
                using (var dialog = new SaveFileDialog { Filter = Resources.FILE_SAVE_TEMPLATE }) {
                    if (dialog.ShowDialog(this) == DialogResult.OK) SaveFile(dialog.FileName);
                }
            });
            // Replaces the whole editor text rather than inserting at the caret, and reports
            // failure with a message of its own.
            tools.Items.Add("貼り付け", Resources.paste_text_w, (s, e) => Replace(Resources.EMSG_PARSE_CLIP_FORMAT, () => Format(Parse(Clipboard.GetText()))));
            tools.Items.Add("切り取り", Resources.cut_w, (s, e) => editor.Cut());
            tools.Items.Add("コピー", Resources.copy_w, (s, e) => editor.Copy());
            // Assigning an empty string removes only the selection; with nothing selected the text
            // is unchanged.
            tools.Items.Add("削除", Resources.delete_w, (s, e) => editor.SelectedText = "");
            tools.Items.Add("元に戻す", Resources.undo_w, (s, e) => editor.Undo());
            tools.Items.Add("やり直し", Resources.redo_w, (s, e) => editor.Redo());
            tools.Items.Add("ヘルプ", Resources.help_w, (s, e) => MessageBox.Show(this, Application.ProductName + " " + Application.ProductVersion, Application.ProductName));
            tools.Items.Add("閉じる", Resources.close_w, (s, e) => Close());
            // The editor is added before the toolbar so that the toolbar takes its strip at the
            // top first and the filled editor gets only the space left over.
            Controls.Add(editor);
            Controls.Add(tools);
        }

        /// <summary>
        /// ファイルを宣言のエンコーディングで読み、整形して表示します。
        /// </summary>
        internal void OpenFile(string path) {
            Replace(Resources.EMSG_PARSE_ERROR, () => {
                var doc = new XmlDocument();
                doc.Load(path);
                return Format(doc);
            });
        }

        /// <summary>
        /// エディタの XML を表示のまま、宣言のエンコーディング (なければ UTF-8) で書き出します。
        /// </summary>
        internal void SaveFile(string path) {
            // Whitespace is kept so the file matches the editor character for character.
            var doc = new XmlDocument { PreserveWhitespace = true };
            try {
                doc.LoadXml(editor.Text);
            } catch (XmlException) {
                // On a parse failure no file is created or overwritten.
                ShowError(Resources.EMSG_PARSE_ERROR);
                return;
            }
            // This line sits outside the try, so I/O errors from writing are not caught here.
            doc.Save(path);
        }

        /// <summary>
        /// 文字列を XML として読み込みます。空白は保持しません。
        /// </summary>
        private static XmlDocument Parse(string xml) {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>
        /// 2 文字の字下げで整形します。宣言は書かれたまま残し、中身のない要素は 1 行の開始・終了タグにします。
        /// </summary>
        private static string Format(XmlDocument doc) {
            // An element written as a start and end tag with nothing between them is not IsEmpty
            // but has no children. For example, d in <d></d> gets placeholder text so the writer
            // keeps both tags instead of collapsing them to <d />, and e in <e>  </e> ends up the
            // same once Parse has dropped its spaces.
            foreach (XmlElement element in doc.SelectNodes("//*")) {
                if (!element.IsEmpty && !element.HasChildNodes) element.InnerText = Resources.DEF_EMPTY_STRING;
            }
            using (var text = new StringWriter()) {
                using (var writer = new XmlTextWriter(text) { Formatting = Formatting.Indented, Indentation = 2 }) {
                    doc.WriteTo(writer);
                }
                // Removing the placeholder from the whole output leaves such elements as <d></d>
                // on one line.
                return text.ToString().Replace(Resources.DEF_EMPTY_STRING, "");
            }
        }

        /// <summary>
        /// 読み込んだ整形結果でエディタの文字列を置き換えます。元に戻すで直前の文字列だけが戻るよう、履歴を消してから選択範囲を通して置き換えます。XML でなければエラーを表示します。
        /// </summary>
        private void Replace(string message, Func<string> read) {
            string formatted;
            try {
                // Only XmlException becomes an error box; any other exception, such as a missing
                // file in OpenFile, propagates to the caller.
                formatted = read();
            } catch (XmlException) {
                ShowError(message);
                return;
            }
            // If read throws, control never reaches this point, so both the text and the undo
            // history stay as they were.
            editor.ClearUndo();
            editor.SelectAll();
            editor.SelectedText = formatted;
        }

        /// <summary>
        /// エラー メッセージを表示します。
        /// </summary>
        private void ShowError(string message) {
            MessageBox.Show(this, message, Resources.SYSTEM_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
