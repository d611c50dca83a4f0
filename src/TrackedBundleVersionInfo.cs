/// <summary>
/// One released version of the app: its version string and its place in the release history.
/// </summary>
public class TrackedBundleVersionInfo {
	public string version;
	public int index;

	public TrackedBundleVersionInfo(string version, int index) {
		this.version = version;
		this.index = index;
	}
}
