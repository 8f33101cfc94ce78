/*
 * Exposes a configuration section whose "columns" property returns the configured column element
 * collection.
 */
using System.Configuration;

namespace TelraVex.Helpers
{
    public class ColumnsConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("columns")]
        public ColumnConfigurationElementCollection Columns => this["columns"] as ColumnConfigurationElementCollection;
    }
}
