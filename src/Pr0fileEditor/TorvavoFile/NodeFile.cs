/*
 * Maps a tree of Base nodes to and from an XML file, and resolves element names to classes of one
 * namespace in the node assembly. Reading builds each node under its parent as it goes and records
 * node-typed attributes as deferred assignments. These run only after every node exists, so a
 * reference may point at a node later in the file. Writing walks the tree from Root and keeps only
 * children whose Save flag is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Linq;
using TorvavoNode;

namespace TorvavoFile
{
    // One element a node, one attribute a persisted property; a node property is written as its Guid.
    public class NodeFile
    {
        public NodeFile(string schemaNamespace)
        {
            m_namespace = schemaNamespace;
        }

        public Base Root { get; set; }

        public void Read(string path)
        {
            Dictionary<Guid, Base> nodes = new Dictionary<Guid, Base>();
            List<Action> links = new List<Action>();
            Base root = ReadNode(XDocument.Load(path).Root, null, nodes, links);
            links.ForEach(link => link());
            Root = root;
        }

        public void Write(string path)
        {
            new XDocument(WriteNode(Root)).Save(path);
        }

        private Base ReadNode(XElement element, Base parent, Dictionary<Guid, Base> nodes, List<Action> links)
        {
            // An element whose local name has no class in the namespace throws here. The class
            // needs a public constructor that takes the parent, which also attaches the node to
            // it.
            Type type = typeof(Base).Assembly.GetType(m_namespace + "." + element.Name.LocalName, true);
            Base node = (Base)Activator.CreateInstance(type, new object[] { parent });
            node.Save = true;
            foreach (PropertyInfo property in Base.PersistedProperties(type))
            {
                XAttribute attribute = element.Attribute(property.Name);
                if (attribute == null)
                {
                    continue;
                }
                if (typeof(Base).IsAssignableFrom(property.PropertyType))
                {
                    Guid guid = new Guid(attribute.Value);
                    // A Guid that matches no node of the file leaves the property null.
                    links.Add(() => property.SetValue(node, nodes.ContainsKey(guid) ? nodes[guid] : null));
                }
                else
                {
                    property.SetValue(node, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(attribute.Value));
                }
            }
            // The node is keyed after its attributes are read, so the key is its own stored Guid;
            // a later node with the same Guid replaces it.
            nodes[node.Guid] = node;
            foreach (XElement child in element.Elements())
            {
                ReadNode(child, node, nodes, links);
            }
            return node;
        }

        private static XElement WriteNode(Base node)
        {
            XElement element = new XElement(node.Tag);
            foreach (PropertyInfo property in Base.PersistedProperties(node.GetType()))
            {
                object value = property.GetValue(node);
                // Nulls and value-type defaults are skipped, for example a Version or Hid of 0.
                // Reading leaves a missing attribute at its default, so the value comes back the
                // same.
                if (value == null || (property.PropertyType.IsValueType && value.Equals(Activator.CreateInstance(property.PropertyType))))
                {
                    continue;
                }
                Base reference = value as Base;
                element.SetAttributeValue(property.Name, reference != null ? reference.Guid.ToString() : TypeDescriptor.GetConverter(value).ConvertToInvariantString(value));
            }
            foreach (Base child in node)
            {
                if (child.Save)
                {
                    element.Add(WriteNode(child));
                }
            }
            return element;
        }

        private readonly string m_namespace;
    }
}
