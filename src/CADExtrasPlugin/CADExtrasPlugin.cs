/*
 * Builds the plugin's menu tree under the host's plugins menu and wires each item to a drawing,
 * editing, transform or surface command. InitPlugin loads the config first, so every handler can
 * read CADExtrasConfig.Defaults. It also hooks the main window's closing event to save the config
 * when the host's save-on-exit setting is on. Interactive items hand a new edit mode to the active
 * view and insert its result from an OnReturnOK callback. Selection-based items gather the
 * selection, prompt for parameters and add generated polylines to the drawing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CamBam;
using CamBam.CAD;
using CamBam.UI;
using CamBam.Geom;

namespace CADExtras
{
    public class CADExtrasPlugin
    {
        /// <summary>
        /// Kept so that click handlers, which run long after initialization, can reach the UI
        /// passed in here; several handlers use CamBamUI.MainUI instead.
        /// </summary>
        static CamBamUI MainUI;
        public CADExtrasPlugin()
        {
        }

        public static void InitPlugin(CamBamUI ui)
        {
            // Must come before any handler can run, since the handlers and the closing hook
            // dereference Defaults, which this call always sets.
            CADExtrasConfig.ReadConfigFile();
            // Settings are saved only when the window closes, and only if SaveSettingsOnExit is
            // true; otherwise changes made in the prompts are lost at exit.
            ThisApplication.TopWindow.FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                if (CamBamConfig.Defaults.SaveSettingsOnExit)
                    CADExtrasConfig.WriteConfigFile();
            };

            //Create new menu command
            MainUI = ui;
            // Top-level item; the Draw, Edit, Transform and Surface sub-menus below are all
            // attached to it.
            ToolStripMenuItem item = new ToolStripMenuItem(StringCodec.DecodeBase64("QwBBAEQAIABFAHgAdAByAGEAcwA="));
            ui.Menus.mnuPlugins.DropDownItems.Add(item);

            #region Draw sub-menu
            ToolStripMenuItem itemDraw = new ToolStripMenuItem(StringCodec.DecodeBase64("RAByAGEAdwA="));
            item.DropDownItems.Add(itemDraw);

            {
                ToolStripMenuItem tmp = new ToolStripMenuItem(StringCodec.DecodeBase64(""));
                // Each click builds a fresh edit mode, so no state carries over from an earlier
                // run of the command.
                tmp.Click += delegate
                {
                    TangentEditMode tEM = new TangentEditMode(CamBam.UI.CamBamUI.MainUI.ActiveView);
                    // The callback checks both the sender type and the ReturnValue type before
                    // casting, so a null or unexpected result is ignored without error.
                    tEM.OnReturnOK += delegate(object sender, EventArgs a)
                    {
                        if (sender is TangentEditMode)
                        {
                            TangentEditMode eMode = (TangentEditMode)sender;
                            if (eMode.ReturnValue is Entity)
                            {
                                Entity nEnt = (Entity)eMode.ReturnValue;
                                CamBam.UI.CamBamUI.MainUI.InsertEntity(nEnt);
                                // Setting ReturnStatus to Again asks the edit mode to run again
                                // for another shape, but only when the host's RepeatCommands
                                // option is on.
                                if (CamBamConfig.Defaults.RepeatCommands)
                                    eMode.ReturnStatus = EditMode.ReturnStatusCode.Again;
                            }
                        }
                    };
                    // The repaint right after SetEditMode makes the new mode's display appear at
                    // once instead of waiting for the next view refresh.
                    CamBam.UI.CamBamUI.MainUI.ActiveView.SetEditMode(tEM);
                    CamBam.UI.CamBamUI.MainUI.ActiveView.RepaintEditMode();

                };
                itemDraw.DropDownItems.Add(tmp);
            }
            {
                ToolStripMenuItem tmp = new ToolStripMenuItem();
                tmp.Text = StringCodec.DecodeBase64("RgBsAGEAdAAgAFMAcABpAHIAYQBsACAARAByAGEAdwA=");
                tmp.Click += delegate
                {
                    FlatSpiralPrompt prompt = new FlatSpiralPrompt();
                    // The radius field is hidden because this command passes only stepover and
                    // direction from the config to the edit mode.
                    prompt.ShowRadius = false;
                    DialogResult res = prompt.ShowDialog(ThisApplication.TopWindow);
                    // Cancelling the dialog aborts before any edit mode is created; the settings
                    // are read from Defaults only after OK.
                    if (res != DialogResult.OK)
                        return;

                    FlatSpiralEditMode tEM = new FlatSpiralEditMode(CamBamUI.MainUI.ActiveView);
                    tEM.StepOver = CADExtrasConfig.Defaults.FlatSpiralStepover;
                    tEM.SpiralDirection = CADExtrasConfig.Defaults.SpiralDirection;
                    tEM.DefaultValue = null;
                    tEM.OnReturnOK += delegate(object sender, EventArgs a)
                    {
                        if (sender is FlatSpiralEditMode)
                        {
                            FlatSpiralEditMode eMode = (FlatSpiralEditMode)sender;
                            // Only a Polyline result is inserted here, whereas the other drawing
                            // callbacks accept any Entity.
                            if (eMode.ReturnValue is CamBam.CAD.Polyline)
                            {
                                CamBam.CAD.Polyline nEnt = (CamBam.CAD.Polyline)eMode.ReturnValue;
                                CamBam.UI.CamBamUI.MainUI.InsertEntity(nEnt);
                                if (CamBamConfig.Defaults.RepeatCommands)
                                    eMode.ReturnStatus = EditMode.ReturnStatusCode.Again;
                            }
                        }
                    };
                    CamBam.UI.CamBamUI.MainUI.ActiveView.SetEditMode(tEM);
                    CamBam.UI.CamBamUI.MainUI.ActiveView.RepaintEditMode();

                };
                itemDraw.DropDownItems.Add(tmp);
            }
            {
                ToolStripMenuItem tmp = new ToolStripMenuItem();
                tmp.Text = StringCodec.DecodeBase64("UwBwAGkAcgBhAGwAIABQAGEAdABoACAARAByAGEAdwA=");
                tmp.Click += delegate
                {
                    // The selection count only sizes the list; AddSelectedEntities fills it from
                    // the active view.
                    ShapeList list = new ShapeList(MainUI.ActiveView.Selection.Count);
                    list.AddSelectedEntities(MainUI.ActiveView);
                    // With nothing usable selected, the user is warned and the command stops
                    // before the prompt is shown.
                    if (list.Count == 0)
                    {
                        ThisApplication.MsgBox(
                            StringCodec.DecodeBase64("RgBpAHIAcwB0ACAAcwBlAGwAZQBjAHQAIABhACAAcABhAHQAaAAgAGYAbwByACAAdABoAGUAIABzAHAAaQByAGEAbAAgAHQAbwAgAGYAbwBsAGwAbwB3AC4A"), 
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                        return;
                    }

                    FlatSpiralPrompt prompt = new FlatSpiralPrompt();
                    DialogResult res = prompt.ShowDialog(ThisApplication.TopWindow);
                    if (res != DialogResult.OK)
                        return;

                    // The settings are captured once, so every selected shape gets the same
                    // radius, stepover and direction.
                    double radius = CADExtrasConfig.Defaults.FlatSpiralRadius;
                    double stepover = CADExtrasConfig.Defaults.FlatSpiralStepover;
                    RotationDirection drn = CADExtrasConfig.Defaults.SpiralDirection;
                    // Shapes that are neither Polyline nor Region are skipped silently. For a
                    // region only OuterCurve is passed on, so any inner curves are ignored.
                    foreach (ShapeListItem shapeItem in list)
                    {
                        if (shapeItem.Shape is Polyline)
                        {
                            // Each source shape yields one spiral polyline, inserted individually
                            // through InsertEntity.
                            CamBam.CAD.Polyline spiral = SpiralGenerator.GenerateSpiralPath((Polyline)shapeItem.Shape, radius, stepover, drn);
                            CamBamUI.MainUI.InsertEntity(spiral);
                        }
                        else if (shapeItem.Shape is Region)
                        {
                            Region region = (Region)shapeItem.Shape;
                            CamBam.CAD.Polyline spiral = SpiralGenerator.GenerateSpiralPath(region.OuterCurve, radius, stepover, drn);
                            CamBamUI.MainUI.InsertEntity(spiral);
                        }
                    }
                };
                itemDraw.DropDownItems.Add(tmp);
            }
            {
                ToolStripMenuItem tmp = new ToolStripMenuItem();
                tmp.Text = StringCodec.DecodeBase64("VAByAG8AYwBoAG8AaQBkAGEAbAAgAFAAYQB0AGgAIABEAHIAYQB3AA==");
                tmp.Click += delegate
                {
                    ShapeList list = new ShapeList(MainUI.ActiveView.Selection.Count);
                    list.AddSelectedEntities(MainUI.ActiveView);
                    if (list.Count == 0)
                    {
                        ThisApplication.MsgBox(
                            StringCodec.DecodeBase64("RgBpAHIAcwB0ACAAcwBlAGwAZQBjAHQAIABhACAAcABhAHQAaAAgAGYAbwByACAAdABoAGUAIABzAHAAaQByAGEAbAAgAHQAbwAgAGYAbwBsAGwAbwB3AC4A"), 
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                        return;
                    }

                    FlatSpiralPrompt prompt = new FlatSpiralPrompt();
                    DialogResult res = prompt.ShowDialog(ThisApplication.TopWindow);
                    if (res != DialogResult.OK)
                        return;

                    double radius = CADExtrasConfig.Defaults.FlatSpiralRadius;
                    double stepover = CADExtrasConfig.Defaults.FlatSpiralStepover;
                    RotationDirection drn = CADExtrasConfig.Defaults.SpiralDirection;
                    
                    // Degrees are converted to radians: -15 * π / 180 ≈ -0.2618 and 195 * π / 180
                    // ≈ 3.4034, a span of 210 degrees between the two.
                    double start_angle = -15.0 * Math.PI / 180.0;
                    double max_angle = 195.0 * Math.PI / 180.0;

                    foreach (ShapeListItem shapeItem in list)
                    {
                        if (shapeItem.Shape is Polyline)
                        {
                            // The generator returns a list of polylines, which goes straight into
                            // CADFile.Add rather than through InsertEntity.
                            List<Polyline> cutList = SpiralGenerator.GenerateTrochoidalPath2(
                                (Polyline)shapeItem.Shape,
                                radius, stepover, drn, start_angle, max_angle);
                            CamBamUI.MainUI.ActiveView.CADFile.Add(cutList);
                        }
                        else if (shapeItem.Shape is Region)
                        {
                            Region region = (Region)shapeItem.Shape;

                            List<Polyline> cutList = SpiralGenerator.GenerateTrochoidalPath2(
                                region.OuterCurve,
                                radius, stepover, drn, start_angle, max_angle);
                            CamBamUI.MainUI.ActiveView.CADFile.Add(cutList);
                        }
                    }

                    // A single refresh after the loop is needed because CADFile.Add, unlike
                    // InsertEntity in the other commands, is followed by no display update of its
                    // own here.
                    CamBamUI.MainUI.ActiveView.RefreshView();
                };
                itemDraw.DropDownItems.Add(tmp);
            }
            {
                ToolStripMenuItem tmp = new ToolStripMenuItem(StringCodec.DecodeBase64(""));
                tmp.Click += delegate
                {
                    // Follows the same pattern as the tangent command: a fresh edit mode, a typed
                    // result check, then repeat support.
                    EllipseDrawEditMode tEM = new EllipseDrawEditMode(CamBam.UI.CamBamUI.MainUI.ActiveView);
                    tEM.OnReturnOK += delegate(object sender, EventArgs a)
                    {
                        if (sender is EllipseDrawEditMode)
                        {
                            EllipseDrawEditMode eMode = (EllipseDrawEditMode)sender;
                            if (eMode.ReturnValue is Entity)
                            {
                                Entity nEnt = (Entity)eMode.ReturnValue;
                                CamBam.UI.CamBamUI.MainUI.InsertEntity(nEnt);
                                if (CamBamConfig.Defaults.RepeatCommands)
                                    eMode.ReturnStatus = EditMode.ReturnStatusCode.Again;
                            }
                        }
                    };
                    CamBam.UI.CamBamUI.MainUI.ActiveView.SetEditMode(tEM);
                    CamBam.UI.CamBamUI.MainUI.ActiveView.RepaintEditMode();
                };
                itemDraw.DropDownItems.Add(tmp);
            }
            #endregion
            #region Edit sub-menu
            ToolStripMenuItem itemEdit = new ToolStripMenuItem(StringCodec.DecodeBase64("RQBkAGkAdAA="));
            item.DropDownItems.Add(itemEdit);

            {
                ToolStripMenuItem tmp = new ToolStripMenuItem(StringCodec.DecodeBase64(""));
                tmp.Click += delegate
                {
                    // All the work happens in FilletShapes below, which prompts for the radius and
                    // applies the result.
                    FilletShapes();
                };
                itemEdit.DropDownItems.Add(tmp);
            }
            #endregion
            #region Transform sub-menu
            ToolStripMenuItem itemTransform = new ToolStripMenuItem(StringCodec.DecodeBase64("VAByAGEAbgBzAGYAbwByAG0A"));
            item.DropDownItems.Add(itemTransform);

            {
                ToolStripMenuItem tmp = new ToolStripMenuItem(StringCodec.DecodeBase64("TQBpAHIAcgBvAHIA"));
                tmp.Click += delegate
                {
                    // No OnReturnOK handler is attached, so this code inserts nothing itself; it
                    // only activates the edit mode.
                    MirrorEditMode tEM = new MirrorEditMode(CamBamUI.MainUI.ActiveView);
                    CamBamUI.MainUI.ActiveView.SetEditMode(tEM);
                    CamBamUI.MainUI.ActiveView.RepaintEditMode();
                };
                itemTransform.DropDownItems.Add(tmp);
            }
            #endregion
            #region Surface sub-menu
            ToolStripMenuItem surface_menu = new ToolStripMenuItem(StringCodec.DecodeBase64("UwB1AHIAZgBhAGMAZQA="));
            item.DropDownItems.Add(surface_menu);
            {
                ToolStripMenuItem tmp = new ToolStripMenuItem(StringCodec.DecodeBase64("RQBkAGcAZQAgAEQAZQB0AGUAYwB0AA=="));
                tmp.Click += delegate
                {
                    // Only the raw selection count is checked here; SurfaceCAD.FeatureExtract
                    // receives the whole view and reads the selection itself.
                    if (MainUI.ActiveView.Selection.Count == 0) {
                        ThisApplication.MsgBox(
                           StringCodec.DecodeBase64(""),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                        return;
                    }
                    SurfaceCAD.FeatureExtract(MainUI.ActiveView);
                };
                surface_menu.DropDownItems.Add(tmp);
            }
            {
                ToolStripMenuItem tmp = new ToolStripMenuItem(StringCodec.DecodeBase64("UAByAG8AagBlAGMAdAAgAEwAaQBuAGUAcwAgAHQAbwAgAFMAdQByAGYAYQBjAGUA"));
                tmp.Click += delegate
                {
                    if (MainUI.ActiveView.Selection.Count == 0)
                    {
                        ThisApplication.MsgBox(
                            StringCodec.DecodeBase64("RgBpAHIAcwB0ACAAcwBlAGwAZQBjAHQAIABzAHUAcgBmAGEAYwBlAHMAIABhAG4AZAAgAGwAaQBuAGUAcwAuAA=="),
                             MessageBoxButtons.OK,
                             MessageBoxIcon.Exclamation);
                        return;
                    }

                    // PromptForValue returns null when the user cancels; otherwise the boxed
                    // result is unboxed as the double requested through typeof(double).
                    object pitchdist = ThisApplication.PromptForValue(
                        StringCodec.DecodeBase64("UAByAG8AagBlAGMAdABpAG8AbgAgAFIAZQBzAG8AbAB1AHQAaQBvAG4A"), 
                        StringCodec.DecodeBase64("VABoAGUAIABkAGkAcwB0AGEAbgBjAGUAIABhAGwAbwBuAGcAIABlAGEAYwBoACAAbABpAG4AZQAgAHQAbwAgAHQAZQBzAHQAIABmAG8AcgAgAFoAIABoAGUAaQBnAGgAdABzAC4A"), 
                        typeof(double));
                    if (pitchdist == null)
                        return;

                    // Both the selected surfaces and lines and the entered distance go to
                    // SurfaceCAD.SurfaceProject in one call.
                    SurfaceCAD.SurfaceProject(MainUI.ActiveView, (double)pitchdist);
                };
                surface_menu.DropDownItems.Add(tmp);
            }
            #endregion
        }
        /// <summary>
        /// Runs the fillet command in a fixed order. It confirms a selection, asks for a radius,
        /// builds CADFillet (which captures the selection), computes the replacements, then merges
        /// them. The drawing is unchanged until MergeChangesToDrawing, which also creates the undo
        /// point.
        /// </summary>
        private static void FilletShapes()
        {
            if (!CamBam.CAD.PolylineUtils.ConfirmSelected(CamBamUI.MainUI.ActiveView))
                return;
            object resp = ThisApplication.PromptForValue(StringCodec.DecodeBase64(""), "", typeof(double));
            if (resp == null)
                return;
            double radius = (double)resp;
            CADFillet manipulator = new CADFillet(CamBamUI.MainUI.ActiveView, radius);
            manipulator.FilletShapes();
            manipulator.MergeChangesToDrawing(CamBamUI.MainUI.ActiveView, StringCodec.DecodeBase64(""));
        }



    }
}
