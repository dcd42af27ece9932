/*
 * Defines the "folders" configuration section the server reads: a collection of elements, each
 * with a name and a location. The section is fetched by name through ConfigurationManager.
 */
using System;
using System.Configuration;

namespace Zenlanix.Net.FileDownload
{
    public class FolderConfigElement : ConfigurationElement
    {
        public FolderConfigElement()
        { }

        public FolderConfigElement(String elementName)
        {
            Name = elementName;
        }

        [ConfigurationProperty("name")]
        public string Name
        {
            get
            {
                return this["name"].ToString();
            }
            set
            {
                this["name"] = value;
            }
        }

        [ConfigurationProperty("location")]
        public string Location
        {
            get
            {
                return this["location"].ToString();
            }
            set
            {
                this["location"] = value;
            }
        }
    }

    public class FoldersCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// AddRemoveClearMap lets the config file use add, remove and clear entries for this
        /// collection.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }
        protected override ConfigurationElement CreateNewElement()
        {
            return new FolderConfigElement();
        }
        protected override ConfigurationElement CreateNewElement(String elementName)
        {
            return new FolderConfigElement(elementName);
        }
        /// <summary>
        /// Elements are keyed by Name, which the string indexer and remove entries use.
        /// </summary>
        protected override Object GetElementKey(ConfigurationElement element)
        {
            return ((FolderConfigElement)(element)).Name;
        }

        public FolderConfigElement this[int index]
        {
            get { return (FolderConfigElement)BaseGet(index); }
            // Setting an index removes any element already there, then inserts the new one at the
            // same position.
            set
            {
                if (BaseGet(index) != null)
                    BaseRemoveAt(index);
                BaseAdd(index, value);
            }
        }
        /// <summary>
        /// Declared with new to hide the base collection's string indexer and return the typed
        /// element.
        /// </summary>
        new public FolderConfigElement this[string name]
        {
            get { return (FolderConfigElement)BaseGet(name); }
        }
    }


    /// <summary>
    /// Section read through ConfigurationManager; the server looks it up under "ZenlanixFolders".
    /// </summary>
    public class FolderConfigurationSection : ConfigurationSection
    {
        public static FolderConfigurationSection GetConfigurationSection(string sectionname)
        {
            // The as-cast returns null both when the section is absent and when it has another
            // type.
            return ConfigurationManager.GetSection(sectionname) as FolderConfigurationSection;
        }

        [ConfigurationProperty("folders")]
        public FoldersCollection Folders
        {
            get { return ((FoldersCollection)(base["folders"])); }
        }
    }

}
