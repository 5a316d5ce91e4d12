/*
 * Maps the root of svn info --xml output, whose entry element becomes Entry.
 */
using System;
using System.Xml.Serialization;

namespace Dorderia.Merger.Code.Repository
{
    [Serializable]
    [XmlRoot("info", Namespace = "", IsNullable = true)]
    public class SvnInfo
    {
        [XmlElement("entry")]
        public SvnInfoEntry Entry { get; set; }
    }
}
