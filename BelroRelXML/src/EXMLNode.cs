/*
 * Represents one XML element as a dictionary of child nodes keyed by string. It has id, name and
 * value fields, and an Attribute map that holds the other attributes and the tag name under
 * nodeName.
 */
using System;
using System.Collections.Generic;

namespace BelroRel.XML
{
    public class EXMLNode : Dictionary<string, EXMLNode>
    {
        public string id;
        public string nodeName;

        public string name;
        public string value;
        public Dictionary<string, string> Attribute = new Dictionary<string, string>();



        public EXMLNode() { }
        /// <summary>
        /// Keeps the caller's dictionary itself, so changes through either reference show in both;
        /// a null dictionary throws.
        /// </summary>
        public EXMLNode(string NodeName, Dictionary<string, string> Attribute)
        {
            this.Attribute = Attribute;
            if (!this.Attribute.ContainsKey("nodeName")) this.Attribute.Add("nodeName", NodeName);
            this.Attribute["nodeName"] = NodeName;
        }

        public EXMLNode(string NodeID, string NodeName, Dictionary<string, string> Attribute)
        {
            this.Attribute = Attribute;
            if (!this.Attribute.ContainsKey("nodeName")) this.Attribute.Add("nodeName", NodeName);
            this.Attribute["nodeName"] = NodeName;

            // NodeID goes into Attribute, not the id field.
            if (!this.Attribute.ContainsKey("id")) this.Attribute.Add("id", NodeID);
            this.Attribute["id"] = NodeID;
        }


        public virtual void ParseAttribute() { }
    }
}
