/*
 * Picks a card parser for scanned text. The static constructor scans this assembly once for
 * classes carrying either parser attribute, creates one shared instance of each and files it in a
 * list keyed by priority. EmitCard tries them from the lowest priority number up and returns the
 * first non-null card, or null if every parser fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Pelrinex.MagneticStripe;

namespace Pelrinex
{
    public class AamvaEmitter
    {
        // parsers ordered by priority
        private static SortedList<int, IParser> parsers;

        // finds the nearest free priority slot
        private static int FindPriority(int priority)
        {
            // Collisions move up one slot at a time: two parsers declaring 100 land at 100 and
            // 101. Passing int.MaxValue throws.
            while (parsers.ContainsKey(priority))
            {
                priority = checked(priority + 1);
            }
            return priority;
        }

        static AamvaEmitter()
        {
            parsers = new SortedList<int, IParser>();
            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (Type type in assembly.GetTypes())
            {
                IParserAttribute attribute =
                    (IParserAttribute) Attribute.GetCustomAttribute(type, typeof(AamvaPDF417ParserAttribute)) ??
                    (IParserAttribute) Attribute.GetCustomAttribute(type, typeof(MagneticStripeParserAttribute));
                if (attribute != null)
                {
                    parsers.Add(FindPriority(attribute.Priority), (IParser) assembly.CreateInstance(type.FullName));
                }
            }
        }

        public static AamvaCard EmitCard(string scanned_text)
        {
            // Values come out in ascending key order, so the stripe parser at 10 runs before the
            // PDF417 parsers at 99 to 102.
            foreach (IParser parser in parsers.Values)
            {
                Debug.IndentLevel++;
                AamvaCard card = (AamvaCard) parser.Parse(scanned_text);
                Debug.IndentLevel--;
                if (card != null)
                {
                    return card;
                }
            }
            return null;
        }

        public static AamvaCard EmitCard(string scanned_text, TraceListener tracer)
        {
            return EmitCard(scanned_text);
        }
    }
}
