/*
 * Decides whether an exception is a known failure and, if so, gathers a reason and suggestion
 * texts for it. The constructor runs the analysis once and stores the result in readonly fields.
 * The analysis walks the inner-exception chain from the outermost exception inward and stops at
 * the first access or I/O exception. That exception's message becomes the reason, and a fixed set
 * of suggestions is read from EmbeddedStrings.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace App
{
  public class ExceptionDetails
    {
        public readonly Exception WrappedException;
        public readonly bool IsKnownFailure;
        public readonly string Reason;
        public readonly List<string> Suggestions;
    
        public ExceptionDetails(Exception exception)
        {
            WrappedException = exception;
            // Analyze writes Reason and Suggestions straight through its out parameters, which C#
            // allows for readonly fields inside a constructor.
            IsKnownFailure = Analyze(exception, out Reason, out Suggestions);
        }

        private bool Analyze(Exception exception, out string reason, out List<string> suggestions)
        {
            // Both outputs are assigned before any branch, so an unmatched chain returns false
            // with an empty reason and an empty, non-null list.
            reason = "";
            suggestions = new List<string>();

            if (exception is UnauthorizedAccessException)
            {
                reason = exception.Message;
                suggestions.Add(EmbeddedStrings.GetString(2491));
                suggestions.Add(EmbeddedStrings.GetString(2584));

                return true;
            }

            else if (exception is IOException)
            {
                reason = exception.Message;
                suggestions.Add(EmbeddedStrings.GetString(2655));
                suggestions.Add(EmbeddedStrings.GetString(2774));
                suggestions.Add(EmbeddedStrings.GetString(2875));
                suggestions.Add(EmbeddedStrings.GetString(2584));
                suggestions.Add(EmbeddedStrings.GetString(2920));

                return true;
            }

            // A wrapper exception whose inner exception is an access or I/O failure still counts
            // as known. Each recursive call replaces the reason and the list, so only the matching
            // level's values survive.
            if (exception.InnerException != null)
            {
                return Analyze(exception.InnerException, out reason, out suggestions);
            }

            return false;
        }
    }
}
