namespace lantato.modeles;
/// <summary>
/// One mask of the .jwk file: from attime (seconds) on, its lines are drawn over the video.
/// </summary>
public class Infomasque
{
    public double attime { get; set; }
    public List<Infoligne> Infolignes { get; set; } = new List<Infoligne>();
}
