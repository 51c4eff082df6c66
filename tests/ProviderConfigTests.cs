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
    }
}
