/*
 * Queues family parameter values requested from the UI and writes them to the family document one
 * at a time. RequestUpdate stores the entry's current value keyed by the entry, so several
 * requests before a step collapse into the latest value. Each Step call takes one pending entry,
 * sets it through the family manager in its own transaction, regenerates, commits and refreshes
 * the active view, then drops the request. FailureProc reports failures raised in that transaction
 * on the entry and rolls it back, and Idle tells callers whether any request or open transaction
 * remains.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace ParameterSliders
{
	class FamilyParameterUpdater
	{
		class FailureProc : IFailuresPreprocessor
		{
			FamilyParameterEntry pe;
			public FailureProc(FamilyParameterEntry pe)
			{
				this.pe = pe;
			}
			
			FailureProc()
			{
			}
			
			/// <summary>
			/// Joins every failure description, one per line, shows the text on the entry and
			/// answers ProceedWithRollBack so the whole change is undone; with no messages the
			/// transaction continues normally.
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
		
		private static FamilyParameterUpdater instance;
		private Transaction trans;
		/// <summary>
		/// Maps each entry to the last value requested for it; it is emptied one key per Step.
		/// </summary>
		private Dictionary<FamilyParameterEntry, double> requested = new Dictionary<FamilyParameterEntry, double>();
		private FamilyParameterUpdater()
		{
		}
		
		public static FamilyParameterUpdater Instance
		{
			get
			{
				if ( instance == null )
				{
					instance = new FamilyParameterUpdater();
				}
				return instance;
			}
		}
		
		/// <summary>
		/// False while any value is queued or the last transaction has not ended, so readers of
		/// document values can wait.
		/// </summary>
		public bool Idle()
		{
			if ( requested.Count > 0 )
				return false;
			if ( trans != null && !trans.HasEnded() )
				return false;
			return true;
		}
		
		public void Clear()
		{
			requested = new Dictionary<FamilyParameterEntry, double>();
		}
		
		public void RequestUpdate(FamilyParameterEntry pe)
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
			// Only one entry is handled per call; the rest stay queued for later calls.
			FamilyParameterEntry pe = requested.Keys.ElementAt(0);
			// Entries whose parameter is missing, read-only or formula-driven cannot be set, so
			// their request is dropped without a transaction.
			if (  pe.FM.CurrentType == null || pe == null || pe.P == null || pe.P.IsReadOnly || pe.P.IsDeterminedByFormula )
			{ 
				requested.Remove(pe);
				return;
			}
			
			trans = new Transaction(doc);
			FailureHandlingOptions failOpt = trans.GetFailureHandlingOptions();
			// Clearing after rollback together with the preprocessor keeps failures from reaching
			// the user as dialogs; the entry shows them instead.
			failOpt.SetClearAfterRollback(true);
			failOpt.SetFailuresPreprocessor(new FailureProc(pe));
			trans.SetFailureHandlingOptions(failOpt);
			
			try
			{
				trans.Start("Update parameter " + pe.P.Definition.Name);
				pe.ClearError();
				pe.FM.Set(pe.P, requested[pe]);
				doc.Regenerate();
				trans.Commit();
				UIDocument uiDoc = new UIDocument(doc);
				uiDoc.RefreshActiveView();
			}
			catch ( Exception e )
			{
				// An exception from Start, Set, Regenerate or Commit rolls back the transaction
				// and puts the exception text on the entry.
				trans.RollBack();
				pe.SetError(e.Message);
			}
			finally
			{
				// A request is removed once Commit returns. After an exception it is dropped too,
				// so a value that cannot be set does not block the queue.
				requested.Remove(pe);
			}
		}
	}
}
