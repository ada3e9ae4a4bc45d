using Microsoft.JSInterop;

namespace lantato.Utils;
/// <summary>
/// The page's video#videoplayer, reached through the JS runtime that PlayPage sets on first render.
/// </summary>
public static class VideoPlayer
{
    public static IJSRuntime js;

    public static double currenttime
    {
        set
        {
            _ = js.InvokeVoidAsync("setcurrenttime", value);
        }
    }
}
