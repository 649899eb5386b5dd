/*
 * Exception whose message appends the missing dependency names, comma-separated, so ("Missing:",
 * ["X","Y"]) reads "Missing: X, Y".
 */
using System;
using System.Collections.Generic;

namespace TELTATRO.WebInfrastructure
{
    public class MissingDependenciesException : Exception
    {
        public MissingDependenciesException(string message, IEnumerable<string> missingDependencies)
            : base(message + " " + string.Join(", ", missingDependencies))
        {
        }
    }
}
