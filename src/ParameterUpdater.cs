/*
 * Queues parameter values of project elements requested from the UI and writes them to the
 * document one at a time. RequestUpdate keeps only the latest value per entry until a Step call
 * takes it. Step checks that the parameter still belongs to an element in the given document and
 * can be written, then sets it with Parameter.Set inside its own transaction, regenerates,
 * refreshes the active view and commits. Failures raised in that transaction are gathered by
 * FailureProc, shown on the entry and rolled back; Idle reports whether anything is still queued
 * or an open transaction remains.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace ParameterSliders
{
	class ParameterUpdater
	{
		class FailureProc : IFailuresPreprocessor
		{
			DocumentParameterEntry pe;
			public FailureProc(DocumentParameterEntry pe)
			{
				this.pe = pe;
			}
			
			FailureProc()
			{
			}
			
			/// <summary>
			/// Concatenates each failure description on its own line, shows it on the entry and
			/// answers ProceedWithRollBack so the change is undone; without messages the
			/// transaction continues.
			/// </summary>
			public FailureProcessingResult PreprocessFailures( FailuresAccessor failuresAccessor )
			{
			  if ( failuresAccessor.GetFailureMessages().Count > 0 )
			  {
			    string errors = "";
			    foreach(FailureMessageAccessor failure in failuresAccessor.GetFailureMessages() )
			    {
			      errors += failure.GetDescriptionText() + "\n";
			    }
			    pe.SetError(errors);
			    failuresAccessor.DeleteAllWarnings();
			    return FailureProcessingResult.ProceedWithRollBack ;
			  }
			  return FailureProcessingResult.Continue ;
			}
		}
		
		private static ParameterUpdater instance;
		private Transaction trans;
		/// <summary>
		/// Latest requested value for each entry; Step removes one key per call.
		/// </summary>
		private Dictionary<DocumentParameterEntry, double> requested = new Dictionary<DocumentParameterEntry, double>();
		private ParameterUpdater()
		{
		}
		
		public static ParameterUpdater Instance
		{
			get
			{
				if ( instance == null )
				{
					instance = new ParameterUpdater();
				}
				return instance;
			}
		}
		
		/// <summary>
		/// False while a value is queued or the last transaction is still open.
		/// </summary>
		public bool Idle()
		{
			if ( requested.Count > 0 )
				return false;
			if ( trans != null && !trans.HasEnded() )
				return false;
			return true;
		}
		
		public void RequestUpdate(DocumentParameterEntry pe)
		{
			if ( requested.ContainsKey(pe) )
			{
				requested[pe] = pe.Value;
				return;
			}
			requested.Add(pe, pe.Value);
		}
		
		public void Step(Document doc)
		{
			if ( requested == null || requested.Count == 0 )
				return;
			DocumentParameterEntry pe = requested.Keys.ElementAt(0);
			// A request is dropped unless its element still exists in this same document and both
			// the parameter and its definition are writable; this covers entries left over after
			// the element was deleted or another document became active.
			if (  pe == null || pe.P == null || pe.P.Element == null || pe.P.Element.Document != doc || doc.GetElement(pe.P.Id) == null || !pe.P.Element.Document.Equals(doc) || pe.P.Definition.IsReadOnly || pe.P.IsReadOnly )
			{ 
				requested.Remove(pe);
				return;
			}
			
			trans = new Transaction(doc);
			FailureHandlingOptions failOpt = trans.GetFailureHandlingOptions();
			// With the preprocessor set, failures go to the entry rather than to a dialog, and the
			// failure records are cleared after the rollback.
			failOpt.SetClearAfterRollback(true);
			failOpt.SetFailuresPreprocessor(new FailureProc(pe));
			trans.SetFailureHandlingOptions(failOpt);
			
			try
			{
				trans.Start("Update parameter " + pe.P.Definition.Name);
				pe.ClearError();
				pe.P.Set(requested[pe]);
				doc.Regenerate();
				UIDocument uiDoc = new UIDocument(doc);
				uiDoc.RefreshActiveView();
				trans.Commit();
			}
			catch ( Exception e )
			{
				// Any exception during the transaction rolls it back and shows its message on the
				// entry.
				trans.RollBack();
				pe.SetError(e.Message);
			}
			finally
			{
				// A rollback chosen by FailureProc makes Commit return instead of throw, so that
				// request is removed too. After an exception the value is dropped as well, so it
				// does not block the queue.
				requested.Remove(pe);
			}
		}
	}
}
