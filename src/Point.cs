/// <summary>
/// Plain pair of integer X and Y fields, both zero by default.
/// </summary>
public struct Point {
	public int X, Y;
}
