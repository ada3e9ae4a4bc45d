/*
 * Renders the overlay: an SVG as wide as the player and shortened by margecontroles percent,
 * holding one Ligne per Infoligne of the current mask. The page sets width, height, margecontroles
 * and infomasque directly on the captured instance and then asks for a re-render, rather than
 * passing them as parameters. A click on a line goes through selectligne, which reports it to the
 * page and records its Infoligne so the next render highlights it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using lantato.modeles;
using lantato.composantsrazor;

namespace lantato.composantsrazor;
public class Masque : ComponentBase
{
    int _nblignes = 2;
    int largeurligne = 1000;
    int hauteurligne = 20;
    int espacementligne = 10;
    int _width;
    int decalagevertical = 0;

    Infoligne selectedligne;
    Infomasque _infomasque;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.OpenElement(1, "svg");
        __builder.AddAttribute(2, "width", width);
        __builder.AddAttribute(3, "height", reducedheight);

        if (infomasque != null && infomasque.Infolignes != null)
        {
            foreach (Infoligne inf in infomasque.Infolignes)
            {
                __builder.OpenComponent<Ligne>(4);
                __builder.AddAttribute(5, "onselect", EventCallback.Factory.Create<Ligne>(this, selectligne));
                // Selection is matched by Infoligne reference, so the highlight follows the data
                // object, not the Ligne component.
                __builder.AddAttribute(6, "isselected", selectedligne==inf);
                // parentheight is added before infoligne, whose setter converts percentages using
                // it.
                __builder.AddAttribute(7, "parentheight", height);
                __builder.AddAttribute(8, "parentwidth", width);
                __builder.AddAttribute(9, "infoligne", inf);

                __builder.CloseComponent();
            }
        }
        __builder.CloseElement();


        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n");
    }

    /// <summary>
    /// The page callback is not awaited; the isselected set here is replaced by the value computed
    /// on the next render.
    /// </summary>
    public void selectligne(Ligne l)
    {
        masqueonselectligne.InvokeAsync(l);
        l.isselected = true;
        selectedligne = l.infoligne;

    }


    /// <summary>
    /// Percent-based helpers: with height 400 and decalagevertical 0, centery(0) is 200, and
    /// yligne(n) with hauteurligne 20 is 190 + n * 40.
    /// </summary>
    int centerx(int delta)
    {
        return prop(width, 50) + delta;
    }
    int centery(int delta)
    {
        return prop(height, 50 + decalagevertical) + delta;
    }

    [Parameter]
    public int height { get; set; }

    [Parameter]
    public EventCallback<Ligne> masqueonselectligne { get; set; }
    [Parameter]
    public int width
    {
        get
        {
            return _width;
        }
        set
        {
            _width = value;
            largeurligne = _width;
        }
    }
    public int margecontroles { get; set; }
    [Parameter]
    public int nblignes
    {
        get
        {
            return _nblignes;
        }
        set
        {
            _nblignes = value;
            StateHasChanged();
        }
    }

    public void updatedim()
    {

        StateHasChanged();
    }

    int reducedheight
    {
        get
        {
            return height - prop(height, margecontroles);
        }
    }

    /// <summary>
    /// Integer percentage that truncates, so prop(399, 10) is 39.
    /// </summary>
    int prop(int origine, int pourcentage)
    {
        return (origine * pourcentage) / 100;
    }

    public void decaleverticalement(int pcdecalage)
    {
        decalagevertical = pcdecalage;
        StateHasChanged();
    }

    public void sethauteurligne(int v)
    {
        hauteurligne = v;
        StateHasChanged();
    }

    int yligne(int n)
    {
        return centery(-hauteurligne / 2) + n * prop(height, espacementligne);
    }

    public Infomasque? infomasque
    {
        get
        {
            return _infomasque;
        }
        set
        {
            _infomasque = value;
            StateHasChanged();
        }
    }

    public void updaterender()
    {
        StateHasChanged();
    }
}
