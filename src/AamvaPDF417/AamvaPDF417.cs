/*
 * Turns PDF417 barcode text into an AamvaCard. Three sealed variants share an abstract base but
 * each has its own header layout, version and priority. Each Parse first resets its dictionaries.
 * ParseHeader then reads the separators, IIN and entry count. Next, CreateDictionary finds the DL
 * directory entry and splits that subfile into three-character codes with values, and ParseFields
 * copies the values whose codes appear in the resource maps into fields under their mnemonics,
 * mandatory map first. Any exception along the way makes Parse return null and restore the Debug
 * indent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Pelrinex.Properties;

namespace Pelrinex.AamvaPDF417
{
    /// <summary>
    /// Holds one parse's state. Parse rebuilds the dictionaries and ParseHeader overwrites the
    /// separators and counts before they are read, so nothing from an earlier scan is used.
    /// </summary>
    abstract class AamvaPDF417
    {
        /// <summary>
        /// Output of a parse keyed by mnemonic, holding SPEC, IIN and every mapped element; it is
        /// handed to the AamvaCard.
        /// </summary>
        protected Dictionary<string, string> fields;
        protected Dictionary<string, string> fields_desc;
        /// <summary>
        /// Raw elements of the DL subfile keyed by their three-character code; a repeated code
        /// keeps its last value.
        /// </summary>
        protected Dictionary<string, string> found_bar_codes;

        protected string source;

        protected char data_element_separator;
        protected char record_separator;
        protected char segment_terminator;
        protected string file_type;

        /// <summary>
        /// Entry count read from the header; it bounds the search for the DL directory entry.
        /// </summary>
        protected int number_of_entries;

        /// <summary>
        /// Index of the first 10-character directory entry, which equals each variant's header
        /// length.
        /// </summary>
        protected readonly int header_length;
        protected readonly int aamva_version_number;

        protected virtual void CreateDictionary()
        {
            // position points to first DL
            int position = header_length;

            int index = 0;
            string subfile_type;

            // Each directory entry is 10 characters: a two-letter subfile type, a four-digit
            // offset and a four-digit length. With header_length 19 and a first entry of type ID,
            // the DL entry is read at 29.
            while (index < number_of_entries)
            {
                subfile_type = source.Substring(position, 2);
                if (subfile_type == "DL")
                {
                    break;
                }

                ++index;
                position += 10;
            }

            // Convert.ToInt32 throws on non-digit text, and Parse turns that into a null result.
            int offset = Convert.ToInt32(source.Substring(position + 2, 4));
            int length = Convert.ToInt32(source.Substring(position + 6, 4));
            // The stated offset moves two characters later for each entry beyond the first: with 3
            // entries an offset of 41 becomes 45.
            offset += (number_of_entries - 1) * 2;
            // Clips the length so Substring stays inside the text: offset 45, length 300 and a
            // 200-character scan give length 155.
            if (offset + length > source.Length)
            {
                length = source.Length - offset;
            }

            string sub_source = source.Substring(offset, length);
            // Both the element separator and the segment terminator end a token. Tokens shorter
            // than three characters, such as the empty string between adjacent separators, carry
            // no code and are skipped.
            string[] arr = sub_source.Split(new[] { data_element_separator, segment_terminator });
            string code;
            string value;
            foreach (string s in arr)
            {
                if (string.IsNullOrEmpty(s) || s.Length < 3)
                {
                    continue;
                }
                // For the token DAQ123456 the code is DAQ and the value is 123456, with
                // surrounding whitespace trimmed.
                code = s.Substring(0, 3);
                value = s.Substring(3, s.Length - 3).Trim();
                found_bar_codes[code] = value;
            }
        }

        /// <summary>
        /// header_length is the index where the directory starts. aamva_version is the version
        /// number that ParseHeader requires in the header.
        /// </summary>
        protected AamvaPDF417(int header_length, int aamva_version)
        {
            this.header_length = header_length;
            aamva_version_number = aamva_version;
        }
    }

    [AamvaPDF417Parser("AAMVA DL/ID 2000", Priority = 99)]
    sealed class V01_Aamva630 : AamvaPDF417, IParser
    {
        #region IParser Members

        /// <summary>
        /// This is the first PDF417 variant tried, at priority 99, and it expects the AAMVA tag
        /// with a two-digit version equal to 1.
        /// </summary>
        public Card Parse(string scanned_text)
        {
            fields = new Dictionary<string, string>();
            fields_desc = new Dictionary<string, string>();
            found_bar_codes = new Dictionary<string, string>();
            fields.Add("SPEC", "AAMVA DL/ID 2000");

            source = scanned_text;

            // Captured before any increment so either catch can restore the indent, whichever step
            // threw.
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

                AamvaCard card = new AamvaCard(fields);
                // The Id is computed from the whole scanned text, not from the parsed fields.
                card.Id = Card.ComputeHash(scanned_text);
                return card;
            }
            catch (ParseError)
            {
                // A failed header check and any other exception, such as an index past the end of
                // a short scan, both end in null, so the emitter moves on to the next parser.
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

        public V01_Aamva630() : base(19, 1)
        {
        }

        /// <summary>
        /// Each non-empty resource line holds a mnemonic and a code separated by a tab, and the map
        /// runs from code to mnemonic. A repeated code makes Add throw, and because the maps are
        /// field initializers that failure happens while the parser is constructed.
        /// </summary>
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
            // The header checks run in order and stop at the first mismatch with a ParseError.
            if (source[0] != '@')
            {
                throw new ParseError(Resources.ComplianceIndicatorNotFound);
            }

            data_element_separator = source[1];
            record_separator = source[2];
            // Characters 30 and 28 are the ASCII record separator and file separator controls.
            if ((record_separator != 30) && (record_separator != 28))
            {
                throw new ParseError(Resources.RecordSeparatorNotFound);
            }

            segment_terminator = source[3];

            file_type = source.Substring(4, 5);
            if (file_type != "AAMVA")
            {
                throw new ParseError("Not AAMVA");
            }

            // IIN is added before the version check, but a failed check discards fields along with
            // the whole parse.
            fields.Add("IIN", source.Substring(9, 6));

            if (aamva_version_number != Convert.ToInt32(source.Substring(15, 2)))
            {
                throw new ParseError(Resources.UnsuitableVersion);
            }

            // Characters 17 and 18 hold the entry count and end the 19-character header that the
            // constructor passes as header_length.
            number_of_entries = Convert.ToInt32(source.Substring(17, 2));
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
            // The loop walks the map, not the scan, so codes outside the map are ignored. A
            // mnemonic already in fields makes Add throw and the parse return null; this happens,
            // for example, when the mandatory and optional maps share a mnemonic and both codes
            // are present.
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
    //
    // HE series
    // Misconfigured DL named DL/ID 2000.
    // They only encoded partial set of data elements.
    // I call them "non-standard partial".
    //
    [AamvaPDF417Parser("NON STANDARD PARTIAL BASED ON AAMVA DL/ID 2000", Priority = 100)]
    sealed class V01_Aamva36_1 : AamvaPDF417, IParser
    {
        #region IParser Members

        /// <summary>
        /// Priority 100, so it runs only after the priority 99 variant has returned null.
        /// </summary>
        public Card Parse(string scanned_text)
        {
            fields = new Dictionary<string, string>();
            fields_desc = new Dictionary<string, string>();
            found_bar_codes = new Dictionary<string, string>();
            fields.Add("SPEC", "NON STANDARD PARTIAL BASED ON AAMVA DL/ID 2000");

            source = scanned_text;

            int indent = Debug.IndentLevel;
            try
            {
                Debug.IndentLevel++;
                ParseHeader();
                Debug.IndentLevel--;

                // Uses the base CreateDictionary, including its per-entry offset shift.
                CreateDictionary();

                Debug.IndentLevel++;
                ParseFields(mandatory, true);
                Debug.IndentLevel--;

                Debug.IndentLevel++;
                ParseFields(optional, false);
                Debug.IndentLevel--;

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

        public V01_Aamva36_1()
            : base(17, 0)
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
            // Layout: '@', then the element separator, a record separator that must be character
            // 28 and the segment terminator. AAMVA36 sits at 4 to 10, a one-digit version equal to
            // 0 at 14 and a two-digit entry count at 15, so the directory starts at 17.
            if (source[0] != '@')
            {
                throw new ParseError(Resources.ComplianceIndicatorNotFound);
            }

            data_element_separator = source[1];
            record_separator = source[2];
            if (record_separator != 28)
            {
                throw new ParseError(Resources.RecordSeparatorNotFound);
            }

            segment_terminator = source[3];

            file_type = source.Substring(4, 7);
            if (file_type != "AAMVA36")
            {
                throw new ParseError("Not AAMVA36");
            }

            // Any 'A' among the six characters from index 8 is stored as '6'.
            string iin = source.Substring(8, 6).Replace('A', '6');
            fields.Add("IIN", iin);

            if (aamva_version_number != Convert.ToInt32(source.Substring(14, 1)))
            {
                throw new ParseError(Resources.UnsuitableVersion);
            }

            number_of_entries = Convert.ToInt32(source.Substring(15, 2));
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
    //
    // HA series
    // OR series
    // They only encoded partial set of data elements.
    //
    [AamvaPDF417Parser("PARTIAL AAMVA DL/ID 2000", Priority = 102)]
    sealed class V01_woRS : AamvaPDF417, IParser
    {
        #region IParser Members

        /// <summary>
        /// Priority 102, the last PDF417 variant tried; its header has no record separator field.
        /// </summary>
        public Card Parse(string scanned_text)
        {
            fields = new Dictionary<string, string>();
            fields_desc = new Dictionary<string, string>();
            found_bar_codes = new Dictionary<string, string>();
            fields.Add("SPEC", "PARTIAL AAMVA DL/ID 2000");

            source = scanned_text;
            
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

        public V01_woRS() : base(18, 1)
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
            if (source[0] != '@')
            {
                throw new ParseError(Resources.ComplianceIndicatorNotFound);
            }

            // Layout: '@', element separator, segment terminator, then a five-character file type
            // at 3 that is stored but not compared. IIN follows at 8, a two-digit version equal to
            // 1 at 14 and the entry count at 16, which makes the 18-character header.
            data_element_separator = source[1];
            segment_terminator = source[2];

            file_type = source.Substring(3, 5);

            fields.Add("IIN", source.Substring(8, 6));

            if (aamva_version_number != Convert.ToInt32(source.Substring(14, 2)))
            {
                throw new ParseError(Resources.UnsuitableVersion);
            }

            number_of_entries = Convert.ToInt32(source.Substring(16, 2));
        }

        /// <summary>
        /// The directory walk is the base one, but here the stated offset is reduced by one instead
        /// of being shifted per entry: an offset of 41 reads from index 40.
        /// </summary>
        protected override void CreateDictionary()
        {
            // position points to first DL
            int position = header_length;

            int index = 0;
            string subfile_type;

            while (index < number_of_entries)
            {
                subfile_type = source.Substring(position, 2);
                if (subfile_type == "DL")
                {
                    break;
                }

                ++index;
                position += 10;
            }

            int offset = Convert.ToInt32(source.Substring(position + 2, 4));
            offset--;
            int length = Convert.ToInt32(source.Substring(position + 6, 4));
            if (offset + length > source.Length)
            {
                length = source.Length - offset;
            }

            string sub_source = source.Substring(offset, length);
            // Only the element separator splits here, so the segment terminator stays inside
            // whichever token contains it.
            string[] arr = sub_source.Split(new[] { data_element_separator });
            string code;
            string value;
            foreach (string s in arr)
            {
                if (string.IsNullOrEmpty(s) || s.Length < 3)
                {
                    continue;
                }
                code = s.Substring(0, 3);
                value = s.Substring(3, s.Length - 3).Trim();
                found_bar_codes[code] = value;
            }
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
