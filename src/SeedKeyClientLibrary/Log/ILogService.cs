/*
 * Logging contract used by the clients, with plain, level-tagged, exception and per-level
 * convenience writes; LogLevel names the levels.
 */
using System;

namespace SeedKeyClientLibrary.Log
{

	public enum LogLevel
	{
		INFO,
		WARN,
		DEBUG,
		TRACE,
		ERROR
	}

	public interface ILogService
	{



		void Write(String Message);
		void Write(String Message, LogLevel Level);

		void Write(Exception ex);


		void WriteDebug(String Message);
		void WriteTrace(String Message);
		void WriteError(String Message);
		void WriteWarning(string Message);
	}

}
