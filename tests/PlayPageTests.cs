/*
 * Component tests for PlayPage rendered by bUnit. The page reads its player size through JS, so
 * the constructor fixes it at 320×250 and every pixel value is predictable. The helpers stand in
 * for the browser: choosevideo calls the static video callback and fires loadeddata, loadmasks
 * uploads JSON through the InputFile, and playat calls the static time callback. lastseek reads
 * the last setcurrenttime call that VideoPlayer sends. xUnit builds a new instance per test, so
 * each test starts with a fresh page.
 */
using System.Text;
using Bunit;
using lantato.Pages;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Xunit;

// PlayPage.pageinstance and VideoPlayer.js are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lantato.Tests;

/// <summary>
/// PlayPage with its own Masque, Ligne and Videotime; bUnit's JSInterop stands in for the browser
/// and the static callbacks are called as the page's JavaScript calls them.
/// </summary>
public class PlayPageTests : BunitContext
{
    // Unsorted on purpose; with a player 250 px high, 33 % is 82 px and 15 % is 37 px.
    const string masks = """
        [{"attime":8,"Infolignes":[{"pctop":10,"pcheight":10},{"pctop":50,"pcheight":20}]},
         {"attime":5,"Infolignes":[{"pctop":33,"pcheight":15}]}]
        """;

    readonly IRenderedComponent<PlayPage> page;

    public PlayPageTests()
    {
        // Loose mode lets calls with no setup, such as changesource, setcurrenttime and
        // downloadFileFromStream, return defaults. They are still recorded in Invocations for the
        // assertions.
        JSInterop.Mode = JSRuntimeMode.Loose;
        JSInterop.Setup<int>("playerclientwidth").SetResult(320);
        JSInterop.Setup<int>("playerclientheight").SetResult(250);
        // The sizes must be set up before rendering because the page asks for them when the video
        // loads.
        page = Render<PlayPage>();
    }

    void choosevideo()
    {
        // InvokeAsync runs the static callback on the renderer's dispatcher, as a call coming from
        // JavaScript would.
        page.InvokeAsync(() => PlayPage.staticchangevideoto("blob:video", "song.live.mp4"));
        // The loadeddata event is what makes the page read the player size and size the overlay.
        page.Find("video").TriggerEvent("onloadeddata", EventArgs.Empty);
    }

    void loadmasks(string json)
    {
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(json, "masks.jwk"));
    }

    void playat(double time)
    {
        page.InvokeAsync(() => PlayPage.statictimechanged(time));
    }

    void click(string text)
    {
        // First throws if no button has exactly this trimmed text, which fails the test.
        page.FindAll("button").First(b => b.TextContent.Trim() == text).Click();
    }

    void clickmask(int row)
    {
        // Retries because the list appears only after the uploaded file has been read
        // asynchronously. The nested-table selector reaches the mask list cells.
        page.WaitForAssertion(() => page.FindAll("table table table td")[row].Click());
    }

    string[] listtimes()
    {
        return page.FindAll("table table table td").Select(td => td.TextContent).ToArray();
    }

    string[] rects()
    {
        return page.FindAll(".masque rect").Select(r => r.GetAttribute("y") + "/" + r.GetAttribute("height")).ToArray();
    }

    double lastseek()
    {
        // Invocations keeps calls in order, so Last is the most recent seek.
        return (double)JSInterop.Invocations["setcurrenttime"].Last().Arguments[0];
    }

    [Fact]
    public void Opening_shows_the_controls_the_player_and_the_tab_title()
    {
        // The HeadOutlet is rendered separately so the page's title has an outlet to land in.
        // Re-rendering the page pushes the title into it.
        var head = Render<HeadOutlet>();
        page.Render();

        foreach (var text in new[] { "Choisir le masque", "Choisir la vidéo", "sauvegarder", "nouveau masque", "nouvelle ligne", "masque" })
        {
            Assert.Contains(text, page.Markup);
        }
        Assert.NotNull(page.Find("button.dropdown-toggle[data-bs-toggle=dropdown]"));
        Assert.NotNull(page.Find("video#videoplayer"));
        Assert.Equal("0", page.Find(".videotime").TextContent);
        Assert.Equal("Play", head.Find("title").TextContent);
    }

    [Fact]
    public void Choosing_a_video_loads_it_and_sizes_the_overlay_less_the_controls()
    {
        choosevideo();

        Assert.Equal("blob:video", JSInterop.VerifyInvoke("changesource").Arguments[0]);
        Assert.Equal("blob:video", page.Find("source").GetAttribute("src"));
        Assert.Equal("320", page.Find(".masque svg").GetAttribute("width"));
        // 225 is 250 less a tenth of 250 for the controls.
        Assert.Equal("225", page.Find(".masque svg").GetAttribute("height"));
        Assert.Empty(listtimes());

        loadmasks(masks);
        page.WaitForAssertion(() => Assert.Equal(2, listtimes().Length));
        // Choosing the video again keeps the loaded masks. The new mask starts at time 0 and sorts
        // before 5 and 8.
        choosevideo();
        click("nouveau masque");
        Assert.Equal(new[] { "0", "5", "8" }, listtimes());
    }

    [Fact]
    public void Loading_a_mask_file_sorts_it_draws_the_earliest_and_seeks_to_it()
    {
        choosevideo();
        loadmasks(masks);

        page.WaitForAssertion(() => Assert.Equal(new[] { "5", "8" }, listtimes()));
        // Only the earliest mask, at 5, is drawn: 33 % and 15 % of 250 give y 82 and height 37, at
        // the full 320 px width.
        Assert.Equal(new[] { "82/37" }, rects());
        Assert.Equal("320", page.Find(".masque rect").GetAttribute("width"));
        Assert.Equal(5, lastseek());
    }

    [Fact]
    public void Saving_downloads_the_list_named_after_the_video()
    {
        choosevideo();
        // The new mask takes the playback time, 1.5. Its line is 0 % and 10 % of 250, which is
        // 0/25.
        playat(1.5);
        click("nouveau masque");
        click("nouvelle ligne");

        click("sauvegarder");

        var download = JSInterop.Invocations["downloadFileFromStream"].Single();
        Assert.Equal("song.jwk", download.Arguments[0]);
        // The download content is a MemoryStream. Reading it back and loading it again round-trips
        // the saved file through the page.
        var stream = (MemoryStream)((DotNetStreamReference)download.Arguments[1]).Stream;
        var json = Encoding.UTF8.GetString(stream.ToArray());
        loadmasks(json);
        page.WaitForAssertion(() => Assert.Equal(new[] { "1.5" }, listtimes()));
        Assert.Equal(new[] { "0/25" }, rects());
    }

    [Fact]
    public void Saving_before_any_video_uses_the_default_name()
    {
        click("sauvegarder");

        // With no video chosen, the name falls back to lantato.jwk.
        Assert.Equal("lantato.jwk", JSInterop.Invocations["downloadFileFromStream"].Single().Arguments[0]);
    }

    [Fact]
    public void New_mask_from_the_button_or_the_dropdown_starts_at_the_playback_time()
    {
        choosevideo();
        playat(3);
        click("nouveau masque");
        playat(1.5);
        // The dropdown item also adds a mask at the current time. The list stays sorted, and the
        // number field shows the newest mask's time.
        page.Find(".dropdown-item").Click();

        Assert.Equal(new[] { "1.5", "3" }, listtimes());
        Assert.Equal("1.5", page.Find("input[type=number]").GetAttribute("value"));
    }

    [Fact]
    public void New_line_is_drawn_at_the_top_ten_percent_tall()
    {
        choosevideo();
        click("nouveau masque");

        click("nouvelle ligne");

        // A new line starts at 0 % top and 10 % height: 0 and 25 px.
        Assert.Equal(new[] { "0/25" }, rects());
    }

    [Fact]
    public void Selecting_a_mask_draws_it_and_seeks_to_its_time()
    {
        choosevideo();
        loadmasks(masks);

        // Row 1 is the mask at 8. Its lines give 10 % → 25/25 and 50 %/20 % → 125/50.
        clickmask(1);

        Assert.Equal(new[] { "25/25", "125/50" }, rects());
        Assert.Equal(8, lastseek());
    }

    [Fact]
    public void Changing_a_mask_time_seeks_and_keeps_the_list_in_time_order()
    {
        choosevideo();
        loadmasks(masks);
        clickmask(1);

        // Moving the mask from 8 to 2 seeks to 2 and re-sorts the list. At 6 the latest started
        // mask is then the one at 5.
        page.Find("input[type=number]").Change("2");

        Assert.Equal(2, lastseek());
        Assert.Equal(new[] { "2", "5" }, listtimes());
        playat(6);
        Assert.Equal(new[] { "82/37" }, rects());
    }

    [Fact]
    public void Selecting_a_line_marks_it_red_and_shows_its_fields()
    {
        choosevideo();
        loadmasks(masks);
        clickmask(1);

        // The clicked rect turns red and the others stay green.
        page.FindAll(".masque rect")[1].Click();

        var strokes = page.FindAll(".masque rect").Select(r => r.GetAttribute("style")).ToArray();
        Assert.Contains("stroke:rgb(0,255,0)", strokes[0]);
        Assert.Contains("stroke:rgb(255,0,0)", strokes[1]);
        Assert.Contains("position", page.Markup);
        Assert.Contains("ligne", page.Markup);
        Assert.Contains("supprimer", page.Markup);
    }

    [Fact]
    public void Position_and_height_fields_move_and_resize_the_line()
    {
        choosevideo();
        loadmasks(masks);
        page.WaitForAssertion(() => page.FindAll(".masque rect")[0].Click());

        // Field 0 is the mask time, 1 the position and 2 the height. 40 % of 250 is 100, and 25 %
        // is 62.5, which becomes 62.
        page.FindAll("input[type=number]")[1].Change("40");
        page.FindAll("input[type=number]")[2].Change("25");

        Assert.Equal(new[] { "100/62" }, rects());
    }

    [Fact]
    public void Deleting_removes_the_selected_line_from_the_mask()
    {
        choosevideo();
        loadmasks(masks);
        clickmask(1);
        page.FindAll(".masque rect")[0].Click();

        click("supprimer");

        Assert.Equal(new[] { "125/50" }, rects());
    }

    [Fact]
    public void Playback_shows_its_time_and_the_latest_mask_started()
    {
        choosevideo();
        loadmasks(masks);
        page.WaitForAssertion(() => Assert.Equal(2, listtimes().Length));

        // At 9 the latest started mask is the one at 8. At exactly 5 the mask at 5 counts as
        // started. At 1, before any mask, the drawing stays that of the mask at 5.
        playat(9);
        Assert.Equal("9", page.Find(".videotime").TextContent);
        Assert.Equal(new[] { "25/25", "125/50" }, rects());

        playat(5);
        Assert.Equal(new[] { "82/37" }, rects());

        playat(1);
        Assert.Equal(new[] { "82/37" }, rects());
    }

    [Fact]
    public void Mistakes_the_page_checks_for_leave_it_unchanged()
    {
        // Without a video, these buttons add nothing.
        click("nouveau masque");
        click("nouvelle ligne");
        Assert.Empty(listtimes());
        Assert.Empty(rects());

        choosevideo();
        loadmasks(masks);
        page.WaitForAssertion(() => Assert.Equal(2, listtimes().Length));
        // Loading an empty array empties the list, but the mask at 5 stays drawn.
        loadmasks("[]");

        page.WaitForAssertion(() => Assert.Empty(listtimes()));
        Assert.Equal(new[] { "82/37" }, rects());
    }
}
