/*
 * Reads the CSV column settings from a configuration section. Each child element is named "column"
 * and is keyed by its field attribute. An element carries a required field name plus an optional
 * index, default and filter. Elements are exposed through IColumnElement so the class maps can
 * search them by field.
 */
using System.Configuration;

namespace TelraVex.Helpers
{
    [ConfigurationCollection(typeof(ColumnConfigurationElement), AddItemName = "column", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ColumnConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ColumnConfigurationElement();
        }

        /// <summary>
        /// The field value is the element's identity within the map, so class maps look entries up
        /// by that name.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ColumnConfigurationElement)element).Field;
        }

        /// <summary>
        /// Gives positional access to the elements in the order the collection holds them.
        /// </summary>
        public ColumnConfigurationElement this[int idx]
        {
            get { return (ColumnConfigurationElement)BaseGet(idx); }
        }
    }

    public class ColumnConfigurationElement : ConfigurationElement, IColumnElement
    {
        [ConfigurationProperty("field", IsRequired = true)]
        public string Field
        {
            get { return this["field"]?.ToString(); }
            set { this["field"] = value; }
        }

        [ConfigurationProperty("index", IsRequired = false)]
        public int? Index
        {
            // Null means the column has no fixed position; class maps then either use Default,
            // mark the member Optional, or throw when an index is mandatory.
            get { return (int?)this["index"]; }
            set { this["index"] = value; }
        }

        [ConfigurationProperty("default", IsRequired = false)]
        public string Default
        {
            get { return this["default"]?.ToString(); }
            set { this["default"] = value; }
        }

        [ConfigurationProperty("filter", IsRequired = false)]
        public string Filter
        {
            get { return this["filter"]?.ToString(); }
            set { this["filter"] = value; }
        }
    }
}
