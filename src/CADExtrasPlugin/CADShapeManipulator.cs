/*
 * Gathers selected shapes, records replacement entities per source ID, and writes them into the
 * drawing as one undoable step. AddSelections fills Shapes. Subclasses compute replacements and
 * call SetModified. MergeChangesToDrawing then removes each source entity and adds its
 * replacements on the same layer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CamBam;
using CamBam.CAD;
using CamBam.Geom;
using CamBam.UI;
namespace CADExtras
{
    public class CADShapeManipulator
    {
        public ShapeList Shapes;
        public Dictionary<int, CADShapeManipulatorStatus> ShapeStatus;
        /// <summary>
        /// Created lazily, so it stays null until the first SetModified call; MergeChangesToDrawing
        /// treats null and empty alike.
        /// </summary>
        public Dictionary<int, List<Entity>> ModifiedShapes;

        public void AddSelections(ICADView view)
		{
			this.Shapes = new ShapeList(view.Selection.Count);
			this.Shapes.ApplyTransformations = true;
			this.Shapes.AddSelectedEntities(view);
		}

		public void SetModified (int ID, List<Entity> mods)
		{
			if (this.ModifiedShapes == null) this.ModifiedShapes = new Dictionary<int, List<Entity>>();
			// Repeated calls for one ID accumulate: later lists are appended to the stored one,
			// and a stored null is simply replaced.
			if (this.ModifiedShapes.ContainsKey (ID))
			{
				//0 is a valid ID - it means that the shape is undeleted but we aren't sure what the correct ID
				//in the file is since it may have changed during our processing. 
				List<Entity> list = this.ModifiedShapes [ID];
				if (list == null)
				{
					this.ModifiedShapes [ID] = mods;
					return;
				}
				list.AddRange (mods);
			}
			else
			{
				this.ModifiedShapes.Add (ID, mods);
			}
		}

		public void SetModified (int ID, Entity mod)
		{
			this.SetModified (ID, new List<Entity> { mod });
        }
        
        public void MergeChangesToDrawing(ICADView view, string undo_action)
        {
            // With nothing recorded, no undo point is created and the drawing is left untouched.
            if ((this.ModifiedShapes == null) || (this.ModifiedShapes.Count == 0))
                return;
            // The undo point is taken before any edit. Each touched layer's entity list is then
            // registered once, with LayersModified serving as a set, so undo can restore it.
            CamBamUI.MainUI.UndoBuffer.AddUndoPoint(undo_action);
            view.SuspendRefresh();
            try
            {
                view.ClearSelections();
                Dictionary<Layer, object> LayersModified = new Dictionary<Layer, object>();
                foreach (int ent_id in this.ModifiedShapes.Keys)
                {
                    Layer layer = null;
                    Entity ent_to_delete = null;
                    List<Entity> mods_to_add = this.ModifiedShapes[ent_id];
                    if (mods_to_add == null)
                        continue;
                    // An ID of zero or less has no source to delete, so its replacements go on the
                    // active layer; a positive ID that cannot be found is logged and handled the
                    // same way.
                    if (ent_id > 0)
                    {
                        ent_to_delete = view.CADFile.FindPrimitive(ent_id);
                        if (ent_to_delete == null)
                        {
                            ThisApplication.AddLogMessage(StringCodec.DecodeBase64("RQBuAHQAaQB0AHkAIAB7ADAAfQAgAG4AbwB0ACAAZgBvAHUAbgBkACEA"), new object[] { ent_id });
                        }
                        else
                        {
                            layer = ent_to_delete.Layer;
                        }
                    }
                    if (layer == null)
                    {
                        layer = CamBamUI.MainUI.ActiveView.CADFile.EnsureActiveLayer(true);
                    }
                    if (!LayersModified.ContainsKey(layer))
                    {
                        CamBamUI.MainUI.UndoBuffer.Add(layer.Entities);            
                        LayersModified.Add(layer, null);
                    }
                    if (ent_to_delete != null)
                        view.CADFile.RemovePrimitive(ent_to_delete);
                    foreach (Entity ent in mods_to_add)
                    {
                        // A single replacement without its own ID takes over the source's ID;
                        // otherwise every replacement gets 0 so the file assigns new IDs. For
                        // example, ID 12 replaced by one polyline keeps 12, while three pieces all
                        // get 0.
                        if ((ent.ID == 0) && (ent_id > 0) && (mods_to_add.Count == 1))
                            ent.ID = ent_id;
                        else
                            ent.ID = 0;
                        // The source's Tag is carried over to every replacement, so data attached
                        // to the old entity stays attached.
                        if (ent_to_delete != null)
                            ent.Tag = ent_to_delete.Tag;
                    }
                    view.CADFile.Add(mods_to_add, layer);
                    
                }
            }
            catch(Exception ex)
            {
                // An exception stops the loop, but entries already merged stay in the drawing; the
                // finally block still resumes refresh.
                ThisApplication.HandleException(ex);
            }
            finally
            {
                view.ResumeRefresh();
            }
		}
    }
}
