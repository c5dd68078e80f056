/*
 * Compiles and runs C# typed into the in-game console on the client, using one shared Mono.CSharp
 * evaluator that is built on first use. Init must run before the evaluator is touched. Both public
 * entry points call it, and it returns at once once the static Evaluator is set. Compiler
 * diagnostics reach the console as warnings through the nested printer. Evaluation results are
 * shown as Result lines and exceptions as Warning lines. Completion suffixes are turned into whole
 * input lines before D2Console receives them.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Seltalia.Client.ConsoleUtils;

namespace Seltalia.Client
{
	public class ConsoleClient
	{
		private static Mono.CSharp.Evaluator Evaluator;

		/// <summary>
		/// Sends each compiler diagnostic to the console as a warning line, so errors in typed code
		/// show up in the console.
		/// </summary>
		private class ToClientReportPrinter : Mono.CSharp.ReportPrinter
		{
			public override void Print(Mono.CSharp.AbstractMessage msg, bool showFullPath)
			{
				D2Console.MessageFromServer(msg.Text, (int)D2Console.MessageType.Warning);
			}
		}

		private static void Init()
		{
			if (Evaluator != null)
			{
				return;
			}
	
			// The settings type is resolved by assembly-qualified name, and the CompilerContext
			// constructor is found by its parameter types through reflection. The settings keep
			// their default values.
			var settingsType = Type.GetType("Mono.CSharp.CompilerSettings, Mono.CSharp");

			var settings = Activator.CreateInstance(settingsType);

			var printer = new ToClientReportPrinter();
	
			var ctxConstructor = typeof (Mono.CSharp.CompilerContext).GetConstructor(new [] { settingsType, typeof (Mono.CSharp.ReportPrinter) });
			Mono.CSharp.CompilerContext ctx = (Mono.CSharp.CompilerContext)ctxConstructor.Invoke(new [] { settings, printer });
			Evaluator = new Mono.CSharp.Evaluator(ctx);

			// These types are listed only to reach their assemblies, so evaluated code can use
			// game, engine, networking and tile types.
			Assembly[] assemblies = new[]
			{
				typeof(Seltalia.Client.ConsoleClient).Assembly,
				typeof(Pos).Assembly,
				typeof(Biped.BodyPart).Assembly,
				typeof(SageController).Assembly,
				typeof(UnityEngine.Vector3).Assembly,
				typeof(RakNet.BitStream).Assembly,
				typeof(SeltaliaAsync.Evil.AsyncTileSet).Assembly,
				typeof(SeltaliaAsync.Evil.Tile).Assembly
			};
			// Several of these types live in one assembly; the evaluator must see each assembly once.
			foreach (Assembly asm in System.Linq.Enumerable.Distinct(assemblies))
			{
				Evaluator.ReferenceAssembly(asm);
			}

			// These using directives stay in effect for every later input, so console code can
			// write Vector3 or Tile unqualified. The aliases pick the UnityEngine Object, Random
			// and Debug over the System ones.
			Evaluator.Run(@"
using UnityEngine;
using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using Seltalia.Client;
using Seltalia.Client.ConsoleUtils;
using Seltalia.Shared;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;
using SeltaliaAsync.Evil;
");
		}

		public static void GetCompletions(string input)
		{
			Init();
			string prefix;
			// The evaluator returns only the text that follows the typed input. Prepending the
			// input makes each entry a full replacement line: "Vec" plus "tor3" becomes "Vector3".
			// A null result is sent as an empty array.
			string [] completions = Evaluator.GetCompletions(input, out prefix);
			if (completions != null)
			{
				for (int i = 0; i < completions.Length; ++i)
				{
					completions[i] = input + completions[i];
				}
			}
			else
			{
				completions = new string[0];
			}
			D2Console.ReportCompletions(completions);
		}

		public static void Run(string input)
		{
			Init();
			try
			{
				object result;
				bool resultSet;
				// resultSet is false for inputs with no value, such as assignments, so nothing is
				// printed for them.
				Evaluator.Evaluate(input, out result, out resultSet);
				if (resultSet)
				{
					D2Console.MessageFromServer(string.Format("{0}\n", result), (int)D2Console.MessageType.Result);
				}
			}
			catch (Exception e)
			{
				D2Console.MessageFromServer(string.Format("{0}\n", e.Message), (int)D2Console.MessageType.Warning);
			}
		}
	}
}
