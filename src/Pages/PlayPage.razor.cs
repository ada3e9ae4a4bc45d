/*
 * Drives a video-annotation page: a video player with an SVG overlay (Masque) that shows one timed
 * mask of horizontal lines, plus controls to load, save and edit a list of such masks. Mask lists
 * come in as JSON through the mask file picker (loadjwk) and leave as a JSON download (savejwk).
 * JavaScript drives playback: after the first render the page stores itself in a static field so
 * the static JSInvokable callbacks can hand it the chosen video and each new time. On a time
 * change the overlay switches to the latest mask whose attime has been reached, which relies on
 * masquelist being kept sorted by attime. The editors beside the player bind through properties
 * that write straight into the current mask and the selected Ligne, then ask those components to
 * re-render.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Forms;
using System.Text.Json;
using lantato.helpers;
using lantato.composantsrazor;
using lantato.modeles;
using System.Net.Http;
using System.Text;
using System.Net.Http.Json;
using lantato.Utils;
using Microsoft.JSInterop.WebAssembly;

namespace lantato.Pages;
[Route("/Play")]
public class PlayPage : ComponentBase
{
    int currentCount = 0;
    [Inject]
    private IJSRuntime js { get; set; }
    Formmodel formmodel = new Formmodel();
    private static string videourl = "";

    static PlayPage pageinstance;
    private string videofilename = "";
    private String color = "#F1F7E9";
    bool isOpened;
    public PlayPage()
    {

    }

    class Formmodel
    {

    }

    /// <summary>
    /// Each builder call carries a fixed sequence number that Blazor's diff uses to match frames
    /// between renders, so the numbers stay tied to their call site, even inside loops, and are
    /// never computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(2, "Play");
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "<label for=\"masquechoice\" class=\"btn btn-primary\">Choisir le masque</label>\r\n");
        __builder.OpenComponent<InputFile>(4);
        __builder.AddAttribute(5, "id", "masquechoice");
        // Choosing a file here runs loadjwk, which replaces masquelist with the file's contents.
        __builder.AddAttribute(6, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, loadjwk));
        __builder.AddAttribute(7, "style", "display:none");
        __builder.CloseComponent();
        __builder.AddMarkupContent(8, " \r\n");
        __builder.AddMarkupContent(9, "<label for=\"inputfile\" class=\"btn btn-primary\">Choisir la vidéo</label>\r\n<input type=\"file\" id=\"inputfile\" style=\"display:none\">");
        __builder.OpenElement(10, "button");
        __builder.AddAttribute(11, "class", "btn btn-primary");
        // Passed as a plain Action, so the click runs savejwk without Blazor awaiting it; its
        // async work continues after the handler returns.
        __builder.AddAttribute(12, "onclick", new Action(savejwk));
        __builder.AddContent(13, "sauvegarder ");
        __builder.CloseElement();
        __builder.OpenElement(14, "button");
        __builder.AddAttribute(15, "class", "btn btn-primary");
        // Both this button and the dropdown item run newmasque, which does nothing until
        // masquelist exists, that is after a video's data has loaded or a mask file has been read.
        __builder.AddAttribute(16, "onclick", new Action(newmasque));
        __builder.AddContent(17, " nouveau masque");
        __builder.CloseElement();
        __builder.AddMarkupContent(18, "\r\n");
        __builder.OpenElement(19, "button");
        __builder.AddAttribute(20, "class", "btn btn-primary");
        __builder.AddAttribute(21, "onclick", new Action(newligne));
        __builder.AddContent(22, " nouvelle ligne");
        __builder.CloseElement();

        __builder.OpenElement(23, "div");
        __builder.AddAttribute(24, "class", "dropdown");
        __builder.AddMarkupContent(25, "<button type=\"button\" class=\"btn btn-primary dropdown-toggle\" data-bs-toggle=\"dropdown\">masque </button>\r\n\r\n    ");
        __builder.OpenElement(26, "div");
        __builder.AddAttribute(27, "class", "dropdown-menu");
        __builder.OpenElement(28, "button");
        __builder.AddAttribute(29, "class", "dropdown-item");
        __builder.AddAttribute(30, "onclick", new Action(newmasque));
        __builder.AddContent(31, " nouveau masque");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(32, "table");
        __builder.OpenElement(33, "tr");
        __builder.OpenElement(34, "td");
        __builder.OpenElement(35, "div");
        __builder.AddAttribute(36, "class", "parent");
        __builder.OpenElement(37, "div");
        __builder.AddAttribute(38, "class", "video");
        __builder.OpenElement(39, "video");
        __builder.AddAttribute(40, "controls");
        __builder.AddAttribute(41, "id", "videoplayer");
        // Fires once the browser has data for the current source; videodataloaded then sizes the
        // overlay to the player and creates the empty mask list.
        __builder.AddAttribute(42, "onloadeddata", new Action(videodataloaded));
        __builder.OpenElement(43, "source");
        // Static field, so the URL survives across page instances; it is set from JS through the
        // staticchangevideoto callback, not from the hidden file input directly.
        __builder.AddAttribute(44, "src", videourl);
        __builder.AddAttribute(45, "type", "video/mp4");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(46, "\r\n                        ");
        __builder.OpenElement(47, "div");
        __builder.AddAttribute(48, "class", "video masque");
        __builder.OpenComponent<Masque>(49);
        __builder.AddAttribute(50, "masqueonselectligne", EventCallback.Factory.Create<Ligne>(this, onselectligne));
        // The reference is filled in only after this render, so videomasque is null during the
        // first render and in anything that runs before it; hence the null checks around it
        // elsewhere.
        __builder.AddComponentReferenceCapture(51, (__value) =>
        {
            videomasque = (Masque)__value;
        });
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(52, "td");
        __builder.OpenElement(53, "table");
        __builder.OpenElement(54, "tr");
        __builder.OpenElement(55, "td");
        __builder.OpenComponent<Videotime>(56);
        // A constant 0; timechanged writes the current time into the captured timervideo directly.
        __builder.AddAttribute(57, "time", 0d);
        __builder.AddComponentReferenceCapture(58, (__value) =>
        {
            timervideo = (Videotime)__value;
        });
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(59, "tr");
        __builder.OpenElement(60, "td");
        if (masquelist != null)
        {
            __builder.OpenElement(61, "table");
            // One row per mask, in the list's sorted order; clicking a row shows that mask and
            // assigns its time to VideoPlayer.currenttime.
            foreach (Infomasque ima in masquelist)
            {
                __builder.OpenElement(62, "tr");
                __builder.OpenElement(63, "td");
                __builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => selectmasque(ima)));
                __builder.AddContent(65, ima.attime);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();

        // The time editor and the line editors appear only while the overlay holds a mask; the
        // bound properties below read through videomasque.infomasque.
        if (videomasque != null && videomasque.infomasque != null)
        {
            __builder.OpenElement(66, "tr");
            __builder.OpenElement(67, "td");
            __builder.OpenComponent<InputNumber<double>>(68);
            __builder.AddAttribute(69, "step", "0.1");
            __builder.AddAttribute(70, "Value", masqueattime);
            // Writing here moves the mask's time and the player position, and re-sorts the list.
            __builder.AddAttribute(71, "ValueChanged", EventCallback.Factory.CreateInferred(this, __value => masqueattime = __value, masqueattime));
            __builder.AddAttribute(72, "ValueExpression", (System.Linq.Expressions.Expression<Func<double>>)(() => masqueattime));
            __builder.AddAttribute(73, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(74, "***");
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();

            // The position and height editors bind to selectedligne.infoligne without null checks,
            // so they are rendered only once a line has been clicked.
            if (selectedligne != null)
            {
                __builder.OpenElement(75, "tr");
                __builder.AddMarkupContent(76, "<td>\r\n                                                position\r\n                                            </td>\r\n                                            ");
                __builder.OpenElement(77, "td");
                __builder.OpenComponent<InputNumber<int>>(78);
                // Position and height are percentages of the overlay's height; Ligne turns them
                // into pixels when updaterender is called.
                __builder.AddAttribute(79, "Value", bindtopligne);
                __builder.AddAttribute(80, "ValueChanged", EventCallback.Factory.CreateInferred(this, __value => bindtopligne = __value, bindtopligne));
                __builder.AddAttribute(81, "ValueExpression", (System.Linq.Expressions.Expression<Func<int>>)(() => bindtopligne));
                __builder.AddAttribute(82, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.AddContent(83, "***");
                }));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(84, "\r\n                                        ");

                __builder.OpenElement(85, "tr");
                __builder.AddMarkupContent(86, "<td>\r\n                                                ligne\r\n                                            </td>\r\n                                            ");
                __builder.OpenElement(87, "td");
                __builder.OpenComponent<InputNumber<int>>(88);
                __builder.AddAttribute(89, "Value", bindhauteurligne);
                __builder.AddAttribute(90, "ValueChanged", EventCallback.Factory.CreateInferred(this, __value => bindhauteurligne = __value, bindhauteurligne));
                __builder.AddAttribute(91, "ValueExpression", (System.Linq.Expressions.Expression<Func<int>>)(() => bindhauteurligne));
                __builder.AddAttribute(92, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.AddContent(93, "***");
                }));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(94, "\r\n                                        ");

                __builder.OpenElement(95, "tr");
                __builder.AddMarkupContent(96, "<td></td>\r\n                                            ");
                __builder.OpenElement(97, "td");
                __builder.OpenElement(98, "button");
                __builder.AddAttribute(99, "class", "btn btn-primary");
                __builder.AddAttribute(100, "onclick", new Action(supprimeligne));
                __builder.AddContent(101, "supprimer ");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Builds a drop-down with one option per mask, labelled with its attime; a choice goes through
    /// comboselectmasque, which selects that mask. masquelist must be non-null when this fragment
    /// renders, since the loop reads it directly.
    /// </summary>
    RenderFragment selectmasquefragment(EditContext context)
    {
        return (_) =>
        {
            _.OpenComponent<InputSelect<Infomasque>>(0);
            _.AddAttribute(1, "Value", comboselectmasque);
            _.AddAttribute(2, "ValueChanged", EventCallback.Factory.CreateInferred(this, __value => comboselectmasque = __value, comboselectmasque));
            _.AddAttribute(3, "ValueExpression", (System.Linq.Expressions.Expression<Func<Infomasque>>)(() => comboselectmasque));
            _.AddAttribute(4, "ChildContent", (RenderFragment)((_) =>
            {
                foreach (Infomasque im in masquelist)
                {
                    _.OpenElement(0, "option");
                    _.AddAttribute(5, "value", im);
                    _.AddContent(1, "..");
                    _.AddContent(2, im.attime);
                    _.AddMarkupContent(3, "> ");
                    _.CloseElement();
                }
            }
            ));
            _.CloseComponent();
        };

    }

    int _decalagevertical = 0;
    int _hauteurligne = 0;
    /// <summary>
    /// Null until a video's data has loaded or a mask file has been read; sortmasquelist keeps it
    /// ordered by attime, which timechanged depends on.
    /// </summary>
    private List<Infomasque> masquelist;
    // reference du composant timervideo
    Videotime timervideo;
    // reference du composant masque
    Masque videomasque;
    int videowidth;
    int videoheight;
    /// <summary>
    /// The Ligne last clicked in the overlay, set by onselectligne; the line editors and
    /// supprimeligne read it.
    /// </summary>
    Ligne? selectedligne;
    Infomasque? _combomasqueselected;
    double _masqueattime;

    /// <summary>
    /// Bound to the delete button, which renders only when selectedligne is set. The Contains check
    /// makes the removal apply only when the selected line belongs to the mask now shown, so a
    /// selection left over from another mask removes nothing.
    /// </summary>
    private void supprimeligne()
    {
        if (videomasque != null && videomasque.infomasque != null && videomasque.infomasque.Infolignes != null)
        {
            if (videomasque.infomasque.Infolignes.Contains(selectedligne.infoligne))
            {
                videomasque.infomasque.Infolignes.Remove(selectedligne.infoligne);
                videomasque.updaterender();
            }
        }
    }

    void selectmasque(Infomasque im)
    {
        videomasque.infomasque = im;
        VideoPlayer.currenttime = im.attime;

    }

    /// <summary>
    /// Backing for the drop-down in selectmasquefragment; every write also runs selectmasque, so
    /// assigning it in code, as loadjwk does, has the same effect as a user's choice.
    /// </summary>
    Infomasque comboselectmasque
    {
        get
        {
            return _combomasqueselected;
        }
        set
        {
            _combomasqueselected = value;
            selectmasque(value);
        }
    }

    /// <summary>
    /// Reads 0 when no mask is shown, and writes are dropped then. Re-sorting keeps the list in
    /// attime order after an edit: masks at 2, 5 and 9 with the 5 set to 12 become 2, 9, 12.
    /// </summary>
    double masqueattime
    {
        get
        {
            if (videomasque != null && videomasque.infomasque != null)
            {
                return videomasque.infomasque.attime;
            }
            return 0;
        }

        set
        {
            if (videomasque != null && videomasque.infomasque != null)
            {
                videomasque.infomasque.attime = value;
                sortmasquelist();
                VideoPlayer.currenttime = value;
            }
        }
    }

    /// <summary>
    /// Declared async void, so the handler returns to Blazor at its first await; the
    /// StateHasChanged at the end is what re-renders once the list has actually been read.
    /// </summary>
    async void loadjwk(InputFileChangeEventArgs e)
    {
        MemoryStream ms = new System.IO.MemoryStream();
        // this is where you will read the stream from browser,
        // so this is the point when the user actually uploads something
        // this will upload a maximum of 512000 bytes
        try
        {
            await using var stream = e.File.OpenReadStream(512000);
            await stream.CopyToAsync(ms);
            // Rewinds after the copy so the parser reads from the first byte rather than from the
            // end of the stream.
            ms.Position = 0;
            masquelist = Json.createfromjsonstream<List<Infomasque>>(ms);
        }
        catch (Exception ex) when (ex is IOException || ex is JsonException)
        {
            // A larger file, or one that is no JSON, leaves the list as it was.
            return;
        }

        // Sorting before picking index 0 makes the first selected mask the earliest one in the
        // file.
        sortmasquelist();

        // If the file holds an empty list, or none (saved before any video), nothing is selected
        // and the overlay keeps its previous mask.
        if (masquelist != null && masquelist.Count != 0)
        {
            videomasque.infomasque = masquelist[0];
            // Assigning the property also runs selectmasque, which sets VideoPlayer.currenttime to
            // that mask's attime.
            comboselectmasque = masquelist[0];
        }

        this.StateHasChanged();


    }


    /// <summary>
    /// Orders masks by ascending attime; equal times compare as 0 and List.Sort is not stable, so
    /// their relative order is not fixed. A null list is left alone.
    /// </summary>
    private void sortmasquelist()
    {

        masquelist?.Sort((Infomasque i1, Infomasque i2) =>
        {
            if (i1.attime == i2.attime)
            {
                return 0;
            }
            if (i1.attime > i2.attime)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        });

    }

    /// <summary>
    /// The new mask starts at the time timervideo shows and is displayed at once; sorting after
    /// attime is set puts it after every mask with an earlier time.
    /// </summary>
    private void newmasque()
    {

        if (masquelist != null)
        {
            Infomasque im = new Infomasque();
            masquelist.Add(im);

            videomasque.infomasque = im;

            im.attime = timervideo.time;
            sortmasquelist();


        }
    }

    private void newligne()
    {
        if (videomasque != null && videomasque.infomasque != null && videomasque.infomasque.Infolignes != null)
        {
            Infoligne il = new Infoligne();
            il.pcheight = 10;
            videomasque.infomasque.Infolignes.Add(il);

            videomasque.updaterender();
        }
    }

    /// <summary>
    /// Forwards the value to the overlay through sethauteurligne, which stores it and re-renders;
    /// videomasque must already be captured.
    /// </summary>
    private int hauteurligne
    {
        get
        {
            return _hauteurligne;
        }
        set
        {
            _hauteurligne = value;
            videomasque.sethauteurligne(_hauteurligne);
        }
    }

    private int decalagevertical
    {
        get
        {
            return _decalagevertical;
        }
        set
        {
            _decalagevertical = value;
            videomasque.decaleverticalement(_decalagevertical);

        }
    }

    /// <summary>
    /// Rendered only when selectedligne is set. A write that changes pctop re-runs that Ligne's
    /// pixel conversion and redraws only that line; an unchanged value does nothing.
    /// </summary>
    private int bindtopligne
    {
        get
        {
            return selectedligne.infoligne.pctop;
        }
        set
        {
            if (selectedligne.infoligne.pctop != value)
            {
                selectedligne.infoligne.pctop = value;
                selectedligne.updaterender();
            }
        }
    }
    /// <summary>
    /// Same as bindtopligne for pcheight: on an overlay 400 px high, 10 gives a 40 px band.
    /// </summary>
    private int bindhauteurligne
    {
        get
        {
            return selectedligne.infoligne.pcheight;
        }
        set
        {
            if (selectedligne.infoligne.pcheight != value)
            {
                selectedligne.infoligne.pcheight = value;
                selectedligne.updaterender();
            }
        }
    }


    /// <summary>
    /// Receives the clicked Ligne from Masque through masqueonselectligne; storing it makes the
    /// next render show the position, height and delete editors for it.
    /// </summary>
    public void onselectligne(Ligne l)
    {
        selectedligne = l;

        if (videomasque != null && videomasque.infomasque != null)
        {
            foreach (Infoligne infl in videomasque.infomasque.Infolignes)
            {

            }

        }
    }
    /// <summary>
    /// Calls the JavaScript function preparejscode; OnAfterRenderAsync runs this once, on the first
    /// render.
    /// </summary>
    private async void preparejscode()
    {
        await js.InvokeVoidAsync("preparejscode");
    }

    /** changement de source pour la video */
    private async void changevideo()
    {
        // Sends the static videourl to the JS changesource function, then re-renders so the source
        // element carries the same URL.
        await js.InvokeVoidAsync("changesource", videourl);
        StateHasChanged();

    }

    /** declenche au changement de la source video */
    private async void videodataloaded()
    {
        // Two JS calls read the player's size in pixels; the overlay is then given the same width
        // and height.
        videowidth = await js.InvokeAsync<Int32>("playerclientwidth");

        videoheight = await js.InvokeAsync<Int32>("playerclientheight");

        if (videomasque != null)
        {
            videomasque.width = videowidth;
            // margecontroles is a percentage that Masque.reducedheight takes off its svg height: a
            // 400 px player gives prop(400, 10) = 40 and a 360 px overlay.
            videomasque.margecontroles = 10;
            videomasque.height = videoheight;
            videomasque.updatedim();
        }
        // Creating the list only when it is null keeps masks read from a file before the video
        // loaded; from here on newmasque can add masks.
        masquelist ??= new List<Infomasque>();



    }




    /// <summary>
    /// Uses the static videourl, which staticchangevideoto sets just before calling, rather than
    /// the url argument.
    /// </summary>
    private async void changevideoto(string url)
    {
        await js.InvokeVoidAsync("changesource", videourl);
        StateHasChanged();
    }

    /// <summary>
    /// Reached from JS through statictimechanged. The loop visits masks in ascending attime and
    /// assigns each one already reached, so the last assignment wins: with masks at 0, 5 and 12 and
    /// d = 7 the overlay ends on the mask at 5. When no mask is reached the overlay keeps what it
    /// had.
    /// </summary>
    private void timechanged(double d)
    {

        if (timervideo != null)
        {
            timervideo.time = d;
        }
        if (masquelist != null)
        {


            foreach (Infomasque im in masquelist)
            {

                if (d >= im.attime)
                {
                    if (videomasque != null)
                    {
                        videomasque.infomasque = im;
                        videomasque.updaterender();
                    }
                }
            }
        }


    }



    /// <summary>
    /// JS entry point for a newly chosen video; it needs pageinstance, which is set on the first
    /// render. The file name is kept for savejwk, and changevideoto is started without being
    /// awaited, so the task returned always holds 0.
    /// </summary>
    [JSInvokable]
    public static Task<int> staticchangevideoto(string url, String originalfilename)
    {

        videourl = url;
        pageinstance.videofilename = originalfilename;

        pageinstance.changevideoto(url);
        return Task.FromResult(0);

    }
    /// <summary>
    /// JS entry point that forwards a time value to timechanged on the stored page instance and
    /// always returns 0.
    /// </summary>
    [JSInvokable]
    public static Task<int> statictimechanged(double d)
    {


        pageinstance.timechanged(d);

        return Task.FromResult(0);

    }

    /// <summary>
    /// On the first render only: gives VideoPlayer the JS runtime, runs the JS setup, then records
    /// this page as the instance the JSInvokable methods use. Because preparejscode is async void,
    /// InvokeAsync returns once it reaches its first await, before the JS call has finished.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstrender)
    {
        if (firstrender)
        {
            VideoPlayer.js = js;

            await InvokeAsync(preparejscode);

            pageinstance = this;
        }
    }
    /// <summary>
    /// Serializes to indented JSON, wraps the UTF-8 bytes in a DotNetStreamReference and passes it
    /// with the file name to the JS downloadFileFromStream function; the reference is disposed when
    /// the method ends, after that call completes.
    /// </summary>
    private async Task downloadObject(object objectToSave, string fileName)
    {
        // Create options for serialization
        JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true };

        // Serialize the object to JSON using the specified options
        string jsonString = JsonSerializer.Serialize(objectToSave, options);
        MemoryStream ms = new MemoryStream(new UTF8Encoding(true).GetBytes(jsonString));
        using var dotNetStreamRef = new DotNetStreamReference(stream: ms);
        await js.InvokeVoidAsync("downloadFileFromStream", fileName, dotNetStreamRef);

    }
    /// <summary>
    /// Saves the mask list under the video's name up to its first dot: "song.live.mp4" gives
    /// "song.jwk"; with no dot, or before any video, it is "lantato.jwk".
    /// </summary>
    async void savejwk()
    {
        var vfilename = "lantato";
        int i = videofilename.IndexOf('.');
        if (i != -1)
        {
            vfilename = videofilename.Substring(0, i);
        }
        // With no list loaded yet (masquelist null), the file written holds the JSON literal null.
        await downloadObject(masquelist, vfilename + ".jwk");



    }

    private void OpenModal()
    {
        isOpened = true;
    }

    private void ClosedEvent(string value)
    {
        color = value;
        isOpened = false;
    }

}
