/*
 * Marks a class as a magnetic stripe parser for the emitter's reflection scan. Version keeps the
 * constructor string, and Priority, set as a named argument, orders the parser, lower numbers
 * first. Not inherited.
 */
using System;

namespace Pelrinex.MagneticStripe
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    sealed class MagneticStripeParserAttribute : Attribute, IParserAttribute
    {
        private readonly string _version;
        private int _priority;

        // positional parameters
        public MagneticStripeParserAttribute(string positionalString)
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
