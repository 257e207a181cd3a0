using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CamBam;
using CamBam.CAD;
using CamBam.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CADExtras.Tests
{
    // Starts the stand-in host as CamBam starts (sample drawing, plug-in loaded) and drives it as a user:
    // menu items by position, clicks at drawing points, answers to the modal dialogs.
    public class Host
    {
        public readonly CamBamUI UI;

        public Host()
        {
            // Program.Start replaces the static CamBamUI.MainUI that every test uses, which is why
            // the assembly runs tests one at a time.
            Program.Start();
            UI = CamBamUI.MainUI;
        }

        /// <summary>
        /// Layer order, then entity order; indexes such as Entities[5] rely on it, with the sample
        /// drawing holding five entities.
        /// </summary>
        public List<Entity> Entities => UI.ActiveView.CADFile.Layers.SelectMany(l => l.Entities).ToList();

        public ToolStripMenuItem Item(int submenu, int item) =>
            (ToolStripMenuItem)((ToolStripMenuItem)Plugin.DropDownItems[submenu]).DropDownItems[item];

        public ToolStripMenuItem Plugin => (ToolStripMenuItem)UI.Menus.mnuPlugins.DropDownItems[0];

        // The mouse moves to drawing point (x, y), goes down and up (pixel = (20 + 5x, 520 - 5y)).
        public void Click(double x, double y, MouseButtons button = MouseButtons.Left)
        {
            // For example (30, 10) goes to pixel (170, 470).
            MouseEventArgs e = new MouseEventArgs(button, 1, (int)Math.Round(20 + 5 * x), (int)Math.Round(520 - 5 * y), 0);
            // Control's protected handlers, called in the order of a real click so the view sees
            // the cursor position before the press.
            foreach (string handler in new[] { "OnMouseMove", "OnMouseDown", "OnMouseUp" })
                typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(UI.ActiveView, new object[] { e });
        }

        // Runs act; each modal dialog it opens goes to the next answer, or is closed (cancelled) when none is left.
        // Returns how many dialogs opened.
        public static int Dialogs(Action act, params Action<Form>[] answers)
        {
            List<Form> seen = new List<Form>();
            // A Windows Forms timer ticks on the UI thread, which the modal dialog's own message
            // loop keeps running while act blocks.
            using (Timer timer = new Timer { Interval = 20 })
            {
                timer.Tick += delegate
                {
                    // A copy, since closing or answering a form changes Application.OpenForms.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        if (f.Modal && f.Visible && !seen.Contains(f))
                        {
                            // Each form is handled once, though the timer keeps ticking while it
                            // stays open.
                            seen.Add(f);
                            // The n-th dialog gets answers[n - 1].
                            if (seen.Count <= answers.Length)
                                answers[seen.Count - 1](f);
                            else
                                f.Close();
                        }
                };
                timer.Start();
                act();
            }
            return seen.Count;
        }

        // Answers ThisApplication.PromptForValue with text.
        public static Action<Form> Enter(string text) => f =>
        {
            f.Controls.OfType<TextBox>().First().Text = text;
            // The first button is taken as the one that accepts.
            f.Controls.OfType<Button>().First().PerformClick();
        };

        // Answers FlatSpiralPrompt.
        public static Action<Form> Spiral(double stepover, double radius, RotationDirection direction) => f =>
        {
            // The first NumericUpDown is the stepover, the second the radius.
            NumericUpDown[] numbers = f.Controls.OfType<NumericUpDown>().ToArray();
            numbers[0].Value = (decimal)stepover;
            numbers[1].Value = (decimal)radius;
            f.Controls.OfType<ComboBox>().First().SelectedItem = direction;
            f.Controls.OfType<Button>().First().PerformClick();
        };
    }
}
