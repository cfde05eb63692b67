/// <summary>
/// Empty class: it declares no fields or methods, so it holds nothing.
/// </summary>
public class GameTimer
{
}
