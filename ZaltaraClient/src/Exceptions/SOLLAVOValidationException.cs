/*
 * Exception that carries a list of validation messages alongside its summary message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zaltara.Client.Exceptions
{
    public class SOLLAVOValidationException : Exception
    {
        private readonly ICollection<String> errors;

        public SOLLAVOValidationException(string message, List<string> errors) : base(message)
        {
            // Wraps the caller's list in a read-only view without copying it, so Errors cannot be
            // edited through this exception, but later changes to the passed list still show
            // through.
            this.errors = new ReadOnlyCollection<string>(errors);
        }

        public ICollection<String> Errors
        {
            get { return errors; }
        }
    }
}
