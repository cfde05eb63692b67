/// <summary>
/// One score line of a tournament: the player's id, score and name.
/// </summary>
[System.Serializable]
public class Tuple
{
    public string key;
    public int value;
    public string userName;
}
