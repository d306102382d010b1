using System;

namespace DallaTor.Dentrix.DentrixAPI
{
	public class DentrixDataException : Exception
	{
		public DentrixDataException(string message)
			: base(message)
		{
		}
	}
}
