// Stand-in for Unity Test Tools' test result state (UnityTest).
namespace UnityTest
{
	public enum TestResultState
	{
		Inconclusive,
		Success,
		Failure,
		Error,
		Ignored
	}
}
