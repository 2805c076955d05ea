/*
 * Pairs a thread with an IsClosed flag; ToString reads Thread.Name, so Thread must be set before
 * it is called.
 */
using System.Threading;

public class DBThreadInfo
{
    public Thread Thread { get; set; }

    public bool IsClosed { get; set; }

    public override string ToString()
    {
        return string.Concat("Thread: ", Thread.Name, "; IsClosed: ", IsClosed, ".");
    }
}
