/// <summary>
/// Screen width and height reduced by their greatest common divisor (LobbyManager.CalcScreenRate).
/// </summary>
public class ScreenRate
{
	public int widthRate;
	public int heightRate;
}
