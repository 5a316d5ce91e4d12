/*
 * Maps svn propget --xml output; Target is null when the property is not set.
 */
using System;
using System.Xml.Serialization;

namespace Dorderia.Merger.Code.Repository
{
    [Serializable]
    [XmlRoot("properties", Namespace = "", IsNullable = true)]
    public class SvnProperties
    {
        [XmlElement("target")]
        public SvnPropertiesTarget Target { get; set; }
    }

    [Serializable]
    public class SvnPropertiesTarget
    {
        /// <summary>
        /// Holds the raw multi-line property value, one path:revisions line per source.
        /// </summary>
        [XmlElement("property")]
        public string Property { get; set; }
    }
}
