using System;
using System.Linq;

namespace SolbeZo.DataSource.Interface
{
    /// <summary>
    /// The exceptions that are thrown by the data source can be categorized in data source exceptions, 
    /// network exceptions and data source configuration exceptions. Other sorts of exceptions can still be 
    /// thrown but those shouldn't be catched since they are programming errors. 
    /// Data source exceptions are used when the data source encounters an error that can't be foud 
    /// in the logic of the program; the text should be retrieved from network communication or 
    /// similar. 
    /// </summary>
    public class DataSourceException : Exception
    {
        public DataSourceException()
        {

        }

        public DataSourceException(string message) :
            base(message)
        {

        }

        public DataSourceException(string message, Exception innerException) :
            base(message, innerException)
        {

        }
    }
}
