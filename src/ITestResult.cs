/// <summary>
/// Read-only view of one test's outcome: state, message, logs, name and id, duration, stack trace,
/// and flags for executed, success and ignored.
/// </summary>
public interface ITestResult
{
    UnityTest.TestResultState ResultState { get; }

    string Message { get; }

    string Logs { get; }

    bool Executed { get; }

    string Name { get; }

    string FullName { get; }

    string Id { get; }

    bool IsSuccess { get; }

    double Duration { get; }

    string StackTrace { get; }

    bool IsIgnored { get; }
}
