// Test helper: answers the dialog or message box that a LISP call opens, as a user would. Mono's message box and its
// folder and file dialogs are ordinary Forms: a WinForms timer started on the calling thread ticks inside the dialog's
// modal loop, finds the open form and clicks its button or fills its field.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

public static class Dialogs
{
    /// <summary>Evaluates the line while answer(form) handles the form it opens; answer returns false to try again
    /// on the next tick (e.g. until a button shows its text). A form still open 30 s after it showed is closed and
    /// fails the test.</summary>
    public static string Answer(HostSession session, string line, Func<Form, bool> answer)
    {
        string failure = null;
        bool answered = false;
        DateTime? deadline = null;
        // Forms open before the call are left alone; only one the call opens is answered.
        Form[] before = Application.OpenForms.Cast<Form>().ToArray();
        using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !before.Contains(f));
                if (form == null) return;
                // The 30 s count from when the form first shows, so waiting for the display lock
                // or a slow start does not use them up.
                deadline = deadline ?? DateTime.Now.AddSeconds(30);
                // After a true answer, answer is never called again; a form that then stays past
                // the deadline fails the test.
                if (!answered) answered = answer(form);
                if (!answered && DateTime.Now > deadline) failure = "could not answer the form: " + Texts(form);
                else if (answered && DateTime.Now > deadline) failure = "the form stayed open: " + Texts(form);
                // Closing ends the dialog's modal loop, so Eval returns and the failure can be
                // thrown.
                if (failure != null) form.Close();
            };
            timer.Start();
            // The timer ticks only in a message loop, so none run while this waits for the lock.
            string held = HoldTheDisplay();
            string result;
            try { result = session.Eval(line); }
            finally { File.Delete(held); }
            if (failure != null) throw new InvalidOperationException(failure);
            return result;
        }
    }

    // Both test projects run at once on one display, and Mono's file dialog rewrites ~/.recently-used when a file is
    // chosen: one dialog (or clipboard test) at a time across the processes, held by a lock file that only one of them
    // can create.
    public static string HoldTheDisplay()
    {
        string path = Path.Combine(Path.GetTempPath(), "smartsmstyle-dialog.lock");
        // A lock older than two minutes is taken as stale and removed.
        if (File.Exists(path) && File.GetLastWriteTime(path) < DateTime.Now.AddMinutes(-2)) File.Delete(path); // left by a killed run
        for (DateTime end = DateTime.Now.AddSeconds(60); ; Thread.Sleep(50))
        {
            // CreateNew fails if the file exists, so only one process wins. After 60 s the
            // IOException escapes.
            try { new FileStream(path, FileMode.CreateNew).Dispose(); return path; }
            catch (IOException) when (DateTime.Now < end) { }
        }
    }

    public static IEnumerable<Control> All(Control c) =>
        c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

    /// <summary>The form's title and the texts of its controls, joined by "|".</summary>
    public static string Texts(Form form) => string.Join("|", new[] { form.Text }.Concat(All(form).Select(c => c.Text)));

    /// <summary>Clicks the button that shows the text; false while there is none.</summary>
    public static bool Click(Form form, string text)
    {
        Button b = All(form).OfType<Button>().FirstOrDefault(x => x.Text == text);
        b?.PerformClick();
        return b != null;
    }

    /// <summary>Types into a file dialog's file name box (the one combo box a user can type in) and clicks Open.</summary>
    public static bool Choose(Form form, string fileName)
    {
        // First throws if the dialog has no editable combo box.
        All(form).OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = fileName;
        return Click(form, "Open");
    }
}
