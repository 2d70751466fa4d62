using System;
using System.Collections.Generic;

namespace SolbeZo.DataSource.Interface
{
    /// <summary>
    /// Describes a configuration property that a data source can use.
    /// </summary>
    public class ConfiurationPropertyDescription
    {
        /// <summary>
        /// Constructs a configuration property description.
        /// </summary>
        /// <param name="name">name of the configuration property. Used as the key</param>
        /// <param name="description">clear text description of the property</param>
        /// <param name="type">type of the value</param>
        /// <param name="defaultValue">value if the user has not specified a value in a configuration</param>
        /// <param name="values">Possible values</param>
        public ConfiurationPropertyDescription(string name, string description, Type type, object defaultValue, IList<object> values)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(description))
            {
                throw new ArgumentException("Name and description can't be null or empty");
            }
            if(type == null)
            {
                throw new ArgumentException("Type can't be null");
            }
            if (defaultValue == null)
            {
                throw new ArgumentException("Default value can't be null");
            }
            Name = name;
            Description = description;
            Type = type;
            DefaultValue = defaultValue;

            if (defaultValue != null && !type.IsAssignableFrom(defaultValue.GetType()))
            {
                throw new ArgumentException(string.Format("Type '{0}' is not compatible with the specified type '{1}'", defaultValue.GetType().ToString(), type.ToString()));
            }

            Values = new List<object>();
            if (values != null)
            {
                foreach (object o in values)
                {
                    if (!type.IsAssignableFrom(o.GetType()))
                    {
                        throw new ArgumentException(string.Format("Type '{0}' is not compatible with the specified type '{1}'", o.GetType().ToString(), type.ToString()));
                    }
                    Values.Add(o);
                }
            }
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public Type Type { get; private set; }
        public object DefaultValue { get; private set; }
        public IList<object> Values { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, Description);
        }
    }
}
