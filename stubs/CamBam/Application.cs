// Stand-in for CamBam: the application services the plug-in calls, and the host's start, which loads CADExtras.dll.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CamBam.CAD;
using CamBam.Geom;
using CamBam.UI;

namespace CamBam
{
    public enum RotationDirection { CW, CCW }

    public class CamBamConfig
    {
        public static CamBamConfig Defaults = new CamBamConfig();
        public bool SaveSettingsOnExit = true;
        public bool RepeatCommands;
        public double GeneralTolerance = 0.0001;
    }

    public static class FileUtils
    {
        // Expands {common} to the common application data folder.
        public static string GetFullPath(string folder, string filename)
        {
            folder = folder.Replace("{common}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))
                .Replace('\\', Path.DirectorySeparatorChar);
            return Path.Combine(folder, filename);
        }
    }

    public static class ThisApplication
    {
        public static Form TopWindow;

        public static void HandleException(Exception ex) { Console.Error.WriteLine(ex); }

        public static void AddLogMessage(string format, object[] args) { Console.WriteLine(format, args); }

        public static void MsgBox(string message) { MessageBox.Show(TopWindow, message); }

        public static void MsgBox(string message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            MessageBox.Show(TopWindow, message, TopWindow.Text, buttons, icon);
        }

        // A value of the given type typed by the user, or null on Cancel or when it does not read as one.
        public static object PromptForValue(string title, string prompt, Type type)
        {
            using (Form form = new Form { Text = title, ClientSize = new Size(300, 90), FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                TextBox box = new TextBox { Location = new Point(10, 30), Width = 280 };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(130, 60) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(215, 60) };
                form.Controls.AddRange(new Control[] { new Label { Text = prompt, Location = new Point(10, 8), Width = 280 }, box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog(TopWindow) != DialogResult.OK)
                    return null;
                try
                {
                    return Convert.ChangeType(box.Text, type, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    return null;
                }
            }
        }
    }

    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(Start());
        }

        // Creates the main window with a sample drawing, then loads CADExtras.dll from this program's folder
        // and calls its InitPlugin, as CamBam does with a plug-in.
        public static Form Start()
        {
            CamBamUI ui = new CamBamUI();
            CADFile file = ui.ActiveView.CADFile;
            Polyline rectangle = new Polyline { Closed = true };
            Polyline circle = new Polyline { Closed = true };
            Polyline path = new Polyline();
            AddPoints(rectangle, 10, 10, 0, 50, 10, 0, 50, 40, 0, 10, 40, 0);
            AddPoints(circle, 78, 25, 1, 102, 25, 1);
            AddPoints(path, 10, 60, 0, 40, 72, 0, 70, 60, 0.5, 100, 60, 0);
            Surface pyramid = new Surface();
            pyramid.Points.AddRange(new[] { new Point3F(120, 10, 0), new Point3F(160, 10, 0), new Point3F(160, 50, 0), new Point3F(120, 50, 0), new Point3F(140, 30, 20) });
            for (int i = 0; i < 4; i++)
                pyramid.Faces.Add(new TriangleFace(i, (i + 1) % 4, 4));
            Line across = new Line(new Point3F(110, 30, 0), new Point3F(170, 30, 0));
            file.Add(new List<Entity> { rectangle, circle, path, pyramid, across }, file.EnsureActiveLayer(true));

            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Assembly.LoadFrom(Path.Combine(folder, "CADExtras.dll")).GetType("CADExtras.CADExtrasPlugin")
                .GetMethod("InitPlugin").Invoke(null, new object[] { ui });
            return ThisApplication.TopWindow;
        }

        // Points given as x, y, bulge triples.
        static void AddPoints(Polyline p, params double[] v)
        {
            for (int i = 0; i < v.Length; i += 3)
                p.Points.Add(new PolylineItem(new Point3F(v[i], v[i + 1], 0), v[i + 2]));
        }
    }
}

namespace CamBam.Util
{
    public class FormMetrics { }

    public class FormMetricsCollection : List<FormMetrics> { }
}
