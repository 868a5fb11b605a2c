/*
 * Parses PDF417 scans tagged AAMVA36 whose header has no record separator field, at priority 101,
 * after the priority 100 variant that expects one at index 2. Parse runs the same pipeline as the
 * other variants. ParseHeader fixes the separators and entry count, and the base CreateDictionary
 * gathers the DL subfile's coded elements. ParseFields then maps those elements through the
 * resource tables into an AamvaCard. Any exception gives null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Pelrinex.Properties;

namespace Pelrinex.AamvaPDF417
{
    //
    // HE series
    // Misconfigured DL named DL/ID 2000.
    // They only encoded partial set of data elements.
    // I call them "non-standard partial".
    //
    [AamvaPDF417Parser("NON STANDARD PARTIAL BASED ON AAMVA DL/ID 2000", Priority = 101)]
    sealed class V01_Aamva36 : AamvaPDF417, IParser
    {
        #region IParser Members

        public Card Parse(string scanned_text)
        {
            fields = new Dictionary<string, string>();
            fields_desc = new Dictionary<string, string>();
            found_bar_codes = new Dictionary<string, string>();
            fields.Add("SPEC", "NON STANDARD PARTIAL BASED ON AAMVA DL/ID 2000");

            source = scanned_text;

            // The increments and decrements around each step are skipped on failure, so the
            // catches put back the level captured here.
            int indent = Debug.IndentLevel;
            try
            {
                Debug.IndentLevel++;
                ParseHeader();
                Debug.IndentLevel--;

                CreateDictionary();

                Debug.IndentLevel++;
                ParseFields(mandatory, true);
                Debug.IndentLevel--;

                Debug.IndentLevel++;
                ParseFields(optional, false);
                Debug.IndentLevel--;

                // The card Id is computed from the raw scanned text.
                AamvaCard card = new AamvaCard(fields);
                card.Id = Card.ComputeHash(scanned_text);
                return card;
            }
            catch (ParseError)
            {
                Debug.IndentLevel = indent;
                return null;
            }
            catch (Exception)
            {
                Debug.IndentLevel = indent;
                return null;
            }
        }

        #endregion

        #region Parser's logic

        // maps bar's code to mnemonic  
        // these data elements are mandatory 
        Dictionary<string, string> mandatory = DataElementMap(Resources.Aamva2D01MandatoryElements);

        // optional data elements 
        Dictionary<string, string> optional = DataElementMap(Resources.Aamva2D01OptionalElements);

        /// <summary>
        /// A 16-character header, so the directory starts right after the entry count.
        /// </summary>
        public V01_Aamva36()
            : base(16, 0)
        {
        }

        static Dictionary<string, string> DataElementMap(string list)
        {
            var result = new Dictionary<string, string>();
            string[] lines = list.Split(new[] { '\n' });
            foreach (string line in lines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                string[] fields = line.Split(new[] { '\t' });
                result.Add(fields[1], fields[0]);
            }

            return result;
        }

        void ParseHeader()
        {
            // Layout: '@' at 0, element separator at 1, segment terminator at 2, AAMVA36 at 3 to
            // 9, a one-digit version equal to 0 at 13 and a two-digit entry count at 14 and 15.
            if (source[0] != '@')
            {
                throw new ParseError(Resources.ComplianceIndicatorNotFound);
            }

            data_element_separator = source[1];
           
            segment_terminator = source[2];

            file_type = source.Substring(3, 7);
            if (file_type != "AAMVA36")
            {
                throw new ParseError("Not AAMVA36");
            }

            // Any 'A' among the six characters from index 7 is stored as '6' in IIN.
            string iin = source.Substring(7, 6).Replace('A', '6');
            fields.Add("IIN", iin);

            if (aamva_version_number != Convert.ToInt32(source.Substring(13, 1)))
            {
                throw new ParseError(Resources.UnsuitableVersion);
            }

            number_of_entries = Convert.ToInt32(source.Substring(14, 2));
        }

        void ConvertDates()
        {
            string[] keys = 
            { 
                "ExpirationDate",
                "Birthdate",
                "IssueDate"
            };

            string val;
            foreach (string key in keys)
            {
                if (fields.TryGetValue(key, out val))
                {
                    val = val + val.Substring(0, 4);
                    val = val.Remove(0, 4);
                    fields[key] = val;
                }
            }
        }

        void ParseFields(Dictionary<string, string> codes, bool mandatory)
        {
            string value;
            string mnemonic;
            // A mnemonic already in fields makes Add throw, which ends the parse with null.
            foreach (string key in codes.Keys)
            {
                if (found_bar_codes.ContainsKey(key))
                {
                    if (found_bar_codes.TryGetValue(key, out value))
                    {
                        mnemonic = codes[key];
                        fields.Add(mnemonic, value);
                    }
                }
            }
        }

        #endregion Parser's logic
    }
}
