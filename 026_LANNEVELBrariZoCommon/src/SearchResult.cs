/*
 * Holds one search hit's message-id, subject, author, date text, match score and highlight text.
 */
using System;

namespace LANNEVEL.BrariZo.Common {
    [Serializable]
    public struct SearchResult {
        public string MessageID;
        public string Subject;
        public string Author;
        public string Date;
        public double MatchRating;
        public string Highlight;
    }
}
