namespace lantato.modeles;
/// <summary>
/// One line of a mask, its top and height in percent of the video's height.
/// </summary>
public class Infoligne
{
    public int pctop { get; set; }
    public int pcheight { get; set; }
}
