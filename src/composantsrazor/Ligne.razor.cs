/*
 * Draws one line of a mask as an SVG rectangle across the parent's width, turning the Infoligne's
 * pctop and pcheight percentages into pixels against parentheight. The conversion runs whenever
 * infoligne is assigned and when updaterender is called; a click reports this component through
 * onselect.
 */
using lantato.modeles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace lantato.composantsrazor;
public class Ligne:ComponentBase
{
    /// <summary>
    /// Defaults used until a conversion runs: 20 px high at y 0.
    /// </summary>
    int _hauteurligne = 20;
    int _ypos ;
    Infoligne _infoligne;


    public Ligne()
    {
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The two branches differ only in look: a selected line is half transparent with a red
        // outline, others are opaque with a green one.
        if (isselected)
        {
            __builder.OpenElement(0, "svg");
            __builder.AddAttribute(1, "style", "opacity:0.5");
            __builder.OpenElement(2, "rect");
            __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => onselect.InvokeAsync(this)));
            __builder.AddAttribute(4, "x", "0");
            __builder.AddAttribute(5, "y", ypos);
            __builder.AddAttribute(6, "width", parentwidth);
            __builder.AddAttribute(7, "height", hauteurlignepx);

            __builder.AddAttribute(8, "style", "fill:rgb(80,80,80);stroke-width:3;stroke:rgb(255,0,0) ");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(9, "svg");
            __builder.OpenElement(10, "rect");
            __builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => onselect.InvokeAsync(this)));
            __builder.AddAttribute(12, "x", "0");
            __builder.AddAttribute(13, "y", ypos);
            __builder.AddAttribute(14, "width", parentwidth);
            __builder.AddAttribute(15, "height", hauteurlignepx);

            __builder.AddAttribute(16, "style", "fill:rgb(80,80,80);stroke-width:3;stroke:rgb(0,255,0) ");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    [Parameter]
    public int parentheight { get; set; }
    [Parameter]
    public int parentwidth { get; set; }

    [Parameter]
    public int index { get; set; }
    [Parameter]
    public EventCallback<Ligne> onselect { get; set; }
    [Parameter]
    public Infoligne infoligne
    {
        get
        {
            return _infoligne;
        }
        set
        {
            _infoligne = value;
            litinfoligne();
        }
    }

    /// <summary>
    /// Integer percent of parentheight, truncated: pctop 25 and pcheight 10 on a 400 px parent give
    /// y 100 and a 40 px band. While parentheight is 0 the previous pixel values stay.
    /// </summary>
    private void litinfoligne()
    {
        if (parentheight != 0)
        {
            _ypos = (_infoligne.pctop * parentheight) / 100;
            _hauteurligne = (_infoligne.pcheight * parentheight) / 100;
        }
    }
    int hauteurlignepx
    {
        get
        {
            return _hauteurligne;
        }
    }
    int ypos
    {
        get { return _ypos; }
        set { _ypos = value; }
    }

    [Parameter]
    public bool isselected { get; set; }

    /// <summary>
    /// Used after pctop or pcheight is edited in place on the same Infoligne, since editing its
    /// fields does not go through the infoligne setter.
    /// </summary>
    public void updaterender()
    {
        litinfoligne();
        StateHasChanged();
    }
}
