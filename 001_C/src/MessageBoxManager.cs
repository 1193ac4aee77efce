// Own class that the first commit uses but lacks; written from its callers (both SMDosLib files):
// the button texts OK, Yes, No and Cancel set before Register() go to every message box shown until Unregister().
// Mono's WinForms message box is an ordinary Form (MessageBox+MessageBoxForm): a timer and the Idle event, both run
// by the message box's modal loop on the calling thread, find the open box and rename its buttons.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VellaVo.ACADTools
{
    internal static class MessageBoxManager
    {
        public static string OK = "OK";
        public static string Cancel = "Cancel";
        public static string Yes = "Yes";
        public static string No = "No";

        private static Timer timer;
        private static Form renamed;

        public static void Register()
        {
            if (timer != null) return;
            timer = new Timer { Interval = 10 };
            timer.Tick += OnTick;
            Application.Idle += OnTick;
            timer.Start();
        }

        public static void Unregister()
        {
            if (timer == null) return;
            Application.Idle -= OnTick;
            timer.Dispose();
            timer = null;
            renamed = null;
        }

        private static void OnTick(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (form == renamed || form.GetType().Name != "MessageBoxForm") continue;
                renamed = form;
                Button[] buttons = form.Controls.OfType<Button>().OrderBy(b => b.Left).ToArray();
                foreach (Button b in buttons)
                    b.Text = b.Text == "OK" ? OK : b.Text == "Yes" ? Yes : b.Text == "No" ? No : b.Text == "Cancel" ? Cancel : b.Text;
                Widen(form, buttons);
            }
        }

        // Mono's buttons have a fixed width: widen them all alike and centre the row when a text needs more room.
        private static void Widen(Form form, Button[] buttons)
        {
            if (buttons.Length == 0) return;
            int width = buttons.Max(b => Math.Max(b.Width, TextRenderer.MeasureText(b.Text, b.Font).Width + 16));
            if (width == buttons[0].Width) return;
            int gap = buttons.Length > 1 ? buttons[1].Left - buttons[0].Right : 0;
            int row = buttons.Length * width + (buttons.Length - 1) * gap;
            int margin = buttons[0].Left;
            if (row + 2 * margin > form.ClientSize.Width)
                form.ClientSize = new Size(row + 2 * margin, form.ClientSize.Height);
            int left = (form.ClientSize.Width - row) / 2;
            foreach (Button b in buttons)
            {
                b.SetBounds(left, b.Top, width, b.Height);
                left += width + gap;
            }
        }
    }
}
