/*
 * Forms the node tree that profiles are built from. Each node holds its parent and an ordered
 * child list, kept in step through the Parent setter, and enumerates as its children.
 * PersistedProperties picks what NodeFile writes and Clone copies, and the Save flag decides which
 * subtrees are written. Node<T> gives each schema class a tag constant and a factory, and
 * NotSavedNode keeps its subtree out of saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace TorvavoNode
{
    public class Base : IEnumerable<Base>
    {
        public Base(Base parent)
        {
            Parent = parent;
        }

        [XmlIgnore]
        public Base Parent
        {
            get { return m_parent; }
            // Setting Parent moves the node: it leaves the old parent's list and goes to the end
            // of the new one. Null only detaches it, and setting the same parent again moves the
            // node to the end.
            set
            {
                if (m_parent != null)
                {
                    m_parent.m_children.Remove(this);
                }
                m_parent = value;
                if (m_parent != null)
                {
                    m_parent.m_children.Add(this);
                }
            }
        }

        /// <summary>
        /// The tag is the runtime class name, so a node of a subclass is found only by that
        /// subclass's own tag.
        /// </summary>
        public string Tag { get { return GetType().Name; } }

        public string Name { get; set; }

        public Guid Guid { get; set; }

        [XmlIgnore]
        public virtual bool Save { get; set; }

        public int NChildren { get { return m_children.Count; } }

        public bool HasChildren { get { return m_children.Count > 0; } }

        // Properties that are written to a file and copied by a clone.
        public static IEnumerable<PropertyInfo> PersistedProperties(Type type)
        {
            // Only public properties with a public setter count, so getter-only ones such as Tag
            // and ControlList.Controls are left out, as are XmlIgnore ones such as Parent, Save,
            // Template and Index.
            return type.GetProperties().Where(p => p.GetSetMethod() != null && !Attribute.IsDefined(p, typeof(XmlIgnoreAttribute)));
        }

        public Base GetChild(int i)
        {
            return i < m_children.Count ? m_children[i] : null;
        }

        public Base FindChild(string tag)
        {
            return m_children.Find(c => c.Tag == tag);
        }

        public Base FindChildRecursive(string tag)
        {
            foreach (Base child in m_children)
            {
                // Searches depth first: a child is tested before its own subtree, and a whole
                // earlier subtree before a later sibling.
                Base found = child.Tag == tag ? child : child.FindChildRecursive(tag);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public void ForEach(Action<Base> action)
        {
            m_children.ForEach(action);
        }

        public void InsertBefore(Base sibling)
        {
            // Detaching through the setter first keeps the node out of two lists. The sibling must
            // have a parent; with P's children [A, B], X.InsertBefore(B) gives [A, X, B].
            Parent = null;
            m_parent = sibling.m_parent;
            m_parent.m_children.Insert(m_parent.m_children.IndexOf(sibling), this);
        }

        public bool UpSaveFlag(bool save)
        {
            // Walks from this node up to the root setting Save. At the first NotSavedNode it
            // returns false, and the nodes below that point stay changed.
            for (Base node = this; node != null; node = node.Parent)
            {
                if (node is NotSavedNode)
                {
                    return false;
                }
                node.Save = save;
            }
            return true;
        }

        public Base CloneNoSave(Base parent)
        {
            return Clone(parent, false);
        }

        public Base CloneEnsureSave(Base parent)
        {
            return Clone(parent, true);
        }

        public IEnumerator<Base> GetEnumerator()
        {
            return m_children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private Base Clone(Base parent, bool save)
        {
            Base copy = (Base)Activator.CreateInstance(GetType(), new object[] { parent });
            foreach (PropertyInfo property in PersistedProperties(GetType()))
            {
                // Property values are assigned, not copied, so a clone keeps the original's Guid
                // and points at the same Command objects.
                property.SetValue(copy, property.GetValue(this));
            }
            copy.Save = save;
            m_children.ForEach(c => c.Clone(copy, save));
            return copy;
        }

        private Base m_parent;
        private readonly List<Base> m_children = new List<Base>();
    }

    public class Node<T> : Base where T : Base
    {
        public static readonly string StaticTag = typeof(T).Name;

        public Node(Base parent) : base(parent)
        {
        }

        public static T CreateNode(Base parent)
        {
            return (T)Activator.CreateInstance(typeof(T), new object[] { parent });
        }
    }

    // Its subtree is never written.
    public class NotSavedNode : Node<NotSavedNode>
    {
        public NotSavedNode(Base parent) : base(parent)
        {
        }

        public override bool Save
        {
            get { return false; }
            set { }
        }
    }
}
