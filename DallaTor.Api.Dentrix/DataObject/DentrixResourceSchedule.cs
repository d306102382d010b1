using DallaTor.Common.Data;
using System;

namespace DallaTor.Dentrix.DataObject
{
	/// <summary>
	/// Raw schedule row whose ResourceId meaning depends on ResourceType. It is never converted to
	/// a DTO directly.
	/// </summary>
	public class DentrixResourceSchedule : DataObjectBase
	{
		public DateTime Date;
		public int ResourceType;
		//could be either at this time operatory, practice number, treatment room Id, or provider id.
		//it will be determined in the resourceconverter object.
		public string ResourceId;

		public DentrixResourceSchedule() {
		}

		public override T GetDto<T>()
		{
			throw new NotImplementedException("Never convert this item to dto.  It use Resource Converter to get the desired object.");
		}
	}
}
