/*
 * Keeps the slider window's family group in step with the active document when it is an editable
 * family document. One shared instance holds the window, which SetWindow must supply before Update
 * runs, and one FamilyDocumentEntry built from the document's FamilyManager, whose edit requests
 * go to FamilyParameterUpdater.
 */
using System.Windows;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace ParameterSliders
{
	class FamilyDocumentUpdater
	{
		private static FamilyDocumentUpdater instance;
		SliderWindow w;
		FamilyDocumentEntry fde;
		private FamilyDocumentUpdater()
		{
		}
		
		public static FamilyDocumentUpdater Instance
		{
			get
			{
				if ( instance == null )
				{
					instance = new FamilyDocumentUpdater();
				}
				return instance;
			}
		}

		public void SetWindow(SliderWindow w)
		{
			this.w = w;
		}
		
		public void Update(Document doc)
		{
			// Project documents and read-only documents get an empty window instead of family
			// sliders.
			if ( !doc.IsFamilyDocument || doc.IsReadOnly )
			{
				w.Clear();
				return;
			}
			if ( doc.FamilyManager.CurrentType != null )
			{
				w.familyGroup.Header = doc.FamilyManager.CurrentType.Name;
				// The entry is rebuilt only when none exists or its manager has no current type;
				// otherwise it is refreshed in place.
				if ( fde == null || fde.FM == null || fde.FM.CurrentType == null )
				{
					fde = new FamilyDocumentEntry(doc.FamilyManager, w, FamilyParameterUpdater.Instance.RequestUpdate);
					fde.Control.Margin = new Thickness(0);
					w.familyGroup.Content = fde.Control;
				}
				else if ( FamilyParameterUpdater.Instance.Idle() )
				{
					fde.Update(doc);
				}
			}
			else
			{
				w.NoFamilyManager();
			}
		}
		
		public void Clear()
		{
			// Pending requests are discarded along with the entry.
			if ( fde != null )
			{
				FamilyParameterUpdater.Instance.Clear();
				fde.DisableHanders();
				fde = null;
			}
		}
	}
}
