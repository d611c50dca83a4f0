/// <summary>
/// What a spline walker does at the end of the spline: stop, start again, or turn back.
/// </summary>
public enum SplineWalkerMode
{
	Once,
	Loop,
	PingPong
}
