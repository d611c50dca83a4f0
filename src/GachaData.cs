using UnityEngine;

public class GachaData
{
	/// <summary>
	/// Rows are indexed by GachaType and columns by CardRarity. Both enums must keep the order
	/// shown in the header comments. Each row sums to 1.
	/// </summary>
	private float[,] DropRate = new float[3, 7]
	{
 		//UC,       C,        R,      SR,      UR,    E,   L
		{0.9f,   0.09f, 0.00998f, 0.0002f,     0f,    0f,    0f}, //Common gacha
		{   0f,   0.25f,   0.74f, 0.00998f, 0.0002f,   0f,    0f}, //Super gacha
		{   0f,      0f,   0.25f,   0.74f, 0.00998f, 0.0002f, 0f}, //Hyper gacha
	};

	/// <summary>
	/// Same row and column layout as DropRate. Rows hold integer counts, with -1 in one cell per
	/// row.
	/// </summary>
	private int[,] NumberOfCards = new int[3, 7]
	{
 		//UC,   C,  R, SR, UR,  E, L
		{90,    9,  1, -1,  0,  0, 0}, //Common gacha
		{ 0,   25, 74,  1, -1,  0, 0}, //Super gacha
		{ 0,    0, 25, 74,  1, -1, 0}, //Hyper gacha
	};

	public float GetGachaDropRateData(GachaType gachaType, CardRarity cardRarity)
	{
		return DropRate[(int)gachaType, (int)cardRarity];
	}

	public int GetGachaCardInitialCount(GachaType gachaType, CardRarity cardRarity)
	{
		// Logs on every call.
		Debug.Log("GetGachaCardInitialCount\ngachaType=" + gachaType + " cardRarity=" + cardRarity);
		return NumberOfCards[(int)gachaType, (int)cardRarity];
	}
}
