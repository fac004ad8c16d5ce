// Runs the built programs as their front end does, against the stand-in site and the launcher in stubs/.
using System.Diagnostics;
using Xunit;

public class ListingTests : IClassFixture<ListingTests.Site>
{
    /// <summary>
    /// One temporary folder for the whole class: the site's home folder and the two photo files.
    /// </summary>
    static readonly string Dir = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// The photos go to the programs as one comma-joined first argument.
    /// </summary>
    static readonly string Photos = $"{Dir}/front.jpg,{Dir}/back.jpg";
    readonly Site site;

    public ListingTests(Site site) => this.site = site;

    public class Site : IDisposable
    {
        readonly List<string> lines = new();
        /// <summary>
        /// The site process starts at field initialization, before the constructor body writes the
        /// photos and attaches the output handler.
        /// </summary>
        readonly Process process = Start("Site.dll", Dir);
        public readonly Lazy<(List<string> Output, string[] Received)> Listed;

        public Site()
        {
            File.WriteAllText($"{Dir}/front.jpg", "front");
            File.WriteAllText($"{Dir}/back.jpg", "back");
            // The event fires on another thread, so the list is only touched under its lock.
            process.OutputDataReceived += (_, e) => { lock (lines) lines.Add(e.Data); };
            // The constructor then polls until the site's first line, its listening message, has
            // arrived, so no run starts before the site is up.
            process.BeginOutputReadLine();
            while (Received().Length == 0) Thread.Sleep(100);
            Listed = new(() => Run(this, "001_part.dll", Photos, "Canon camera with lens", "Works well, small scratch", "120", "unused", "Lenses"));
        }

        public string[] Received() { lock (lines) return lines.ToArray(); }

        public void Dispose() => process.Kill();
    }

    static Process Start(string dll, string home, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
        foreach (var arg in args) info.ArgumentList.Add(arg);
        // Points the program's browser lookup at the stub launcher four folders above the build
        // output, and its profile folder at the given home.
        info.Environment["SE_BROWSER_PATH"] = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/chromium"));
        info.Environment["USERPROFILE"] = home;
        return Process.Start(info);
    }

    // Does the caller's part of the handshake: creates Quality.txt 12 s after RETURN_QualityEnd:, marking it in the output.
    static (List<string> Output, string[] Received) Run(Site site, string dll, params string[] args)
    {
        var home = Directory.CreateTempSubdirectory().FullName;
        var quality = Path.Combine(AppContext.BaseDirectory, "Quality.txt");
        // A file left over from an earlier run would satisfy the handshake too early.
        File.Delete(quality);
        // Site lines counted now are excluded from this run's result.
        int before = site.Received().Length;
        var output = new List<string>();
        using var process = Start(dll, home, args);
        // After 300 s the whole process tree is killed, which ends standard output, so the read
        // loop stops.
        using var limit = new Timer(_ => process.Kill(true), null, 300_000, Timeout.Infinite);
        for (string line; (line = process.StandardOutput.ReadLine()) != null;)
        {
            lock (output) output.Add(line);
            // The file is created on a timer rather than inline, so reading continues meanwhile;
            // the "(Quality.txt)" marker and the file are written together under the lock.
            if (line == "RETURN_QualityEnd:")
                Task.Delay(12_000).ContinueWith(_ => { lock (output) { output.Add("(Quality.txt)"); File.WriteAllText(quality, ""); } });
        }
        process.WaitForExit();
        File.Delete(quality);
        Directory.Delete(home, true);
        return (output, site.Received()[before..]);
    }

    /// <summary>
    /// Returns the value of the last line for key. For "draft title: Canon camera with lens" the
    /// slice starts at 11 + 2 = 13, giving "Canon camera with lens". If no such line exists,
    /// Enumerable.Last throws.
    /// </summary>
    static string Last(string[] received, string key) => received.Last(l => l.StartsWith(key + ": "))[(key.Length + 2)..];

    [Fact]
    public void WithFewerThanSixArgumentsPrintsUsageOnly()
    {
        var (output, received) = Run(site, "001_part.dll", Photos, "Canon camera", "Works well");
        // Only the base directory line and the usage message are printed, and nothing reaches the
        // site.
        Assert.Equal(new[] { AppContext.BaseDirectory, "Please provide a category as an argument." }, output);
        Assert.Empty(received);
    }

    [Fact]
    public void ChoosesCategoryMatchingSixthArgument() =>
        Assert.Equal("Camera Lenses & Filters", Last(site.Listed.Value.Received, "draft categoryId"));

    [Fact]
    public void ReturnsEachConditionInOrder()
    {
        var (output, received) = site.Listed.Value;
        // The first output line is skipped; the next four are the page's three conditions in
        // document order, then the end marker.
        Assert.Equal(new[] { "RETURN_Quality:New", "RETURN_Quality:Used", "RETURN_Quality:For parts or not working", "RETURN_QualityEnd:" }, output[1..5]);
        Assert.Equal("For parts or not working", Last(received, "draft condition"));
    }

    [Fact]
    public void WaitsForQualityFileBeforePhotos()
    {
        var output = site.Listed.Value.Output;
        int created = output.IndexOf("(Quality.txt)");
        // No photo is processed before the marker, and the line right after it is the first photo.
        Assert.DoesNotContain(output[..created], l => l.StartsWith("Processing file:"));
        Assert.StartsWith("Processing file:", output[created + 1]);
    }

    [Fact]
    public void UploadsEachPhoto()
    {
        var (output, received) = site.Listed.Value;
        Assert.Contains($"Processing file: {Dir}/front.jpg", output);
        Assert.Contains($"Processing file: {Dir}/back.jpg", output);
        // The site logs only file names, in upload order.
        Assert.Equal(new[] { "draft photo: front.jpg", "draft photo: back.jpg" }, received.Where(l => l.StartsWith("draft photo:")));
    }

    [Fact]
    public void FillsTitleDescriptionAndPrice()
    {
        var received = site.Listed.Value.Received;
        Assert.Equal("Canon camera with lens", Last(received, "draft title"));
        Assert.Equal("Works well, small scratch", Last(received, "draft description"));
        Assert.Equal("120", Last(received, "draft price.amount"));
    }

    [Fact]
    public void MissingPhotoEndsInError()
    {
        var (output, received) = Run(site, "001_part.dll", $"{Dir}/missing.jpg", "Canon camera", "Works well", "120", "unused", "Lenses");
        Assert.Contains(output, l => l.StartsWith("An error occurred: "));
        // The error stops the run before the title is filled.
        Assert.DoesNotContain(received, l => l.StartsWith("draft title:"));
    }

    [Fact]
    public void PublishesMarketplaceListing()
    {
        var (output, received) = Run(site, "002_ChromeDriverExample.dll", Photos, "Road bike", "Alloy frame, 54 cm", "350", "2", "bike", "3");
        Assert.Equal("Page title is: Marketplace - Item for sale", output[0]);
        Assert.Equal("Script has finished. Press any key to exit.", output.Last());
        // Going by the expected values, the fifth argument "2" selects the second condition and
        // the seventh argument "3" selects the third category.
        Assert.Equal(new[] { "published title: Road bike", "published description: Alloy frame, 54 cm", "published price: 350",
            "published category: Home & Garden", "published condition: Used - like new", "published tags: bike",
            "published photo: front.jpg", "published photo: back.jpg" }, received);
    }
}
