/*
 * Shows a modal terms-of-use dialog and records acceptance in a per-user marker file.
 * AlreadyAccepted reports whether that marker matches CURRENT_VERSION. When it doesn't, showing
 * the form yields DialogResult.OK from the accept button, which first writes the marker through
 * Remember, or Cancel from the decline button. Because acceptance is tied to the version string,
 * changing CURRENT_VERSION makes every stored marker mismatch and the dialog appears again. Marker
 * read and write errors are swallowed, so any failure falls back to showing the dialog on the next
 * check.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace NortaLio
{
    internal class TermsForm : Form
    {
        /// <summary>
        /// Written verbatim to the marker file and compared with its trimmed contents, so bumping
        /// this to, say, "1.1" invalidates every marker holding "1.0".
        /// </summary>
        public const string CURRENT_VERSION = "1.0";

        /// <summary>
        /// Lives under the per-user local application data folder, so acceptance is recorded per
        /// account and per machine.
        /// </summary>
        private static string MarkerDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NortaLio"); }
        }

        private static string MarkerFile
        {
            get { return Path.Combine(MarkerDir, "accepted.ver"); }
        }

        /// <summary>
        /// Returns true only when the marker exists and its text, after trimming whitespace such as
        /// a trailing newline, equals CURRENT_VERSION exactly. Any IO or permission exception
        /// yields false, so the dialog is shown rather than skipped.
        /// </summary>
        public static bool AlreadyAccepted()
        {
            try
            {
                if (!File.Exists(MarkerFile)) return false;
                return File.ReadAllText(MarkerFile).Trim() == CURRENT_VERSION;
            }
            catch { return false; }
        }

        /// <summary>
        /// Best effort: WriteAllText overwrites a marker from an older version, and exceptions are
        /// ignored. The current run still proceeds as accepted, but the dialog returns on the next
        /// launch if the write failed.
        /// </summary>
        private static void Remember()
        {
            try
            {
                // Needed first because WriteAllText does not create missing folders; it does
                // nothing when the folder already exists.
                Directory.CreateDirectory(MarkerDir);
                File.WriteAllText(MarkerFile, CURRENT_VERSION);
            }
            catch { }
        }

        public TermsForm()
        {
            Text = "norlevel · 使用条款";
            Width = 660;
            Height = 620;
            MinimumSize = new Size(560, 520);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Color.FromArgb(24, 24, 30);
            ForeColor = Color.FromArgb(235, 235, 240);
            // Null when icon extraction fails.
            Icon = LoadIconSafe();

            var title = new Label
            {
                Text = "使用条款与法律声明",
                Font = new Font("Microsoft YaHei UI", 15f, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(28, 22),
            };
            Controls.Add(title);

            var sub = new Label
            {
                Text = "首次使用前，请阅读并同意以下条款。",
                Font = new Font("Microsoft YaHei UI", 9.5f),
                ForeColor = Color.FromArgb(160, 160, 170),
                AutoSize = true,
                Location = new Point(30, 58),
            };
            Controls.Add(sub);

            // Size is computed from the width and height set above, giving 584 by 370 at
            // construction. Its bottom edge at y = 458 leaves room for the link and buttons, and
            // the four-side anchor keeps those margins if the form is resized.
            var box = new RichTextBox
            {
                Location = new Point(30, 88),
                Size = new Size(Width - 76, Height - 250),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                BackColor = Color.FromArgb(16, 16, 20),
                ForeColor = Color.FromArgb(210, 210, 220),
                BorderStyle = BorderStyle.None,
                ReadOnly = true,
                Font = new Font("Microsoft YaHei UI", 9.5f),
                Text = SummaryText(),
            };
            Controls.Add(box);

            // Sits at y = 472 (620 - 148), just below the text box.
            var link = new LinkLabel
            {
                Text = "查看完整条款（LICENSE.txt）",
                LinkColor = Color.FromArgb(56, 189, 248),
                ActiveLinkColor = Color.FromArgb(125, 211, 252),
                AutoSize = true,
                Location = new Point(30, Height - 148),
                Anchor = AnchorStyles.Left | AnchorStyles.Bottom,
            };
            link.LinkClicked += (s, e) => OpenLicense();
            Controls.Add(link);

            // Both buttons sit at y = 524 (620 - 96). Accept starts at x = 430 (660 - 230), so
            // with its width of 180 its right edge is at 610.
            var decline = new Button
            {
                Text = "不同意并退出",
                Size = new Size(160, 42),
                Location = new Point(30, Height - 96),
                Anchor = AnchorStyles.Left | AnchorStyles.Bottom,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 40, 48),
                ForeColor = Color.FromArgb(200, 200, 210),
                FlatAppearance = { BorderColor = Color.FromArgb(60, 60, 70) },
            };
            decline.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            Controls.Add(decline);

            var accept = new Button
            {
                Text = "同意并继续",
                Size = new Size(180, 42),
                Location = new Point(Width - 230, Height - 96),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(56, 189, 248),
                ForeColor = Color.FromArgb(11, 22, 34),
                FlatAppearance = { BorderSize = 0 },
                Font = new Font("Microsoft YaHei UI", 9.5f, FontStyle.Bold),
            };
            accept.Click += (s, e) =>
            {
                // Writes the marker before closing. Remember ignores its own failures, so OK is
                // returned even if nothing was saved.
                Remember();
                DialogResult = DialogResult.OK;
                Close();
            };
            Controls.Add(accept);

            // Enter fires the accept handler and Escape fires the decline handler.
            AcceptButton = accept;
            CancelButton = decline;
        }

        /// <summary>
        /// Takes the icon from the running executable; any exception returns null instead of
        /// aborting form construction.
        /// </summary>
        private static Icon LoadIconSafe()
        {
            try { return Icon.ExtractAssociatedIcon(Application.ExecutablePath); }
            catch { return null; }
        }

        /// <summary>
        /// Short read-only summary of the terms, with sections separated by blank lines built from
        /// Environment.NewLine; the full text is in LICENSE.txt, opened by OpenLicense.
        /// </summary>
        private static string SummaryText()
        {
            return
                "一、软件性质" + Environment.NewLine +
                "本软件是网页浏览容器，仅用于访问本站内容，不提供任何代理或 VPN 服务，不含任何节点与订阅，不修改系统网络设置。" + Environment.NewLine +
                Environment.NewLine +
                "二、权利归属" + Environment.NewLine +
                "本软件的界面、布局、文案、数据结构及「norlevel」名称与图标，著作权归本站所有。站内收录的第三方应用资料，权利归各自开发者所有。" + Environment.NewLine +
                Environment.NewLine +
                "三、允许的使用" + Environment.NewLine +
                "在个人设备上免费运行本软件，浏览本站公开内容。" + Environment.NewLine +
                Environment.NewLine +
                "四、禁止的行为" + Environment.NewLine +
                "1. 抄袭本站界面设计、布局结构、原创文案或数据结构；" + Environment.NewLine +
                "2. 仿冒「norlevel」名称或图标制作衍生版本，误导他人认为是官方版本；" + Environment.NewLine +
                "3. 未经书面许可再分发安装包或修改版本；" + Environment.NewLine +
                "4. 反编译、反汇编或破解本软件；" + Environment.NewLine +
                "5. 将本站内容用于商业目的（售卖、出租、捆绑、引流）；" + Environment.NewLine +
                "6. 批量爬取本站数据或造成异常负载；" + Environment.NewLine +
                "7. 删除或更换本软件中的版权与品牌标识。" + Environment.NewLine +
                Environment.NewLine +
                "五、隐私" + Environment.NewLine +
                "本软件不收集个人数据、不上传使用记录、无统计与广告 SDK。" + Environment.NewLine +
                Environment.NewLine +
                "六、免责" + Environment.NewLine +
                "本软件按「现状」提供，不作任何担保。站内第三方应用的使用风险由用户自行承担。用户应遵守所在地区法律法规，因违反当地法律产生的后果由用户自负。" + Environment.NewLine +
                Environment.NewLine +
                "点击「同意并继续」表示你已阅读、理解并接受上述全部条款。";
        }

        /// <summary>
        /// Opens LICENSE.txt from the executable's folder with the shell's default handler;
        /// UseShellExecute is what lets a document, rather than a program, be opened. A missing
        /// file or a launch exception shows a message box instead of throwing out of the link's
        /// click handler.
        /// </summary>
        private static void OpenLicense()
        {
            try
            {
                // GetDirectoryName can return null for a root path. In that case "." resolves
                // against the current working directory.
                var dir = Path.GetDirectoryName(Application.ExecutablePath) ?? ".";
                var file = Path.Combine(dir, "LICENSE.txt");
                if (File.Exists(file))
                    Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
                else
                    MessageBox.Show("未找到 LICENSE.txt，请查看安装目录。", "norlevel");
            }
            catch (Exception ex) { MessageBox.Show("打开失败：" + ex.Message, "norlevel"); }
        }
    }
}
