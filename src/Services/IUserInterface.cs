/*
 * Platform hook that shows or hides the status bar and sets its colour and icon tint.
 */
using Xamarin.Forms;

namespace belvaLio.Services
{
	public interface IUserInterface
	{
		void SetStatusBarVisibility(bool visibility);
		void SetStatusBar(Color color, bool darkStatusBarTint);
	}
}
