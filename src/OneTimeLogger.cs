/*
 * Prints a message only on the first call after construction or Reset; later calls print nothing.
 */
namespace UDPRaceResultScraper;

internal class OneTimeLogger
{
    private bool IsFirstCall = true;

    internal void LogIfFirstCall(string message)
    {
        if (IsFirstCall)
        {
            Console.WriteLine(message);
            IsFirstCall = false;
        }
    }

    internal void Reset()
    {
        IsFirstCall = true;
    }
}
