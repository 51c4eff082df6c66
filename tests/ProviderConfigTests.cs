/*
 * Checks ProviderConfig, a store of named settings: names match case-sensitively, a missing name
 * reads as null, and adding a name already present throws DuplicateConfigurationException without
 * changing the stored value. The second test writes settings to an XML file and loads them into a
 * fresh instance.
 */
using System.IO;
using Garranix.Data.Configuration;
using Garranix.Data.Exceptions;
using Xunit;

namespace Backend.Tests
{
    public class ProviderConfigTests
    {
        [Fact]
        public void SettingsAreKeptByNameAndARepeatedNameIsRefused()
        {
            ProviderConfig config = new ProviderConfig();
            config.AddConfiguration(ProviderConfig.CONNECTION_STRING, "Server=here");
            config.AddConfiguration("port", 3306);

            Assert.True(config.HasConfiguration("port"));
            Assert.False(config.HasConfiguration("Port"));
            Assert.Equal(3306, config.GetConfigValue("port"));
            Assert.Null(config.GetConfigValue(ProviderConfig.URL));
            Assert.Throws<DuplicateConfigurationException>(() => config.AddConfiguration("port", 1));
            Assert.Equal(3306, config.GetConfigValue("port"));
        }

        [Fact]
        public void SettingsSavedToXmlLoadBackAndAPresentNameIsRefused()
        {
            ProviderConfig config = new ProviderConfig();
            // The value holds XML-special characters, so the round trip checks their escaping.
            config.AddConfiguration(ProviderConfig.CONNECTION_STRING, "Server=a;Password=<\"&'>");
            config.AddConfiguration(ProviderConfig.PORT, 3306);
            config.AddConfiguration("Ratio", 0.5);
            config.AddConfiguration(ProviderConfig.URL, null);
            string file = Path.GetTempFileName();
            config.ToXmlFile(file);

            ProviderConfig loaded = new ProviderConfig();
            loaded.LoadFromXml(file);
            // Both instances must serialize to identical XML.
            Assert.Equal(config.ToXml(), loaded.ToXml());
            // Values come back with their types, an int and a double, not as strings.
            Assert.Equal(3306, loaded.GetConfigValue(ProviderConfig.PORT));
            Assert.Equal(0.5, loaded.GetConfigValue("Ratio"));
            // A setting stored with a null value stays present and reads back as null.
            Assert.True(loaded.HasConfiguration(ProviderConfig.URL));
            Assert.Null(loaded.GetConfigValue(ProviderConfig.URL));

            // Loading the same file again repeats every name and is refused.
            Assert.Throws<DuplicateConfigurationException>(() => loaded.LoadFromXml(file));
            File.Delete(file);
        }
    }
}
