/*
 * Parses a three-track magnetic stripe dump into an AamvaCard. Parse splits the text into tracks,
 * checks that track 2 starts with ;636 and stores the tracks in instance fields. Extractors then
 * each add one field to _fields when their regex matches. Only the license number is required: its
 * absence throws, and Parse turns that into null.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Pelrinex.MagneticStripe
{
    [MagneticStripeParser("AAMVA DL/ID 2000", Priority = 10)]
    sealed class AamvaStripe01_3T : IParser
    {
        private const string kTrackSeparator = "\r";

        #region IParser Members

        public Card Parse(string scanned_text)
        {
            try
            {
                // Splits on a lone carriage return; tracks past the third are ignored.
                string[] tracks = Regex.Split(scanned_text, kTrackSeparator);
                if (!ValidateFormat(tracks))
                {
                    return null;
                }

                _track1 = tracks[0];
                _track2 = tracks[1];
                _track3 = tracks[2];

                _fields = new Dictionary<string, string>();
                _card = new AamvaCard(_fields);

                ParseLicenseNumber();
                ParseName();
                ParseGender();
                ParseAddress();
                ParseBirthdate();
                ParseJurisdictionCode();
                ParseCity();
                ParsePostalCode();

                return _card;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool ValidateFormat(string[] tracks)
        {
            //
            // validate code type
            //
            if (tracks[1][0] != ';')
            {
                return false;
            }
            if (tracks[1][1] != '6')
            {
                return false;
            }
            //
            // track2->subfile_type = "636"
            //
            if (tracks[1].Substring(1, 3) != "636")
            {
                return false;
            }
            if (tracks.Length < 3)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Parser's logic

        private void ParsePostalCode()
        {
            // Two characters after '%', then 4 to 11 word characters: %AB902101234 gives
            // 902101234.
            Match match = Regex.Match(_track3, "^%.{2}(\\w{4,11})");
            if (match.Success)
            {
                string val = match.Groups[1].Value.Trim();
                _fields.Add("MailingPostalCode", val);
            }
        }

        private void ParseCity()
        {
            // The city is the run up to the first "^" right after the two-character jurisdiction,
            // and the track must end with "?".
            Match match = Regex.Match(_track1, "^%\\w{2}([^\\^]+)\\^.*\\?$");
            if (match.Success)
            {
                // collapses all spaces and non-words to a single space char
                string val = match.Groups[1].Value.Trim();
                // LOS  ANGELES becomes LOS ANGELES. Trim runs first, so a trailing non-word
                // character leaves a trailing space.
                val = Regex.Replace(val, "[\\W\\s]+", " ");
                _fields.Add("MailingCity", val);
            }
        }

        private void ParseJurisdictionCode()
        {
            // For track 1 %CAANYTOWN^DOE$JOHN^123 MAIN ST^? the jurisdiction is CA and the city is
            // ANYTOWN.
            Match match = Regex.Match(_track1, "^%(\\w{2})");
            if (match.Success)
            {
                string val = match.Groups[1].Value;
                _fields.Add("MailingJurisdictionCode", val);
            }
        }

        private void ParseBirthdate()
        {
            // Skips four digits after the first '=' and takes the next eight: =251219800115 gives
            // 19800115.
            Match match = Regex.Match(_track2, "=\\d{4}(\\d{8})");
            if (match.Success)
            {
                _fields.Add("Birthdate", match.Groups[1].Value);
            }
        }

        private void ParseAddress()
        {
            // NextMatch skips the first caret-led run, which ParseName takes as the name, so in
            // the track above the address is 123 MAIN ST.
            Match match = Regex.Match(_track1, "\\^([a-zA-Z0-9,\\$\\s]+)\\^*?").NextMatch();
            if (match.Success)
            {
                // FORMAT: street, gslec, jurisdictionAbbr
                string address = match.Groups[1].Value.Trim();
                // collapses all spaces and non-words to a single space char
                address = Regex.Replace(address, "[\\W\\s]+", " ");
                _fields.Add("MailingAddress", address);
            }
        }

        private void ParseGender()
        {
            if (_track3.Length > 30)
            {
                // The gender is the single character at index 30 of track 3; a shorter track adds
                // no Gender.
                _fields.Add("Gender", _track3[30].ToString());
            }
        }

        private void ParseName()
        {
            // Takes the first caret-led run of letters, digits, commas, dollar signs and spaces;
            // DOE$JOHN becomes DOE JOHN once non-word characters collapse.
            Match match = Regex.Match(_track1, "\\^([a-zA-Z0-9,\\$\\s]+)\\^*?");
            if (match.Success)
            {
                // FORMAT: LNAME$FNAME
                string name = match.Groups[1].Value.Trim();
                // collapses all spaces and non-words to a single space char
                name = Regex.Replace(name, "[\\W\\s]+", " ");
                _fields.Add("Name", name);
            }
        }

        private void ParseLicenseNumber()
        {
            // Skips six digits after ';' and takes up to 13 digits before '=': ;6360141234567=
            // gives 1234567.
            Match match = Regex.Match(_track2, "^;\\d{6}(\\d{1,13})=");
            if (match.Success)
            {
                _fields.Add("LicenseNumber", match.Groups[1].Value);
            }
            else
            {
                throw new ParseError("Id not found");
            }
        }

        /// <summary>
        /// Parse sets these before any extractor runs, and the extractors read them.
        /// </summary>
        string _track1 = string.Empty;
        string _track2 = string.Empty;
        string _track3 = string.Empty;

        Dictionary<string, string> _fields;
        AamvaCard _card;

        #endregion
    }
}
