namespace belvaLio.Services
{
	public interface IUserInterface
	{
		void SetStatusBarVisibility(bool visibility);
	}
}
