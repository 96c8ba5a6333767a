/*
 * Tests the terms dialog by clicking its buttons in code, then checking the acceptance marker file
 * and the exit code of Program.Main. Each test gets its own temporary data folder, which Dispose
 * deletes. ShowAndClick clicks a button once the dialog is on screen. Start instead runs Main
 * while a timer declines any visible dialog, and reports whether one appeared.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace NortaLio.Tests
{
    // One class, so that the tests run one after another: each points LocalApplicationData
    // (XDG_DATA_HOME under Mono) at a fresh folder of its own.
    public class TermsFormTests : IDisposable
    {
        private readonly string data;
        private readonly string marker;

        public TermsFormTests()
        {
            data = Path.Combine(Path.GetTempPath(), "nortalio-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            // The tests expect the form to write the marker at this path. Nothing is created here,
            // so a fresh folder starts with no marker.
            marker = Path.Combine(data, "NortaLio", "accepted.ver");
        }

        public void Dispose()
        {
            // The Exists check covers tests that never write the folder, such as a declined
            // dialog.
            if (Directory.Exists(data)) Directory.Delete(data, true);
        }

        private static void Click(Form form, string text)
        {
            // Controls lists only top-level controls. Single fails the test if no button, or more
            // than one, has the text.
            form.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
        }

        private static DialogResult ShowAndClick(string button)
        {
            using (var form = new TermsForm())
            {
                // A click from Shown happens inside ShowDialog's modal loop, so its result is what
                // ShowDialog returns.
                form.Shown += (s, e) => Click(form, button);
                return form.ShowDialog();
            }
        }

        [Fact]
        public void AcceptWritesTheMarker()
        {
            Assert.Equal(DialogResult.OK, ShowAndClick("同意并继续"));
            Assert.Equal("1.0", File.ReadAllText(marker));
            Assert.True(TermsForm.AlreadyAccepted());
        }

        [Fact]
        public void DeclineWritesNothing()
        {
            Assert.Equal(DialogResult.Cancel, ShowAndClick("不同意并退出"));
            Assert.False(File.Exists(marker));
            Assert.False(TermsForm.AlreadyAccepted());
        }

        [Fact]
        public void OnlyTheCurrentVersionCounts()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(marker));
            File.WriteAllText(marker, "0.9");
            Assert.False(TermsForm.AlreadyAccepted());
            File.WriteAllText(marker, "1.0\n");
            Assert.True(TermsForm.AlreadyAccepted());
        }

        // Runs the start; a timer on this thread declines any terms dialog that it shows.
        private static int Start(out bool shown)
        {
            var seen = false;
            // A Windows Forms timer ticks on this thread's message loop, which the modal dialog
            // inside Main keeps running.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList takes a copy, so OpenForms can change while forms are being clicked.
                    foreach (var form in Application.OpenForms.OfType<TermsForm>().Where(f => f.Visible).ToList())
                    {
                        seen = true;
                        Click(form, "不同意并退出");
                    }
                };
                timer.Start();
                var code = Program.Main();
                shown = seen;
                return code;
            }
        }

        [Fact]
        public void StartAsksUntilAccepted()
        {
            bool shown;
            Assert.Equal(1, Start(out shown));
            Assert.True(shown);
            Assert.False(File.Exists(marker));

            Assert.Equal(DialogResult.OK, ShowAndClick("同意并继续"));
            // After one accepted dialog, Main returns 0 without showing the form, so the timer
            // sees none.
            Assert.Equal(0, Start(out shown));
            Assert.False(shown);
        }

        [Fact]
        public void LicenseShipsBesideTheProgram()
        {
            var dir = Path.GetDirectoryName(new Uri(typeof(TermsForm).Assembly.CodeBase).LocalPath);
            Assert.Contains("使用条款与法律声明", File.ReadAllText(Path.Combine(dir, "LICENSE.txt")));
        }
    }
}
