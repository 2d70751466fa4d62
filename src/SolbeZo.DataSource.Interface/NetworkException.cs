using System;

namespace SolbeZo.DataSource.Interface
{
    /// <summary>
    /// Network exceptions properly inherit from DataSourceExceptions and encapsulates report 
    /// network based errors. 
    /// </summary>
    public class NetworkException : DataSourceException
    {
        public NetworkException()
        {

        }

        public NetworkException(string message) :
            base(message)
        {

        }

        public NetworkException(string message, Exception innerException) :
            base(message, innerException)
        {

        }
    }
}
