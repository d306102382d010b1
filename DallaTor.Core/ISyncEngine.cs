/*
 * Contract for an engine that turns string arguments into an int, starts and stops.
 */
using DallaTor.Common;
using DallaTor.Data;
using System.ServiceProcess;

namespace DallaTor.Core
{
	public interface ISyncEngine
	{
		int ProcessArguments(string[] arguments);
		
		void Start();
		
		void Stop();
	}
}
