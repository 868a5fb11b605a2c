/*
 * Gives a parser a version label and a settable priority.
 */
using System;

using Pelrinex;

namespace Pelrinex {
  interface IParserAttribute
  {
    int Priority { get; set;}
    string Version { get;}
  }
}
