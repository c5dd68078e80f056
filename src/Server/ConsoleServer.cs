/*
 * Runs C# text typed into a debug console on the server through one static Mono.CSharp Evaluator,
 * which every player's requests share. The two RPC handlers, for completions and for execution,
 * both call Init first; Init builds the evaluator once, references the game and library assemblies
 * and imports common namespaces. Compiler diagnostics reach the console through
 * ToClientReportPrinter. Run stores the cursor position in S before evaluating, and stores the
 * last value produced in S afterwards.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Seltalia.Shared;
using FarseerPhysics.Collision;
using BitStream = RakNet.BitStream;
using Mono.CSharp;
using ReportPrinter = Mono.CSharp.ReportPrinter;
using CompilerSettings = Mono.CSharp.CompilerSettings;
using Seltalia.Server.ConsoleUtils;

namespace Seltalia.Server
{
	class ConsoleServer : IComponent
	{
		public static Evaluator Evaluator;
		/// <summary>
		/// Set before the evaluator is built, so any later call to Init returns at once.
		/// </summary>
		static bool isInitialized;
		
		public Entity Entity { get; private set; }
		
		[DebuggerNonUserCode]
		static void Init()
		{
			if (isInitialized)
				return;
			isInitialized = true;
			
			const string init = @"
using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using Seltalia.Server;
using Seltalia.Server.ConsoleUtils;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
";
			Assembly[] assemblies = new[]
			{
				typeof(ConsoleServer).Assembly,
				typeof(Pos).Assembly,
				typeof(AABB).Assembly,
				typeof(BitStream).Assembly,
				typeof(SeltaliaAsync.Evil.Tile).Assembly
			};

			var settings = new CompilerSettings();
			var reportPrinter = new ToClientReportPrinter();
			var compilerContext = new CompilerContext(settings, reportPrinter);
			Evaluator = new Evaluator(compilerContext);
			
			// Several marker types can live in one assembly, so Distinct makes sure each assembly
			// is referenced only once.
			foreach (Assembly asm in System.Linq.Enumerable.Distinct(assemblies))
			{
				Evaluator.ReferenceAssembly(asm);
			}
			
			// Evaluating the using directives once lets every later input name types from these
			// namespaces without qualifying them.
			Evaluator.Run(init);
		}

		[DebuggerNonUserCode]
		[RPCTarget(SpecialRPC.DebugConsoleServerCompletions)]
		static void GetCompletions(Player sendingPlayer, string input)
		{
			Init();
			
			try
			{
				string suggestion;
				// The evaluator returns only the text that follows the prefix, so input is
				// prepended: for input "Con" and completion "sole", the result is "Console". A
				// null result becomes an empty array, so the client still gets a reply.
				string[] completions = Evaluator.GetCompletions(input, out suggestion);
				if (completions != null)
				{
					for (int i = 0; i < completions.Length; ++i)
						completions[i] = input + completions[i];
				}
				else
					completions = new string[0];
				
				RD2Console.ReportCompletions(sendingPlayer, completions);
			}
			catch (Exception)
			{
				// indiscriminately ignore any exceptions
			}
		}

		[RPCTarget(SpecialRPC.DebugConsoleServerExecute)]
		static void Run(Player sendingPlayer, string input, Pos cursorPosition)
		{
			Init();
			
			// Set before evaluation so the evaluated code can read the cursor position through
			// S.Cursor.
			S.Cursor = cursorPosition;
			try
			{
				object result;
				bool result_set;
				string res = Evaluator.Evaluate(input, out result, out result_set);
				// result_set is false for statements and declarations that produce no value; in
				// that case nothing is printed and S.Result keeps its previous value.
				if (result_set)
				{
					RD2Console.MessageFromServer(result == null ? "<null>" : result.ToString(), 1);
					S.Result = result;
				}
			}
			catch (Exception e)
			{
				RD2Console.MessageFromServer(e.Message, 2);
			}
		}

		/// <summary>
		/// Forwards the text of each compiler message to the console, using the same level as
		/// runtime exceptions.
		/// </summary>
		class ToClientReportPrinter : ReportPrinter
		{
			public override void Print(AbstractMessage msg, bool showFullPath)
			{
				RD2Console.MessageFromServer(msg.Text, 2);
			}
		}
	}
}
