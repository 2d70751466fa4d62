using System;

namespace SolbeZo.Taggers.Interface
{
    /// <summary>
    /// Thrown by a tagger when a file can't be tagged or read.
    /// </summary>
    public class TaggerException : Exception
    {
        public TaggerException(string message) :
            base(message)
        {

        }

        public TaggerException(string message, Exception innerException) :
            base(message, innerException)
        {

        }
    }
}
