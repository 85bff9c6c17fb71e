namespace Eltador.Gui.SiteContext
{
	/// <summary>
	/// Size verdict for a chosen site context area, from acceptable to too large.
	/// </summary>
	public enum SiteContextAreaStatus
	{
		OK,
		PerformanceWarning,
		TooLarge
	}
}
