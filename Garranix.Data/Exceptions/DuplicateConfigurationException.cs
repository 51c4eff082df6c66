using System;

namespace Garranix.Data.Exceptions
{
    /// <summary>
    /// A setting was added under a name that a ProviderConfig already holds.
    /// </summary>
    public class DuplicateConfigurationException : Exception
    {
        public DuplicateConfigurationException(string configName)
            : base(string.Format("The configuration '{0}' is already present", configName))
        {
        }
    }
}
