/*
 * Holds the duplicate-entry report's options in an XML-serialisable form. IsEmpty reports whether
 * every option is still at its default.
 */
using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    [XmlSerializerAssembly("Core.XmlSerializers")]
    [Serializable]
    public sealed class DuplicateEntryReportConfiguration
    {
        /// <summary>
        /// DefaultValue does not assign anything, so the constructor sets ConnectionType itself;
        /// otherwise the enum's zero value would apply.
        /// </summary>
        public DuplicateEntryReportConfiguration()
        {
            ComparisonType = DuplicateEntryReportComparisonType.ConnectionType;
        }

        [DefaultValue(false)]
        public bool CaseSensitive { get; set; }

        [DefaultValue(DuplicateEntryReportComparisonType.ConnectionType)]
        public DuplicateEntryReportComparisonType ComparisonType { get; set; }

        [DefaultValue(false)]
        public bool IncludeCredentials { get; set; }

        [DefaultValue(false)]
        public bool IncludeEmptyHost { get; set; }

        public bool IsEmpty
        {
            // True exactly when every property equals its DefaultValue. These are also the values
            // XmlSerializer omits from its output.
            get { return !CaseSensitive && !IncludeCredentials && !IncludeEmptyHost && ComparisonType == DuplicateEntryReportComparisonType.ConnectionType; }
        }
    }
}
