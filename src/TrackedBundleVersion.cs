/*
 * Holds the app's bundle identifier and a fixed list of known releases, each a version string
 * paired with an integer index. A new instance fills history from oldest to newest, and current
 * names the latest release.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The indices run 0 to 9 in release order, so each one equals that entry's position in history.
/// For example, "1.1.21" has index 4 and is the fifth entry.
/// </summary>
public class TrackedBundleVersion {
	public static readonly string bundleIdentifier = "fr.selrolor.cyclingstars";
	public static readonly TrackedBundleVersionInfo Version_1_0 = new TrackedBundleVersionInfo ("1.0",0);
	public static readonly TrackedBundleVersionInfo Version_1_1 = new TrackedBundleVersionInfo ("1.1",1);
	public static readonly TrackedBundleVersionInfo Version_1_1_1 = new TrackedBundleVersionInfo ("1.1.1",2);
	public static readonly TrackedBundleVersionInfo Version_1_1_2 = new TrackedBundleVersionInfo ("1.1.2",3);
	public static readonly TrackedBundleVersionInfo Version_1_1_21 = new TrackedBundleVersionInfo ("1.1.21",4);
	public static readonly TrackedBundleVersionInfo Version_1_1_28 = new TrackedBundleVersionInfo ("1.1.28",5);
	public static readonly TrackedBundleVersionInfo Version_1_1_30 = new TrackedBundleVersionInfo ("1.1.30",6);
	public static readonly TrackedBundleVersionInfo Version_1_1_32 = new TrackedBundleVersionInfo ("1.1.32",7);
	public static readonly TrackedBundleVersionInfo Version_1_1_33 = new TrackedBundleVersionInfo ("1.1.33",8);
	public static readonly TrackedBundleVersionInfo Version_1_1_34 = new TrackedBundleVersionInfo ("1.1.34",9);
	
	public ArrayList history = new ArrayList();
	
	/// <summary>
	/// A separate instance with the same string and index as Version_1_1_34; it takes the final
	/// place in history.
	/// </summary>
	public TrackedBundleVersionInfo current = new TrackedBundleVersionInfo ("1.1.34",9);
	
	public TrackedBundleVersion() {
		// the order in which they are added is important
		history.Add (Version_1_0);
		history.Add (Version_1_1);
		history.Add (Version_1_1_1);
		history.Add (Version_1_1_2);
		history.Add (Version_1_1_21);
		history.Add (Version_1_1_28);
		history.Add (Version_1_1_30);
		history.Add (Version_1_1_32);
		history.Add (Version_1_1_33);
		history.Add (current);
	}
}
