/*
 * Each test runs a console's non-public static Init by reflection, takes its Mono.CSharp Evaluator
 * and evaluates an expression with the game's Pos type: 40 plus 2 comes back as the float 42.
 */
using System;
using System.Reflection;
using Mono.CSharp;
using Seltalia.Client;
using Xunit;

namespace Seltalia.Tests
{
	public class ConsoleServerTests
	{
		[Fact]
		public void ServerConsoleEvaluatesCSharpAgainstTheGameAssembly()
		{
			// The server console is looked up by name in the assembly that holds Pos, and passing
			// true makes a missing type throw instead of returning null.
			Type console = typeof(Pos).Assembly.GetType("Seltalia.Server.ConsoleServer", true);
			console.GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			Evaluator evaluator = (Evaluator)console.GetField("Evaluator").GetValue(null);

			object result;
			bool resultSet;
			evaluator.Evaluate("new Pos(40, 3).X + 2;", out result, out resultSet);

			Assert.True(resultSet);
			Assert.Equal(42f, result);
		}

		[Fact]
		public void ClientConsoleEvaluatesAnExpressionWithAGameType()
		{
			typeof(ConsoleClient).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			Evaluator evaluator = (Evaluator)typeof(ConsoleClient).GetField("Evaluator", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

			object result;
			bool resultSet;
			evaluator.Evaluate("new Pos(40, 3).X + 2;", out result, out resultSet);

			Assert.True(resultSet);
			Assert.Equal(42f, result);
		}
	}
}
