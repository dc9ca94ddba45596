/*
 * Mirrors the current selection of family instances and their types in the slider window.
 * UpdateSelection first diffs the selection against the remembered instances and symbols; only
 * when that reports a change does it add a FamilyEntry per new element id, drop entries whose
 * element is gone, rebuild the shown id list and redraw the window, in that order, since each step
 * reads what the previous one left. Entries send edits to ParameterUpdater, and their values are
 * read back only while it is idle. SetWindow must be called before any method that touches the
 * window.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;

namespace ParameterSliders
{
	class SelectionUpdater
	{
		private static SelectionUpdater instance;
		SliderWindow w;
		/// <summary>
		/// Every entry created so far, keyed by element id, including ones not currently shown.
		/// </summary>
		Dictionary<ElementId, FamilyEntry> idToEntry = new Dictionary<ElementId, FamilyEntry>();
		/// <summary>
		/// Ids drawn in the window, in the order they were added.
		/// </summary>
		List<ElementId> shown = new List<ElementId>();
		List<FamilyInstance> selFamInsts = new List<FamilyInstance>();
		List<FamilySymbol> selFamSymbols = new List<FamilySymbol>();

		private SelectionUpdater()
		{
		}
		
		public static SelectionUpdater Instance
		{
			get
			{
				if ( instance == null )
				{
					instance = new SelectionUpdater();
				}
				return instance;
			}
		}

		public void SetWindow(SliderWindow w)
		{
			this.w = w;
		}

		public void Clear(Document doc)
		{
			shown = new List<ElementId>();
			DisableEventHandlers();
			idToEntry = new Dictionary<ElementId, FamilyEntry>();
			w.Clear();
		}

		private void DisableEventHandlers()
		{
			foreach(FamilyEntry fe in idToEntry.Values)
			{
				fe.DisableHanders();
			}
		}

		public void UpdateSelection(Document doc)
		{
			if ( doc.IsReadOnly )
			{
				w.Clear();
				return;
			}
			
			UIDocument uiDoc = new UIDocument(doc);
			
			if ( updateSelection(uiDoc) )
			{
				updateDictionary(doc);
				updateFamilyEntries(doc);
				updateWindow(doc);
			}
		}
		
		/// <summary>
		/// Returns true whenever the selection holds any family instance, even an unchanged one, so
		/// the window refreshes on each call while instances are selected; with none selected it is
		/// true only if remembered instances or symbols are dropped.
		/// </summary>
		private bool updateSelection(UIDocument uiDoc)
		{
			ElementClassFilter ecf = new ElementClassFilter(typeof(FamilyInstance));
			ElementSet eleColl = uiDoc.Selection.Elements;
			List<FamilyInstance> newFamInsts = new List<FamilyInstance>();
			List<FamilySymbol> newFamSymbols = new List<FamilySymbol>();
			bool selectionChanged = false;
			
			foreach(Element ele in eleColl)
			{
				if ( ecf.PassesFilter(ele) )
				{
					newFamInsts.Add(ele as FamilyInstance);
					// Several selected instances of one type yield a single symbol entry.
					if ( !newFamSymbols.Contains((ele as FamilyInstance).Symbol) )
						newFamSymbols.Add((ele as FamilyInstance).Symbol);
					selectionChanged = true;
				}
			}
			
			// Add family instances that are not already selected
			foreach(FamilyInstance fi in newFamInsts)
			{
				if ( !selFamInsts.Contains(fi) )
				{
					selFamInsts.Add(fi);
					selectionChanged = true;
				}
			}
			
			// Remove unselected family instances
			foreach(FamilyInstance fi in new List<FamilyInstance>(selFamInsts))
			{
				if ( !newFamInsts.Contains(fi) )
				{
					selFamInsts.Remove(fi);
					selectionChanged = true;
				}
			}
			
			// Add new family symbols
			foreach(FamilySymbol fs in newFamSymbols)
			{
				if ( !selFamSymbols.Contains(fs) )
				{
					selFamSymbols.Add(fs);
					selectionChanged = true;
				}
			}
			
			// Remove old family symbols
			foreach(FamilySymbol fs in new List<FamilySymbol>(selFamSymbols))
			{
				if ( !newFamSymbols.Contains(fs) )
				{
					selFamSymbols.Remove(fs);
					selectionChanged = true;
				}
			}
			
			return selectionChanged;
		}
		
		private void updateDictionary(Document doc)
		{
			foreach(Element e in selFamInsts)
			{
				if ( !idToEntry.ContainsKey(e.Id) )
				{
					idToEntry.Add(e.Id, new FamilyEntry(e, w, ParameterUpdater.Instance.RequestUpdate));
				}
			}
			
			foreach(Element e in selFamSymbols)
			{
				if ( !idToEntry.ContainsKey(e.Id) )
				{
					idToEntry.Add(e.Id, new FamilyEntry(e, w, ParameterUpdater.Instance.RequestUpdate));
				}
			}
			
			// Remove null or elements from enumeration
			List<ElementId> idCopy = new List<ElementId>(idToEntry.Keys);
			foreach(ElementId id in idCopy)
			{
				// Entries whose element no longer exists or lives in another document have their
				// handlers detached before removal.
				if ( (id == null) || (null == doc.GetElement(id)) || (doc.GetElement(id).Document != doc) )
				{
					FamilyEntry fe;
					idToEntry.TryGetValue(id, out fe);
					fe.DisableHanders();
					idToEntry.Remove(id);
				}
			}
		}
		
		public void updateFamilyEntries(Document doc)
		{
			List<ElementId> copy = new List<ElementId>(shown);
			FamilyEntry comp;
			foreach(ElementId id in copy)
			{
				try
				{
					// An id the document refuses to resolve is treated as gone.
					doc.GetElement(id);
				}
				catch
				{
					shown.Remove(id);
					continue;
				}
				
				if ( !(idToEntry.ContainsKey(id)) )
				{
					shown.Remove(id);
					continue;
				}
				
				comp = idToEntry[id];
				
				// While any instance is selected, unpinned entries drop out here and come back
				// below if still selected, whereas pinned ones remain; with nothing selected,
				// every still-valid entry stays, so the last sliders remain visible after
				// deselecting.
				if ( (comp == null) || ((!comp.Pinned) && (selFamInsts.Count > 0)) || (comp.F == null) || (!comp.F.Id.Equals(id)) ||
					 (comp.F.Document == null) || (comp.F.Document != doc) || doc.GetElement(comp.F.Id) == null)
				{
					shown.Remove(id);
				}
			}
			
			foreach(Element fi in selFamInsts)
			{
				ElementId id = fi.Id;
				if ( fi.Document.Equals(doc) && idToEntry.ContainsKey(id) && !(shown.Contains(id)))
				{
					shown.Add(id);
				}
			}
			
			foreach(Element fs in selFamSymbols)
			{
				ElementId id = fs.Id;
				if ( fs.Document.Equals(doc) && idToEntry.ContainsKey(id) && !(shown.Contains(id)))
				{
					shown.Add(id);
				}
			}
			
			// Values are refreshed from the document only when no parameter write is queued or
			// open, so slider positions awaiting a write are not reset.
			if ( ParameterUpdater.Instance.Idle() )
			{
				foreach(ElementId id in new List<ElementId>(shown))
				{
					FamilyEntry fe = idToEntry[id];
					if ( fe.F != null && fe.F.Document.Equals(doc) && doc.GetElement(fe.F.Id) != null )
					{
						fe.Update(doc);
					}
					else
					{
						shown.Remove(id);
						idToEntry.TryGetValue(id, out fe);
						fe.DisableHanders();
						idToEntry.Remove(fe.ID);
					}
				}
			}
		}
		
		private void updateWindow(Document doc)
		{
			// The window is rebuilt from scratch each time, in shown order.
			w.Clear();
			foreach(ElementId id in new List<ElementId>(shown))
			{
				if ( !idToEntry.ContainsKey(id) )
				{
					shown.Remove(id);
					continue;
				}
				FamilyEntry fe = idToEntry[id];
				// NaN lets each control size its height to its content.
				fe.Control.Height = Double.NaN;
				// Instances and types go to separate sections of the window.
				if ( fe.F is FamilyInstance )
				{
					w.AddInstance(fe.Control);
				}
				if ( fe.F is FamilySymbol )
				{
					w.AddSymbol(fe.Control);
				}
			}
		}
	}
}
