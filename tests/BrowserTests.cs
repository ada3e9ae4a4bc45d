/*
 * End-to-end test that runs the app as a child `dotnet run` process on a free loopback port and
 * waits until /Play answers. It then drives a headless Chromium through Playwright to load files,
 * seek and save. The page must be served before the browser navigates, which is why waitforapp
 * comes first. The process is killed in the finally block whether the steps pass or fail.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using lantato.helpers;
using lantato.modeles;
using Microsoft.Playwright;
using Xunit;

namespace lantato.Tests;

/// <summary>
/// Starts the app as the README does, on a loopback port, and walks the jobs that pass through
/// wwwroot/js/player.js in Debian's Chromium.
/// </summary>
public class BrowserTests
{
    /// <summary>
    /// The times are out of order (2, then 1), so loading this file should seek to the earliest
    /// mask, at 1.
    /// </summary>
    const string masks = """
        [{"attime":2,"Infolignes":[{"pctop":10,"pcheight":10},{"pctop":50,"pcheight":20}]},
         {"attime":1,"Infolignes":[{"pctop":30,"pcheight":10}]}]
        """;

    [Fact]
    public async Task Video_playback_seek_and_save_run_through_the_page_javascript()
    {
        // Binding to port 0 lets the OS pick a free port. The listener is stopped at once so the
        // app can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        // Climbs from the test output directory back to the repository's src project.
        var src = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src"));
        var app = Process.Start(new ProcessStartInfo("dotnet", $"run --project \"{src}\" --urls {url}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        // Both redirected streams are drained asynchronously so the child never blocks on a full
        // output pipe.
        app.BeginOutputReadLine();
        app.BeginErrorReadLine();
        try
        {
            await waitforapp(url + "/Play");
            using var playwright = await Playwright.CreateAsync();
            // Runs the system Chromium binary headless instead of a browser downloaded by
            // Playwright.
            await using var browser = await playwright.Chromium.LaunchAsync(new()
            {
                ExecutablePath = "/usr/bin/chromium",
                Args = new[] { "--no-sandbox", "--disable-gpu", "--disable-background-networking", "--disable-component-update", "--no-first-run" },
            });
            var page = await browser.NewPageAsync();
            await page.GotoAsync(url + "/Play");
            // The "nouvelle ligne" text appears only once the Blazor page has rendered.
            await page.GetByText("nouvelle ligne").WaitForAsync();

            // The file saved before any video holds no list; it, a file over the size limit and
            // one that is no JSON must leave the app running.
            var empty = await page.RunAndWaitForDownloadAsync(() => page.GetByText("sauvegarder").ClickAsync());
            await page.SetInputFilesAsync("#masquechoice", await empty.PathAsync());
            // Trimming the outer brackets and joining 5000 copies with commas builds one array of
            // 10,000 masks.
            await page.SetInputFilesAsync("#masquechoice", new FilePayload { Name = "big.jwk", MimeType = "application/json", Buffer = Encoding.UTF8.GetBytes("[" + string.Join(",", Enumerable.Repeat(masks.Trim('[', ']'), 5000)) + "]") });
            await page.SetInputFilesAsync("#masquechoice", new FilePayload { Name = "song.jwk", MimeType = "application/json", Buffer = Encoding.UTF8.GetBytes("song") });

            // The video is copied into the test output under data/.
            await page.SetInputFilesAsync("#inputfile", Path.Combine(AppContext.BaseDirectory, "data/song.live.mp4"));
            // Waits until the overlay SVG matches the player's width and its height is the
            // player's height less a floored tenth. For a 250 px player that is 250 - 25 = 225.
            await page.WaitForFunctionAsync("""
                () => { const v = document.getElementById('videoplayer'), s = document.querySelector('.masque svg');
                        return v.clientWidth > 0 && s.getAttribute('width') == v.clientWidth
                            && s.getAttribute('height') == v.clientHeight - Math.floor(v.clientHeight / 10); }
                """);

            await page.SetInputFilesAsync("#masquechoice", new FilePayload { Name = "masks.jwk", MimeType = "application/json", Buffer = Encoding.UTF8.GetBytes(masks) });
            await page.WaitForFunctionAsync("() => document.getElementById('videoplayer').currentTime == 1");
            // Takes the last cell containing "2", which is the mask at 2 s in the list. Clicking
            // it selects that mask and seeks there.
            await page.Locator("td", new() { HasTextString = "2" }).Last.ClickAsync();
            await page.WaitForFunctionAsync("() => document.getElementById('videoplayer').currentTime == 2");

            // Setting currentTime directly raises the player's time update. At 1.5 the latest
            // started mask is the one at 1, and it has one line, so one rect is drawn.
            await page.EvaluateAsync("() => document.getElementById('videoplayer').currentTime = 1.5");
            await page.WaitForFunctionAsync("() => document.querySelector('.videotime').textContent == '1.5'");
            Assert.Equal(1, await page.Locator(".masque rect").CountAsync());

            // The selector picks the button rather than the dropdown entry with the same text. It
            // adds a mask at 1.5 s, and "nouvelle ligne" gives that mask a line at 0 % top and 10
            // % height.
            await page.Locator("button.btn", new() { HasTextString = "nouveau masque" }).ClickAsync();
            await page.GetByText("nouvelle ligne").ClickAsync();
            var download = await page.RunAndWaitForDownloadAsync(() => page.GetByText("sauvegarder").ClickAsync());
            // The saved name comes from the video: song.live.mp4 gives song.jwk.
            Assert.Equal("song.jwk", download.SuggestedFilename);
            var saved = Json.createfromjsonstream<List<Infomasque>>(File.OpenRead(await download.PathAsync()));
            // The saved list is in time order, so the new mask at 1.5 lands at index 1.
            Assert.Equal(new[] { 1, 1.5, 2 }, saved.Select(m => m.attime));
            var line = Assert.Single(saved[1].Infolignes);
            Assert.Equal((0, 10), (line.pctop, line.pcheight));
        }
        finally
        {
            // Kills the whole tree because `dotnet run` starts the app as its own child process.
            app.Kill(entireProcessTree: true);
        }
    }

    /// <summary>
    /// Polls the URL once a second. The `when` filter retries only until the five-minute deadline;
    /// after that the HttpRequestException escapes and fails the test. A non-success status also
    /// throws HttpRequestException through EnsureSuccessStatusCode, so it is retried too.
    /// </summary>
    static async Task waitforapp(string url)
    {
        using var http = new HttpClient();
        var deadline = DateTime.Now.AddMinutes(5);
        while (true)
        {
            try
            {
                (await http.GetAsync(url)).EnsureSuccessStatusCode();
                return;
            }
            catch (HttpRequestException) when (DateTime.Now < deadline)
            {
                await Task.Delay(1000);
            }
        }
    }
}
