/*
 * Static helpers used across the game: an in-place list shuffle, list-to-string formatting,
 * searches and layer setting over transform hierarchies, display names and short numbers, and
 * colored marker spheres with indexed colors. None of them keeps state.
 */
using UnityEngine;
using System.Collections.Generic;

public static class CustomTools {

	public static void Shuffle<T>(this List<T> listToShuffle) {
		System.Random rng = new System.Random();
		int n = listToShuffle.Count;
		// Fisher–Yates: walks n down from the end and swaps each slot with a random index from 0
		// to n.
		while (n > 1) {
			n--;
			int k = rng.Next(n + 1);
			T value = listToShuffle[k];
			listToShuffle[k] = listToShuffle[n];
			listToShuffle[n] = value;
		}
	}

	public static string ListToString<T>(List<T> list, bool inline = true, int limit = -1){
		string listString = string.Empty;
		
		// A negative limit writes every item; otherwise at most limit items are written.
		for (int i = 0; i < list.Count && (limit < 0 || i < limit); i++) {
			// Every item except the last of the whole list gets a comma after it, so [1,2,3] with
			// inline false gives "1,\n2,\n3", and output cut short by limit ends with a separator.
			listString += list[i] + ( (i < list.Count - 1) ? ("," + ((inline) ? string.Empty : "\n") ): string.Empty);
		}
		
		return listString;
	}

	public static void SetLayerRecursive(Transform parent, int layer){
		parent.gameObject.layer = layer;
		
		if (parent.transform.childCount > 0) {
			foreach (Transform child in parent) {
				SetLayerRecursive(child, layer);
			}
		}
	}

	public static Transform FindChildRecursive(Transform parent, string childName){
		
		if (parent.name.Equals (childName)) {
			return parent;
		}
		
		// Direct children are matched before any deeper descendant; below that level the search is
		// depth-first.
		Transform child = parent.FindChild(childName);
		if(child){
			return child;
		}
		
		foreach (Transform childChild in parent) {
			child = FindChildRecursive(childChild, childName);
			
			if(child){
				return child;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Adds to the caller's list without clearing it, and tests only descendants, not parent, in
	/// depth-first pre-order.
	/// </summary>
	public static void FindChildrenRecursive(Transform parent, string childName, ref List<Transform> list){
		foreach (Transform child in parent) {
			if(child.name.Equals(childName)){
				list.Add(child);
			}
			FindChildrenRecursive(child, childName, ref list);	
		}
	}

	public static void FindAllChildrenRecursive (Transform parent, ref List<Transform> list) {
		foreach (Transform child in parent) {
			list.Add (child);
			FindAllChildrenRecursive(child, ref list);	
		}
	}

	/// <summary>
	/// demangles a mangled property name in correct english to be displayed.
	/// </summary>
	/// <example>cameraFollowHeight => Camera Follow Height</example>
	/// <param name="str">Mangled English properties that needs to be demangled.</param>
	public static string PropertyNameToCorrectDisplay(string str){
		if (str == null) {
			return str;
		}
		string result = string.Empty;
		
		for (int i = 0; i < str.Length; i++) {
			if(i == 0)
			{
				result += char.ToUpper(str[0]);
			}
			else if (char.ToUpper(str[i]) == str[i] && char.ToLower(str[i - 1]) == str[i - 1]){
				result += " " + str[i];
			}
			else{
				result += str[i];
			}
		}
		
		return result;
	}

	public static string ConvertIntToShortNumberWithLetter(int integerValue){
		// Mathf.Sign returns 1 for zero, so zero yields "0M".
		int numberSign = (int) Mathf.Ceil(Mathf.Sign(integerValue));
		
		int absValue = Mathf.Abs(integerValue);
		// Millions are tested first, so 2000000 gives "2M" and not "2000k"; 1500000 gives "1500k"
		// and 1234 stays "1234".
		if(integerValue % 1000000 == 0){ 
			return (numberSign*(absValue/1000000)).ToString()+"M";
		}
		if(integerValue % 1000 == 0){ 
			return (numberSign*(absValue/1000)).ToString()+"k";
		}
		
		return integerValue.ToString();
	}
	
	public static string ConvertFloatToShortNumberWithLetter(float floatValue){
		int numberSign = (int) Mathf.Sign(floatValue);
		
		float absValue = Mathf.Abs(floatValue);

		// Only whole values get a letter; the million test uses the floored int and the thousand
		// test uses the float, so 2500000f gives "2500k" and 3000f gives "3k".
		if(Mathf.FloorToInt(floatValue) == floatValue && Mathf.FloorToInt(floatValue) % 1000000 == 0){ 
			return (numberSign*(absValue/1000000d)).ToString()+"M";
		}
		if(Mathf.FloorToInt(floatValue) == floatValue && floatValue % 1000 == 0){ 
			return (numberSign*(absValue/1000d)).ToString()+"k";
		}
		
		return floatValue.ToString();
	}

	public static GameObject GenerateSphereGO(Vector3 position, float scale, Color color) {
		GameObject markerSphere = GameObject.CreatePrimitive (PrimitiveType.Sphere);
		markerSphere.transform.position = position;
		markerSphere.transform.localScale = scale * Vector3.one;
		if (!color.Equals(markerSphere.GetComponent<Renderer>().material.color)) {
			Material newMaterial = new Material (markerSphere.GetComponent<Renderer>().material);
			newMaterial.color = color;
			markerSphere.GetComponent<Renderer>().material = newMaterial;
		}
		return markerSphere;
	}

	/// <summary>
	/// auto generates the color of a sphere.
	/// </summary>
	/// <returns>The auto generated color.</returns>
	/// <param name="indexOfColor">Index of the color in a set of colors.</param>
	/// <param name="numberOfColors">The number of colors in the set.</param>
	public static Color GetAutoGeneratedColor (int indexOfColor, int numberOfColors, float alpha = 1f) {
		alpha = Mathf.Clamp01(alpha);
		numberOfColors = Mathf.Max (1, numberOfColors);
		// Index 0 or below returns black; higher indices cycle through seven hues, with each later
		// cycle brighter.
		indexOfColor = Mathf.Clamp (indexOfColor, 0, numberOfColors);
		if (indexOfColor <= 0) {
			return Color.black;
		}
		int modulo7 = (indexOfColor - 1) % 7;
		// The hue is scaled by this index's cycle over the set's cycle count; with 10 colors,
		// index 2 gives half-strength green and index 9 gives full green.
		int divideBy7 = Mathf.CeilToInt (indexOfColor / 7f);
		int divideBy7Total = Mathf.CeilToInt ((numberOfColors - 1) / 7f);
		Color result = Color.white;
		switch (modulo7) {
		case 0: result = Color.red * ((float)divideBy7 / (float)divideBy7Total); break;
		case 1: result = Color.green * ((float)divideBy7 / (float)divideBy7Total); break;
		case 2: result = Color.blue * ((float)divideBy7 / (float)divideBy7Total); break;
		case 3: result = Color.cyan * ((float)divideBy7 / (float)divideBy7Total); break;
		case 4: result = Color.magenta * ((float)divideBy7 / (float)divideBy7Total); break;
		case 5: result = Color.yellow * ((float)divideBy7 / (float)divideBy7Total); break;
		case 6: result = Color.white * ((float)divideBy7 / (float)divideBy7Total); break;
		default: result = Color.white; break;
		}
		// Multiplying a Color also scales its alpha, so alpha is set afterwards.
		result.a = alpha;
		return result;
	}
}
