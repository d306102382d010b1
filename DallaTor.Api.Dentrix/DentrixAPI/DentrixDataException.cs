/*
 * Exception carrying a readable Dentrix database error message, optionally wrapping the exception
 * that caused it.
 */
using System;

namespace DallaTor.Dentrix.DentrixAPI
{
	public class DentrixDataException : Exception
	{
		public DentrixDataException(string message, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
