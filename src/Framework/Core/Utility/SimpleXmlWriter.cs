using System.Windows.Forms; 
using System.Xml;
using System.IO; 


namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// XML text writer that writes no XML declaration and no namespace prefixes.
    /// </summary>
    public class SimpleXmlWriter : XmlTextWriter
    {
        /// <summary>
        /// Because WriteStartDocument does nothing, output begins directly at the first element
        /// written.
        /// </summary>
        public SimpleXmlWriter( TextWriter w ) : base( w ) {}
        public override void WriteStartDocument() { } // base produces junk XML declarations, so no-op it
        public override string LookupPrefix( string ns ) { return string.Empty; } // base uses private namespace etc. extensions
    }

}
