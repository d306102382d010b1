/*
 * One procedure entry, written with Type as an XML attribute and Id as the element text.
 */
using System;
using System.Xml.Serialization;

namespace DallaTor.Dentrix.DataObject
{
	public class AppointmentProcedureAttachmentXml
	{
		[XmlAttribute]
		public byte Type;

		[XmlText]
		public int Id;
	}
}
