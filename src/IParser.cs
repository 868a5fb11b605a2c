/*
 * Turns scanned text into a Card; the shown AAMVA parsers return null on failure.
 */
using Pelrinex;

namespace Pelrinex {
  interface IParser {
    Card Parse(string scanned_text);
  }
}
