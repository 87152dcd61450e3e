/*
 * Stores extra per-element values as string pairs. The double helpers write and read in invariant
 * culture, so a value such as "1.5" reads back the same whatever the local culture is. Add refuses
 * to overwrite an existing key, and Get returns null for a key that is absent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class NetworkElementExtendedProperties
    {
        private readonly IDictionary<string, string> extendedProperties = new Dictionary<string, string>();

        public NetworkElementExtendedProperties()
        {
        }
        
        public NetworkElementExtendedProperties(IDictionary<string, string> properties)
        {
            // Keeps the caller's dictionary rather than copying it, so later Add calls change that
            // same dictionary.
            extendedProperties = properties;
        }
        
        public IDictionary<string, string> GetAsDictionary()
        {
            // Returns the live dictionary, not a copy.
            return extendedProperties;
        }
        
        public void AddDouble(string key, double value)
        {
            // For example, 2.5 is stored as "2.5" even where the local culture would write "2,5".
            Add(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Add(string key, string value)
        {
            key.IsNotNullOrWhiteSpace();
            value.IsNotNull();

            if (extendedProperties.ContainsKey(key))
            {
                throw new InvalidOperationException($"Key {key} has already been added.");
            }
            
            extendedProperties.Add(key, value);
        }
        
        public double? GetDouble(string key)
        {
            var value = Get(key);

            // An absent key gives null. A stored value that is not a number, such as "abc", makes
            // double.Parse throw.
            return value == null ? null : double.Parse(value, CultureInfo.InvariantCulture);
        }
        
        public string Get(string key)
        {
            key.IsNotNullOrWhiteSpace();

            if (extendedProperties.ContainsKey(key))
            {
                return extendedProperties[key];
            }

            return null;
        }
    }
}
