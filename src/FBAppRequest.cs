/// <summary>
/// A class with no members, so its instances hold no data.
/// </summary>
public class FBAppRequest
{
}
