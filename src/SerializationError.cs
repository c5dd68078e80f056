/*
 * Exception whose message is a template filled in with the given arguments.
 */
using System;


public class SerializationError : Exception
{
    /// <summary>
    /// string.Format throws FormatException if a placeholder's index has no matching argument.
    /// </summary>
    public SerializationError(string problem, params object[] args) : base(string.Format(problem, args))
    {
    }
}
