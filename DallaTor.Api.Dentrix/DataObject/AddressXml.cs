/*
 * Exposes the fields of a DallaTor.Common.DTO.Address as lowercase read/write properties for XML
 * serialization, with addrid mapped to DentrixId; every getter and setter reads or writes the
 * wrapped Address, so values land in whichever Address the wrapper was built around.
 */
using System.Xml.Serialization;

namespace DallaTor.Dentrix.DataObject
{
	public class AddressXml
	{
		DallaTor.Common.DTO.Address address;

		/// <summary>
		/// The parameterless constructor gives the wrapper a fresh Address, so setters never hit a
		/// null field.
		/// </summary>
		public AddressXml()
		{
			address = new Common.DTO.Address();
		}

		public AddressXml(DallaTor.Common.DTO.Address address)
		{
			this.address = address;
		}

		public long addrid
		{
			set
			{
				address.DentrixId = value;
			}
			get
			{
				return address.DentrixId;
			}
		}

		public string street1
		{
			set
			{
				address.Street1 = value;
			}
			get
			{
				return address.Street1;
			}
		}

		public string street2
		{
			set
			{
				address.Street2 = value;
			}
			get
			{
				return address.Street2;
			}
		}

		public string city
		{
			set
			{
				address.City = value;
			}
			get
			{
				return address.City;
			}
		}

		public string state
		{
			set
			{
				address.State = value;
			}
			get
			{
				return address.State;
			}
		}

		public string zipcode
		{
			set
			{
				address.ZipCode = value;
			}
			get
			{
				return address.ZipCode;
			}
		}
	}
}
