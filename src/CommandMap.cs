/*
 * XML data classes for a command map document in the cab-command-map namespace. A CommandMap root
 * holds repeated Mapping elements, and each Mapping carries Site, CommandName and Label as
 * attributes. XmlSerializer reads and writes them through the public properties, which only wrap
 * the private backing fields.
 */
using System;
using System.Xml.Serialization;

namespace Pelrinex {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/pag/cab-command-map")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://schemas.microsoft.com/pag/cab-command-map", IsNullable = false)]
    [Serializable()]
    public class CommandMap {

        /// <summary>
        /// Backing array for Mapping; each Mapping child element of the root becomes one entry, in
        /// document order.
        /// </summary>
        private Mapping[] mappingField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Mapping")]
        public Mapping[] Mapping {
            get {
                return this.mappingField;
            }
            set {
                this.mappingField = value;
            }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/pag/cab-command-map")]
    [Serializable()]
    public class Mapping {

        /// <summary>
        /// Backing fields for the three attributes; each attribute's XML name is its property name,
        /// since XmlAttributeAttribute is given no name.
        /// </summary>
        private string siteField;

        private string commandNameField;

        private string labelField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Site {
            get {
                return this.siteField;
            }
            set {
                this.siteField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CommandName {
            get {
                return this.commandNameField;
            }
            set {
                this.commandNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
    }
}
