/*
 * Checks that a Block tree parsed from text keeps its values through edits and a print-and-reparse
 * cycle, and that a line comment cuts off a value.
 */
using System.Linq;
using Xunit;

namespace Seltalia.Tests
{
	public class BlockTests
	{
		[Fact]
		public void TextRoundTripKeepsAChangedTree()
		{
			Block parsed = Block.Parse("Unit\n{\n\tName = \"Imp one\"\n\tHealth = 40\n\tBag\n\t{\n\t\tGold = 3\n\t}\n}\n", true);
			Block unit = parsed.FindChild("Unit");
			Assert.Equal("Imp one", unit.FindChild("Name").Value);

			// Remove and Add are chained on the returned blocks, and the last assertion shows the
			// original unit still holds Health 40, so these edits leave the parsed tree untouched.
			Block changed = parsed.Remove("Unit").Add("Unit", unit.Remove("Health").Add("Health", Block.Simple("55")));
			Block again = Block.Parse(changed.ToTopLevelString(), true);

			Assert.Equal(changed, again);
			Assert.Equal("55", again.FindChild("Unit").FindChild("Health").Value);
			Assert.Equal("3", again.FindChild("Unit").FindChild("Bag").FindChild("Gold").Value);
			Assert.Equal("40", unit.FindChild("Health").Value);
		}

		[Fact]
		public void ALineCommentEndsTheValueOfItsLine()
		{
			Block unit = Block.Parse("Unit\n{\n\tTitle = // none yet\n\tHealth = 40 // at start\n\tGold = 3\n}\n", true).FindChild("Unit");

			// With only a comment after the equals sign, Title parses as a null value.
			Assert.True(unit.FindChild("Title").IsNull);
			Assert.Equal("40", unit.FindChild("Health").Value);
			Assert.Equal("3", unit.FindChild("Gold").Value);
		}
	}
}
