namespace garvoTor.Discovery.CLI.Infrastructure;

/// <summary>
/// Provides an abstraction for interacting with the console, including reading input, writing output, and managing
/// cursor position.
/// </summary>
/// <remarks>Implementations of this interface allow applications to decouple console input and output
/// operations from concrete implementations, facilitating testing and alternative console behaviors. All methods and
/// properties are designed to support scenarios such as interactive command-line applications and custom console UI
/// layouts.</remarks>
public interface IConsoleAdapter
{
    /// <summary>
    /// Width of the console window in columns, used for laying out output.
    /// </summary>
    int WindowWidth { get; }
    /// <summary>
    /// Row where the cursor is; combined with SetCursorPosition it allows output to be redrawn in
    /// place.
    /// </summary>
    int CursorTop { get; }
    void Write(string value);
    void WriteLine();
    void WriteLine(string value);
    /// <summary>
    /// When intercept is true the pressed key is not echoed to the console, as with
    /// System.Console.ReadKey.
    /// </summary>
    ConsoleKeyInfo ReadKey(bool intercept);
    void SetCursorPosition(int left, int top);
}
