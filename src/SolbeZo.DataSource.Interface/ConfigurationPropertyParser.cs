/*
 * Builds a dictionary of configuration values keyed by each description's lowercased, trimmed
 * name, using the description's default wherever the input lacks that key. Both Parse overloads
 * walk the descriptions given to the constructor and match input keys case-insensitively and
 * ignoring surrounding spaces. The string overload converts each found value to the description's
 * Type, while the object overload passes it through unchanged. Input keys that no description
 * names are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeZo.DataSource.Interface
{
    public class ConfigurationPropertyParser
    {
        #region private fields

        IList<ConfiurationPropertyDescription> _propertyDescriptions;

        #endregion

        public ConfigurationPropertyParser(IList<ConfiurationPropertyDescription> propertyDescriptions)
        {
            _propertyDescriptions = propertyDescriptions;
        }

        /// <summary>
        /// Parses properties such as would happen in a normal dictionary encountered
        /// in .Net.
        /// </summary>
        public IDictionary<string,object> Parse(IDictionary<string,string> properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (ConfiurationPropertyDescription description in _propertyDescriptions)
            {
                object value = null;
                // The result key is this normalized form, not the description's own spelling, so a
                // name of " UserName" is stored as "username".
                string propertyName = description.Name.ToLower().Trim();
                var matchingProps = properties.Where(kv => kv.Key.ToLower().Trim() == propertyName);

                if (!matchingProps.Any())
                {
                    // The default is stored as is; the description constructor has already checked
                    // that it is assignable to Type.
                    value = description.DefaultValue;
                }
                else
                {
                    // If two input keys normalize alike, such as "Port" and "port ", the one
                    // enumerated first wins.
                    string propertyValue = matchingProps.First().Value;
                    // This throws when the text does not fit the type, for example "abc" for
                    // Int32.
                    value = Convert.ChangeType(propertyValue, description.Type);
                }
                // Add throws if two descriptions normalize to the same name.
                result.Add(propertyName, value);
            }
            return result;
        }

        /// <summary>
        /// Parses properties such as would happen in a normal dictionary encountered
        /// in .Net. This method won't change the type of the values.
        /// </summary>
        public IDictionary<string, object> Parse(IDictionary<string, object> properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (ConfiurationPropertyDescription description in _propertyDescriptions)
            {
                object value = null;
                string propertyName = description.Name.ToLower().Trim();
                var matchingProps = properties.Where(kv => kv.Key.ToLower().Trim() == propertyName);

                if (!matchingProps.Any())
                {
                    value = description.DefaultValue;
                }
                else
                {
                    value = matchingProps.First().Value;
                }
                result.Add(propertyName, value);
            }
            return result;
        }
    }
}
