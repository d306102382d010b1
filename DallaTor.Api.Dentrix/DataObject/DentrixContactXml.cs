/*
 * A contact entry of two strings, contacttype and contacttext, each written as an element of that
 * name; the empty constructor supports deserialization.
 */
using System.Xml.Serialization;

namespace DallaTor.Dentrix.DataObject
{
	public class DentrixContactXml
	{
		public DentrixContactXml()
		{
		}

		public DentrixContactXml(string contacttype, string contacttext)
		{
			this.contacttype = contacttype;
			this.contacttext = contacttext;
		}

		[XmlElement("contacttype")]
		public string contacttype { get; set; }

		[XmlElement("contacttext")]
		public string contacttext { get; set; }
	}
}
