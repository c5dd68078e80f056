using Seltalia.Shared;
using Xunit;

namespace Seltalia.Tests
{
	public class UnionFindTests
	{
		[Fact]
		public void UnionJoinsSetsOnceAndFindsOneRoot()
		{
			var a = new UnionFind<int>(1);
			var b = new UnionFind<int>(2);
			var c = new UnionFind<int>(3);
			Assert.True(a.Union(b));
			Assert.False(b.Union(a));
			Assert.True(c.Union(a));
			Assert.True(c.IsUnionedWith(b));
			Assert.Same(a.Find(), c.Find());
		}
	}
}
