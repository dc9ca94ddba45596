// A stand-in for the Revit API: transactions and their failure handling.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Changes made between Start and Commit are undone by RollBack, or by Commit when the failures
    /// preprocessor asks for a rollback. A commit raises the application's DocumentChanged.
    /// </summary>
    public class Transaction
    {
        Document document;
        FailureHandlingOptions options = new FailureHandlingOptions();
        bool started;
        bool ended;

        public Transaction(Document document)
        {
            this.document = document;
        }

        public void Start(string name)
        {
            if (started || document.undo != null)
            {
                throw new InvalidOperationException("Another transaction is open on the document.");
            }
            started = true;
            document.undo = new List<Action>();
        }

        public void Commit()
        {
            checkOpen();
            // The stand-in regenerates no geometry, so it posts no failures.
            if (options.preprocessor != null
                && options.preprocessor.PreprocessFailures(new FailuresAccessor()) == FailureProcessingResult.ProceedWithRollBack)
            {
                RollBack();
                return;
            }
            document.undo = null;
            ended = true;
            document.Application.raiseDocumentChanged(document);
        }

        public void RollBack()
        {
            checkOpen();
            for (int i = document.undo.Count - 1; i >= 0; i--)
            {
                document.undo[i]();
            }
            document.undo = null;
            ended = true;
        }

        public bool HasEnded()
        {
            return ended;
        }

        public FailureHandlingOptions GetFailureHandlingOptions()
        {
            return options;
        }

        public void SetFailureHandlingOptions(FailureHandlingOptions options)
        {
            this.options = options;
        }

        private void checkOpen()
        {
            if (!started || ended)
            {
                throw new InvalidOperationException("The transaction is not open.");
            }
        }
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor preprocessor;

        /// <summary>
        /// No failure outlives its transaction in the stand-in, so there is nothing to clear.
        /// </summary>
        public void SetClearAfterRollback(bool clearAfterRollback)
        {
        }

        public void SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            this.preprocessor = preprocessor;
        }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public enum FailureProcessingResult { Continue, ProceedWithRollBack }

    public class FailuresAccessor
    {
        List<FailureMessageAccessor> messages = new List<FailureMessageAccessor>();

        public IList<FailureMessageAccessor> GetFailureMessages()
        {
            return messages;
        }

        public void DeleteAllWarnings()
        {
            messages.Clear();
        }
    }

    public class FailureMessageAccessor
    {
        string description;

        internal FailureMessageAccessor(string description)
        {
            this.description = description;
        }

        public string GetDescriptionText()
        {
            return description;
        }
    }
}
