/*
 * XML shapes for svn log --xml and svn info --xml output; SvnLogEntry is also the type the
 * repository cache stores as JSON.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dorderia.Merger.Code.Repository
{
    [Serializable]
    [XmlRoot("log", Namespace = "", IsNullable = true)]
    public class SvnLogEntities
    {
        /// <summary>
        /// Starting with an empty list lets callers enumerate LogEntries even when a log has no
        /// entries.
        /// </summary>
        public SvnLogEntities()
        {
            this.LogEntries = new List<SvnLogEntry>();
        }

        [XmlElement("logentry")]
        public List<SvnLogEntry> LogEntries { get; set; }
    }

    [Serializable]
    public class SvnLogEntry
    {
        /// <summary>
        /// Kept as a string and compared as text by the facade; it is parsed as a number only when
        /// MergeFrom is set.
        /// </summary>
        [XmlAttribute(AttributeName = "revision")]
        public string Id { get; set; }

        [XmlElement("author")]
        public string Author { get; set; }

        [XmlElement("msg")]
        public string Msg { get; set; }

        /// <summary>
        /// Filled only by verbose (-v) logs, which list the changed paths; otherwise it stays null.
        /// </summary>
        [XmlElement("paths")]
        public SvnPath SvnPaths { get; set; }
    }

    [Serializable]
    [XmlRoot("paths", Namespace = "", IsNullable = true)]
    public class SvnPath
    {
        [XmlElement("path")]
        public List<String> Paths { get; set; }
    }

    [Serializable]
    public class SvnInfoEntry
    {
        [XmlAttribute(AttributeName = "revision")]
        public string Id { get; set; }

        [XmlElement("url")]
        public string Url { get; set; }

        /// <summary>
        /// Its Root is removed from URLs to make them repository-relative.
        /// </summary>
        [XmlElement("repository")]
        public SvnRepositoryEntry Repository { get; set; }
    }

    [Serializable]
    public class SvnRepositoryEntry
    {
        [XmlElement("root")]
        public string Root { get; set; }
    }
}
