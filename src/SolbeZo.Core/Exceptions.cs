using System;

namespace SolbeZo.Core
{
    /// <summary>
    /// Represents errors that are thrown because of invalid configuration.
    /// </summary>
    public class InvalidConfigurationException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public InvalidConfigurationException()
        {

        }

        /// <summary>
        /// Constructor that is initialized with a specified error message.
        /// </summary>
        /// <param name="message">Message that describes the error.</param>
        public InvalidConfigurationException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Constructor that is initialized with a specified error message
        /// and a reference to the inner exception that is the cause
        /// of this exception.
        /// </summary>
        /// <param name="message">Message that describes the error.</param>
        /// <param name="innerException">Excpetion that is the cause of this exception.</param>
        public InvalidConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// Represents errors that are thrown because a plugin could not be constructed.
    /// </summary>
    public class InvalidPluginException : InvalidConfigurationException
    {
        /// <summary>
        /// Path to plugin file.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Full name of the type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public InvalidPluginException()
            : base()
        { 

        }

        /// <summary>
        /// Constructor that is initialized with a specified error message.
        /// </summary>
        /// <param name="message">Message that describes the error.</param>
        public InvalidPluginException(string message)
            : base(message)
        { 

        }

        /// <summary>
        /// Constructor that is initialized with a specified error message
        /// and a reference to the inner exception that is the cause
        /// of this exception.
        /// </summary>
        /// <param name="message">Message that describes the error.</param>
        /// <param name="innerException">Excpetion that is the cause of this exception.</param>
        public InvalidPluginException(string message, Exception innerException)
            : base(message, innerException)
        { 

        }
    }

}
