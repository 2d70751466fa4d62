using System;

namespace SolbeZo.Taggers.Interface
{
    /// <summary>
    /// Thrown by a tagger when a file is missing or can't be accessed.
    /// </summary>
    public class IOException : TaggerException
    {
        public IOException(string message) :
            base(message)
        {

        }

        public IOException(string message, Exception innerException) :
            base(message, innerException)
        {

        }
    }
}
