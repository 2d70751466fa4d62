using System;

namespace SolbeZo.DataSource.Interface
{
    /// <summary>
    /// Data source configuration exceptions are thrown when there has been
    /// an error while configuring the data source.
    /// </summary>
    public class DataSourceConfigurationException : DataSourceException
    {
        public DataSourceConfigurationException()
        {

        }

        public DataSourceConfigurationException(string message) :
            base(message)
        {

        }

        public DataSourceConfigurationException(string message, Exception innerException) :
            base(message, innerException)
        {

        }
    }
}
