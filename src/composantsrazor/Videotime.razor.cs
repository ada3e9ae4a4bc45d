using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace lantato.composantsrazor;
/// <summary>
/// Shows the playback time; the page writes time on each time update, and the component redraws.
/// </summary>
public class Videotime : ComponentBase
{
    double _time;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "videotime");
        __builder.AddContent(2, time);
        __builder.CloseElement();
    }

    [Parameter]
    public double time
    {
        get
        {
            return _time;
        }
        set
        {
            _time = value;
            StateHasChanged();
        }
    }
}
