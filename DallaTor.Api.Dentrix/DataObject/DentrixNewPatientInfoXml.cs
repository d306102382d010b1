/*
 * Carries a new patient's name, phone, email, address and referral values as strings serialized
 * under a NewPatientInfo root, one element per property named after the property, matching the
 * layout in the block comment.
 */
using System.Xml.Serialization;

namespace DallaTor.Dentrix.DataObject
{
	/*
	<NewPatientInfo>
		<LName />
		<FName />
		<MI />
		<HPhone />
		<MPhone />
		<Email />
		<Street1 />
		<Street2 />
		<City />
		<St></St>
		<Zip></Zip>
		<RefByType></RefByType>
		<RefByID></RefByID>
	</NewPatientInfo>
	*/


	[XmlRoot("NewPatientInfo")]
	public class DentrixNewPatientInfoXml
	{
		public DentrixNewPatientInfoXml()
		{
		}

		public string LName { get; set; }

		public string FName { get; set; }

		public string MI { get; set; }

		public string HPhone { get; set; }

		public string MPhone { get; set; }

		public string Email { get; set; }

		public string Street1 { get; set; }

		public string Street2 { get; set; }

		public string City { get; set; }

		public string St { get; set; }

		public string Zip { get; set; }

		public string RefByType { get; set; }

		public string RefByID { get; set; }
	}
}
