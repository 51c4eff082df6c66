using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Garranix.Data.Exceptions;

namespace Garranix.Data.Configuration
{
    /// <summary>
    /// Provider configuration values
    /// </summary>
    public class ProviderConfig
    {
        /// <summary>
        /// Well-known setting names; AddConfiguration accepts any other name as well.
        /// </summary>
        public const string CONNECTION_STRING = "ConnectionString";
        public const string HOST_NAME = "HostName";
        public const string PORT = "Port";
        public const string URL = "URL";
        /// <summary>
        /// Keys are compared case-sensitively, so "port" and "Port" are separate settings.
        /// </summary>
        private Dictionary<string, object> m_configValues;

        /// <summary>
        /// Gets the Configuration values
        /// </summary>
        private Dictionary<string, object> ConfigValues
        {
            get { return m_configValues; }
        }

        /// <summary>
        /// initializes a new instance of the Provider Config class
        /// </summary>
        public ProviderConfig()
        {
            // Created once here and never replaced, so ConfigValues is never null.
            this.m_configValues = new Dictionary<string, object>();
        }

        /// <summary>
        /// Adds a configuration to the collection
        /// </summary>
        /// <param name="configName">The name of the configuration</param>
        /// <param name="configValue">The value of the configuration</param>
        public void AddConfiguration(string configName, object configValue)
        {

            // Checked first so a repeated name raises DuplicateConfigurationException instead of
            // the Dictionary's ArgumentException; the value stored first is kept.
            if (this.ConfigValues.ContainsKey(configName))
                throw new DuplicateConfigurationException(configName);
            this.ConfigValues.Add(configName, configValue);
        }

        public bool HasConfiguration(string configName)
        {
            return this.ConfigValues.ContainsKey(configName);
        }

        /// <summary>
        /// Returns the config value
        /// </summary>
        /// <param name="configName">the name of the configuration</param>
        public object GetConfigValue(string configName)
        {
            // A missing name gives null, so callers cannot tell an absent setting from one added
            // with a null value; use HasConfiguration for that.
            if (!this.ConfigValues.ContainsKey(configName))
                return null;
            return this.ConfigValues[configName];
        }

        /// <summary>
        /// Adds the settings of a file that ToXmlFile wrote, each through AddConfiguration.
        /// </summary>
        public void LoadFromXml(string filename)
        {
            foreach (XElement setting in XDocument.Load(filename).Root.Elements("Configuration"))
            {
                string type = (string)setting.Attribute("Type");
                object value = type == null ? null : Convert.ChangeType((string)setting.Attribute("Value"), Type.GetType(type), CultureInfo.InvariantCulture);
                this.AddConfiguration((string)setting.Attribute("Name"), value);
            }
        }

        /// <summary>
        /// Returns the configuration in xml string: one Configuration element a setting, with its
        /// name, its value's type and its value as invariant text (both left out for null).
        /// </summary>
        public string ToXml()
        {
            return new XElement("ProviderConfig", this.ConfigValues.Select(item => new XElement("Configuration",
                new XAttribute("Name", item.Key),
                item.Value == null ? null : new XAttribute("Type", item.Value.GetType().FullName),
                item.Value == null ? null : new XAttribute("Value", Convert.ToString(item.Value, CultureInfo.InvariantCulture))))).ToString();
        }

        /// <summary>
        /// Saves the configuration to a filename in Xml format
        /// </summary>
        /// <param name="filename">The filename</param>
        public void ToXmlFile(string filename)
        {
            File.WriteAllText(filename, this.ToXml());
        }
    }
}
