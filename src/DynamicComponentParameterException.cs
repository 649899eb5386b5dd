/*
 * Exception whose message appends the missing required parameter names to the given text, so
 * ("Missing:", ["A","B"]) reads "Missing: A, B".
 */
using System;
using System.Collections.Generic;

namespace TELTATRO.WebInfrastructure
{
    public class DynamicComponentParameterException : Exception
    {
        public DynamicComponentParameterException(string message, IEnumerable<string> missingRequiredParameters)
            : base(message + " " + string.Join(", ", missingRequiredParameters))
        {
        }
    }
}
