/// <summary>
/// A Facebook user: the logged-in player or one of their friends. PictureURL stays null until its
/// own request answers.
/// </summary>
public class FacebookUser
{
	public string ID;
	public string Name;
	public string PictureURL;
}
