using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HardwareDiag.Tests
{
    public class MainFormTests
    {
        // ────────────────────────────────────────────────────────────────
        // Helpers: the form's controls, found as a user sees them
        // ────────────────────────────────────────────────────────────────
        internal static T Find<T>(Control root, string textStart) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T && c.Text.StartsWith(textStart)) return (T)c;
                T inner = Find<T>(c, textStart);
                if (inner != null) return inner;
            }
            return null;
        }

        // ────────────────────────────────────────────────────────────────
        // Start
        // ────────────────────────────────────────────────────────────────
        [Fact]
        public void NewWindow_ShowsWelcome_RunEnabled_SaveDisabled()
        {
            using (var form = new MainForm())
            {
                form.Show();
                Application.DoEvents();
                Assert.Contains("КАК ПОЛЬЗОВАТЬСЯ", Find<RichTextBox>(form, "").Text);
                Assert.True(Find<Button>(form, "▶").Enabled);
                Assert.False(Find<Button>(form, "💾").Enabled);
            }
        }
    }
}
