// Replacement for SimpleJSON.NET (not served): only the members the game calls.
using System;

namespace SimpleJSON
{
    /// <summary>A JSON syntax error; Position is the character offset in the decoded text.</summary>
    public class ParseError : Exception
    {
        public readonly int Position;

        public ParseError(string message, int position)
            : base(message)
        {
            Position = position;
        }
    }
}
