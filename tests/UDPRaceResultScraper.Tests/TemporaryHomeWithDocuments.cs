namespace UDPRaceResultScraper.Tests;

/// <summary>
/// Points HOME at a new temporary folder that holds Documents, where .NET finds MyDocuments.
/// </summary>
internal sealed class TemporaryHomeWithDocuments : IDisposable
{
    private readonly string? originalHome = Environment.GetEnvironmentVariable("HOME");
    private readonly string homeFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    internal string DocumentsFolder { get; }

    internal TemporaryHomeWithDocuments()
    {
        DocumentsFolder = Path.Combine(homeFolder, "Documents");
        Directory.CreateDirectory(DocumentsFolder);
        Environment.SetEnvironmentVariable("HOME", homeFolder);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", originalHome);
        Directory.Delete(homeFolder, true);
    }
}
