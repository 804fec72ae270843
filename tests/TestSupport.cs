// Delivered messages go to standard output, which the tests redirect: they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.HostCoreServer.DownloadManagement.Tests
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Text.RegularExpressions;

	using torneTec.Common.Foundation.BasicDataStructureInterfaces;
	using torneTec.HostCoreServer.DeviceListProvider;
	using torneTec.HostCoreServer.DownloadManagement.Plugins.Simulator;

	/// <summary>
	/// Catches what is delivered to standard output while it lives.
	/// </summary>
	internal sealed class Output : IDisposable
	{
		private readonly TextWriter original = Console.Out;
		private readonly StringWriter captured = new StringWriter();

		internal Output()
		{
			Console.SetOut(captured);
		}

		internal string Text
		{
			get { return captured.ToString(); }
		}

		/// <summary>
		/// The delivered lines, each its indent and what follows the message code.
		/// </summary>
		internal string[] Lines
		{
			get { return Regex.Replace(Text.TrimEnd(), @"(?m)^( *)\S+ \d+/\d+ \S+ \d+ ", "$1").Split(Environment.NewLine); }
		}

		public void Dispose()
		{
			Console.SetOut(original);
		}
	}

	/// <summary>
	/// A caller's steerer: answers each query by name and records the queries.
	/// </summary>
	internal sealed class RecordingSteerer : ISteerer
	{
		internal readonly Dictionary<string, object> Answers = new Dictionary<string, object>();
		internal readonly List<KeyValuePair<string, object[]>> Queries = new List<KeyValuePair<string, object[]>>();

		public object Query(string name, params object[] args)
		{
			Queries.Add(new KeyValuePair<string, object[]>(name, args));
			return Answers[name];
		}

		public object QueryValue(string name, ICollection args) { throw new NotSupportedException(); }
		public object QueryValue(ISteerer parentSteerer, string name, ICollection args) { throw new NotSupportedException(); }
		public void Trace(ISteerer parentSteerer, string name, params object[] args) { }
		public void Trace(string name, params object[] args) { }
		public void Info(ISteerer parentSteerer, string name, params object[] args) { }
		public void Info(string name, params object[] args) { }
		public void Error(ISteerer parentSteerer, string name, params object[] args) { }
		public void Error(string name, params object[] args) { }
		public void Warning(ISteerer parentSteerer, string name, params object[] args) { }
		public void Warning(string name, params object[] args) { }
	}

	internal static class Make
	{
		internal static SimulatedDevice Device(params string[] elements)
		{
			return new SimulatedDevice("Sim", SimulatorPlugin.HardwareGeneration, elements, true);
		}

		/// <summary>
		/// Writes an application file built for the given elements.
		/// </summary>
		internal static string Application(string name, params string[] elements)
		{
			string directory = Path.Combine(Path.GetTempPath(), "dlmgr-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			string file = Path.Combine(directory, name + ".app");
			File.WriteAllLines(file, elements);
			return file;
		}
	}
}
