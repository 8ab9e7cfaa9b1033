/*
 * Loads an XML document into a tree of EXMLNode dictionaries and writes such a tree back out as
 * indented XML. The constructor parses the input with XmlDocument and passes the document element
 * to getNodes. getNodes fills this object as the root element and recursively adds each child
 * element under a string key. Save and Print walk the same tree through printr, rebuilding each
 * tag from its nodeName attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Security;

namespace BelroRel.XML
{
    public class EXML : EXMLNode
    {
        /// <summary>
        /// Path the parameterless Save writes to; null when the input was XML text.
        /// </summary>
        public string file;
        /// <summary>
        /// Name of the loaded document element, used as the root tag by Save and, when no nodeName
        /// is set yet, by Print.
        /// </summary>
        public string rootName;
        /// <summary>
        /// Only records the constructor's argument; getNodes builds the same tree either way.
        /// </summary>
        public bool isRootNode = false;

        public EXML() { }

        /// <summary>
        /// input is tried first as a file path or URL; if it can't be opened, it is read as XML text.
        /// </summary>
        public EXML(string input, bool rootNode = false)
        {
            XmlTextReader reader;
            try
            {
                reader = new XmlTextReader(input);
                // The constructor opens nothing; the first read does, and throws for XML text.
                reader.Read();
            }
            catch (Exception e)
            {
                MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(input));
                reader = new XmlTextReader(memoryStream);
                // XML text names no file to save to.
                input = null;
            }
            // Whitespace-only text is dropped, so it neither reaches the tree nor advances the
            // sibling counter uid in getNodes.
            reader.WhitespaceHandling = WhitespaceHandling.None;
            reader.XmlResolver = null;

            XmlDocument xmlDoc = new XmlDocument();
            try { xmlDoc.Load(reader); }
            finally { reader.Close(); }

            XmlNode node = xmlDoc.DocumentElement;
            getNodes(node, this, 0, rootNode, true);
            isRootNode = rootNode;

            file = input;
        }

        public void Save()
        {
            Save(file, rootName);
        }      
        public void Save(string fileName)
        {
            Save(fileName, rootName);
        }
        public void Save(string fileName, string rootName)
        {
            string[] s = { "<?xml version=\"1.0\"?>", null };
            if(Attribute == null)
            {
                Attribute = new Dictionary<string, string>();
            }
            Attribute["nodeName"] = rootName;
            // Loaded with rootNode true or not, the root element's children are this object's own.
            s = printr(this, s, -1);
            // A null fileName, as after loading XML text, makes the StreamWriter constructor
            // throw.
            StreamWriter sw = new StreamWriter(fileName);
            sw.Write(s[0] + s[1]);
            sw.Close();
        }

        public string Print()
        {
            string[] s = { "<?xml version=\"1.0\"?>" };
            // A tree never loaded nor saved has no element name yet.
            Attribute.TryAdd("nodeName", rootName);
            s = printr(this, s, -1);
            return String.Join("", s);
        }

        /// <summary>
        /// Appends n and its children to s[0] as indented XML; level starts at -1, so the root gets
        /// no indent and a grandchild of the root gets four spaces. Children follow the
        /// dictionary's enumeration order, and the tag comes from Attribute["nodeName"] alone, so a
        /// child's key is never written and a node without that entry throws KeyNotFoundException.
        /// </summary>
        private string[] printr(EXMLNode n, string[] s, int level)
        {
            level++;

            string padding = "";
            for (int iTab = 0; iTab < level; iTab++)
            {
                padding += "  ";
            }
            string left = "";

            // id, name and value are written first, and value is written as val whatever name it
            // was read under. Attribute values are escaped, keys are not.
            if(n.id != null)
            {
                left += " id=\"" + SecurityElement.Escape(n.id) + "\"";
            }
            if(n.name != null)
            {
                left += " name=\"" + SecurityElement.Escape(n.name) + "\"";
            }
            if(n.value != null)
            {
                left += " val=\"" + SecurityElement.Escape(n.value) + "\"";
            }
            foreach (var v in n.Attribute)
            {
                if(v.Key != "nodeName")
                {
                    left += " " + v.Key + "=\"" + SecurityElement.Escape(v.Value) + "\"";
                }
            }

            if (n.Count > 0)
            {
                s[0] += "\n" + padding + "<" + n.Attribute["nodeName"] + left + ">";
                foreach (var v in n)
                {
                    s = printr(v.Value, s, level);
                }
                s[0] += "\n" + padding + "</" + n.Attribute["nodeName"] + ">";
            }
            else
            {
                s[0] += "\n" + padding + "<" + n.Attribute["nodeName"] + left + " />";
            }
            level--;
            return s;
        }

        /// <summary>
        /// Works with three slots: s[0] is the output, s[1] holds closing tags that wait until the
        /// children are written, and s[2] is the newline and indent put before the next tag.
        /// </summary>
        private string[] print(string key, EXMLNode i, string[] s, int level)
        {
            level++;
            for (int iTab = 0; iTab < level; iTab++)
            {
                s[2] += "  ";
            }

            string left = "";

            string right = "";
            if (i.Count == 0) right = "/";
            else
            {
                s[1] = s[2] + "</" + i.Attribute["nodeName"] + ">" + s[1];
            }

            foreach (var v in i.Attribute)
            {
                if (v.Key != "nodeName")
                {
                    left += " " + v.Key + "=\"" + SecurityElement.Escape(v.Value) + "\"";
                }
            }

            s[0] += s[2] + "<" + i.Attribute["nodeName"] + left + right + ">";
            s[2] = "\n";

            foreach (var v in i)
            {
                s = print(v.Key, v.Value, s, level);
            }

            if (i.Count != 0)
            {
                s[0] += s[1];
                s[1] = "";
            }
            level--;
            return s;
        }

        /// <summary>
        /// The top call (first true) fills list itself and sets rootName. Each deeper call gets
        /// rootNode true and first false, so each element becomes a new node in its parent. Text or
        /// comment nodes make no node but still count toward uid, the position among siblings.
        /// </summary>
        void getNodes(XmlNode xmlNode, EXMLNode list, int uid, bool rootNode, bool first)
        {
            string name = xmlNode.Name;
            EXMLNode node = null;

            if (xmlNode.NodeType == XmlNodeType.Element && (rootNode || first))
            {
                XmlNamedNodeMap attributes = xmlNode.Attributes;
                // Only the top call reuses list as the node.
                if (!first)
                {
                    node = new EXMLNode();
                }
                else
                {
                    node = list;
                }

                node.nodeName = xmlNode.Name;
                node.Attribute.Add("nodeName", xmlNode.Name);

                for (int i = 0; i < attributes.Count; i++)
                {
                    // value and val both fill the value field, name fills name, and other
                    // attributes go to Attribute.
                    if (attributes.Item(i).Name == "value" || attributes.Item(i).Name == "val")
                    {
                        node.value = attributes.Item(i).Value;
                    }
                    else if (attributes.Item(i).Name == "id")
                    {
                        // An id also replaces the element name as the node's key in its parent.
                        name = attributes.Item(i).Value;
                        node.id = attributes.Item(i).Value;
                    }
                    else if (attributes.Item(i).Name == "name")
                    {
                        node.name = attributes.Item(i).Value;
                    }
                    else node.Attribute.Add(attributes.Item(i).Name, attributes.Item(i).Value);
                }

                // Subtype hook, run after the attributes are read and before the node is stored.
                node.ParseAttribute();
                // On a taken key the node falls back to another key. For two <item/> siblings at
                // positions 0 and 1, the first is stored as "item" and the second, having no name
                // attribute, as "1". Dictionary.Add throws ArgumentException if that key is taken
                // too.
                if (list.ContainsKey(name))
                {
                    if (uid == 0)
                    {
                        list.Add(uid.ToString(), list[name]);
                    }

                    if (node.name == null)
                    {
                        list.Add(uid.ToString(), node);
                    }
                    else
                    {
                        list.Add(node.name, node);
                    }
                }
                else if(!first)
                {
                    list.Add(name, node);
                }
            }
            if (xmlNode.HasChildNodes)
            {
                uid = 0;
                if (rootNode && !first)
                {
                    for (xmlNode = xmlNode.FirstChild; xmlNode != null; xmlNode = xmlNode.NextSibling)
                    {
                        getNodes(xmlNode, node, uid, true, false);
                        uid++;		// uid is unique ID in same level
                    }
                }
                else
                {
                    // Reached only from the top call, so rootName is the document element's name
                    // and its children go straight into this object.
                    rootName = xmlNode.Name;
                    for (xmlNode = xmlNode.FirstChild; xmlNode != null; xmlNode = xmlNode.NextSibling)
                    {
                        getNodes(xmlNode, list, uid, true, false);
                        uid++;		// uid is unique ID in same level
                    }
                }

            }
        }
    }


}
