/*
 * Loads an XML configuration file into memory and edits it through find-or-create helpers. The
 * FindChild overloads locate a child by XPath name or by name plus attribute value, optionally
 * appending a new element, and UpdateAttribute sets or adds one attribute. The public editors
 * combine these to change appSettings, machineKey, handlers, page namespaces and compilation
 * settings. Nothing reaches disk until Save writes the document back to the file it came from.
 */
using System;
using System.Xml;
using Zenlanix.Security;

namespace Zenlanix.Net.Web
{
    public class WebConfig
    {
        public XmlDocument Document { get; private set; }
        public String FileName { get; private set; }

        public WebConfig(String filename)
        {
            // ASP.NET web config
            FileName = filename;
            Document = new XmlDocument();
            // Load throws if the file is missing or not well-formed XML, so no instance exists
            // without a parsed document.
            Document.Load(filename);
        }

        protected XmlNode CreateNode(String nodename)
        {
            // The element has an empty namespace URI and stays detached until the caller appends
            // it.
            return Document.CreateNode("element", nodename, string.Empty);
        }

        protected XmlAttribute CreateAttribute(String name, String value)
        {
            XmlAttribute attribute = Document.CreateAttribute(name);
            attribute.Value = value;
            return attribute;
        }

        /// <summary>
        /// Replaces an existing attribute's value or appends a new one, so repeated calls keep a
        /// single attribute.
        /// </summary>
        protected void UpdateAttribute(XmlNode node, String attributename, string value)
        {
            // 判断是否存在该属性，存在则更新，否则创建同时赋值
            if (node.Attributes[attributename] == null)
            {
                node.Attributes.Append(CreateAttribute(attributename, value));
            }
            else
            {
                node.Attributes[attributename].Value = value;
            }
        }

        /// <summary>
        /// The name is read as an XPath expression relative to the parent, so matching is
        /// case-sensitive and yields the first match or null; dotted names such as "system.web" are
        /// valid there.
        /// </summary>
        public XmlNode FindChild(XmlNode parentnode, string childnodename)
        {
            // 指定父节点下的子节点，查找指定名称的子节点
            return parentnode.SelectSingleNode(childnodename);
        }

        public XmlNode FindChild(XmlNode parentnode,
            string childnodename, bool createifnotexist)
        {
            XmlNode childnode = parentnode.SelectSingleNode(childnodename);
            if (childnode == null && createifnotexist)
            {
                childnode = CreateNode(childnodename);
                // 将新节点插入到最后
                parentnode.AppendChild(childnode);
            }
            return childnode;
        }

        public XmlNode FindChild(XmlNode parentnode,
            string childnodename, string attributename, string attributevalue)
        {
            // Only direct children are scanned; element name and attribute value are both compared
            // ignoring case, unlike the XPath lookup, and the first match is returned.
            foreach (XmlNode item in parentnode.ChildNodes)
            {
                if (String.Compare(item.Name, childnodename, true) == 0)
                {
                    if (item.Attributes[attributename] != null
                        && String.Compare(item.Attributes[attributename].Value,
                                          attributevalue, true) == 0)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        public XmlNode FindChild(XmlNode parentnode, string childnodename,
            string attributename, string attributevalue, bool createifnotexist)
        {
            // A new element carries only the lookup attribute, so a later lookup with the same
            // pair finds it instead of adding a duplicate.
            XmlNode childnode = FindChild(parentnode, childnodename, attributename, attributevalue);
            if (childnode == null && createifnotexist)
            {
                // 没有找到，创建新节点
                childnode = CreateNode(childnodename);
                // 新节点附加属性,并赋值
                childnode.Attributes.Append(CreateAttribute(attributename, attributevalue));
                // 将新节点插入到最后
                parentnode.AppendChild(childnode);
            }
            return childnode;
        }

        public XmlNode FindAppSettingItem(string key)
        {
            // 自定义配置信息
            // <appSettings> <add key="" value="" /></appSettings>
            XmlNode appsettingsnode = FindChild(Document.DocumentElement, "appSettings");
            // A missing appSettings gives null; this lookup never creates nodes.
            if (appsettingsnode != null)
            {
                return FindChild(appsettingsnode, "add", "key", key);
            }
            return null;
        }

        public string GetAppSettingItemValue(String key)
        {
            // 获得配置项的值
            XmlNode node = FindAppSettingItem(key);
            // A missing key, a missing value attribute and an empty value all return String.Empty.
            if (node == null)
            {
                return String.Empty;
            }
            if (node.Attributes["value"] != null)
            {
                return node.Attributes["value"].Value;
            }
            return String.Empty;
        }

        public void UpdateAppSettingItemValue(String key, String value)
        {
            // 更新配置项的值，不存在则创建该项
            XmlNode appsettingsnode = FindChild(Document.DocumentElement, "appSettings", true);
            // Creates whatever is missing: on a file without appSettings, key "Theme" with value
            // "Dark" leaves <appSettings><add key="Theme" value="Dark" /></appSettings> appended
            // as the root's last child.
            XmlNode childnode = FindChild(appsettingsnode, "add", "key", key, true);
            UpdateAttribute(childnode, "value", value);
        }

        /// <summary>
        /// Reading a missing key yields an empty string; assigning creates or updates the entry in
        /// memory only.
        /// </summary>
        public String this[String name]
        {
            get
            {
                return GetAppSettingItemValue(name);
            }
            set
            {
                UpdateAppSettingItemValue(name, value);
            }
        }

        public XmlNode GetSystemWebNode()
        {
            // Both section getters create the section when absent, so even read-style calls may
            // change the document.
            return FindChild(Document.DocumentElement, "system.web", true);
        }

        public XmlNode GetSystemWebServerNode()
        {
            return FindChild(Document.DocumentElement, "system.webServer", true);
        }

        public virtual void GenerateMachineKey()
        {
            XmlNode systemwebnode = GetSystemWebNode();

            // <machineKey decryptionKey="24bytes" validationKey="64bytes"/>
            XmlNode machinekeynode = FindChild(systemwebnode, "machineKey", true);
            // Each call replaces both keys with new strings from SecurityHelper.CreateRNGKey,
            // called with 24 and 64, with ",IsolateApps" appended.
            UpdateAttribute(machinekeynode, "decryptionKey",
                            SecurityHelper.CreateRNGKey(24) + ",IsolateApps");
            UpdateAttribute(machinekeynode, "validationKey",
                            SecurityHelper.CreateRNGKey(64) + ",IsolateApps");
        }

        public XmlNode UpdateHandler(string name, string path, string classname)
        {
            XmlNode systemwebservernode = GetSystemWebServerNode();
            XmlNode handlersnode = FindChild(systemwebservernode, "handlers", true);

            // <add name="" path="" verb="*" type="" />
            XmlNode addnode = FindChild(handlersnode, "add", "name", name, true);

            // Handlers are keyed by name, so a repeat call with the same name rewrites path, type
            // and verb instead of adding another entry.
            UpdateAttribute(addnode, "path", path);
            UpdateAttribute(addnode, "type", classname);
            UpdateAttribute(addnode, "verb", "*");
            return addnode;
        }

        public XmlNode AddNameSpace(String name)
        {
            XmlNode systemwebnode = GetSystemWebNode();
            XmlNode pagesnode = FindChild(systemwebnode, "pages", true);
            XmlNode namespacesnode = FindChild(pagesnode, "namespaces", true);
            // Keyed on the namespace attribute ignoring case, so repeating a name returns the
            // existing entry.
            return FindChild(namespacesnode, "add", "namespace", name, true);
        }

        public XmlNode SetTargetFramework(String frmversion)
        {
            XmlNode node = GetSystemWebNode();
            XmlNode compnode = FindChild(node, "compilation", true);
            // Overwrites any existing targetFramework value.
            UpdateAttribute(compnode, "targetFramework", frmversion);
            return compnode;
        }

        public void Save()
        {
            // Writes to the path given to the constructor, replacing that file.
            Document.Save(this.FileName);
        }
    }
}
