/*
 * Marks a class as a PDF417 parser for the emitter's reflection scan. Version keeps the
 * constructor string, and Priority, set as a named argument, orders the parser, lower numbers
 * first. One per class, not inherited.
 */
using System;

namespace Pelrinex
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    sealed class AamvaPDF417ParserAttribute : Attribute, IParserAttribute
    {
        private readonly string _version;
        private int _priority;

        // positional parameters
        public AamvaPDF417ParserAttribute(string positionalString)
        {
            _version = positionalString;
        }

        // accessors of positional parameters
        public string Version
        {
            get { return _version; }
        }

        public int Priority
        {
            get { return (_priority); }
            set { _priority = value; }
        }
    }
}
