namespace WELDAZO.FX
{
	/// <summary>
	/// Unity's render queue numbers.
	/// </summary>
	public enum RenderQueue
	{
		Geometry = 2000
	}
}
