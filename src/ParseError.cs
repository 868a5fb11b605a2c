/*
 * Exception parsers throw when a header or field check fails; Reason keeps the given text.
 */
using System;

namespace Pelrinex
{
    class ParseError : Exception
    {
        private readonly string _reason;

        public ParseError(string reason)
        {
            _reason = reason;
        }

        public string Reason
        {
            get { return _reason; }
        }
    }
}
