using System;
using SeedKeyClientLibrary.Log;

namespace SeedKeyClient.Example
{
	// The library's caller hands in its log: this one writes to the console.
	class ConsoleLogService : ILogService
	{
		public void Write(String Message) => Write(Message, LogLevel.INFO);
		public void Write(String Message, LogLevel Level) => Console.WriteLine(Level + ": " + Message);
		public void Write(Exception ex) => Write(ex.ToString(), LogLevel.ERROR);
		public void WriteDebug(String Message) => Write(Message, LogLevel.DEBUG);
		public void WriteTrace(String Message) => Write(Message, LogLevel.TRACE);
		public void WriteError(String Message) => Write(Message, LogLevel.ERROR);
		public void WriteWarning(string Message) => Write(Message, LogLevel.WARN);
	}
}
