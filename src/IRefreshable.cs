/// <summary>
/// A view that redraws itself from the current models when asked.
/// </summary>
public interface IRefreshable
{
	void Refresh();
}
