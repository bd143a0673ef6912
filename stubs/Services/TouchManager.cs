// Stand-in for InControl's on-screen touch controls: none are shown here.
namespace InControl
{
	public class TouchManager
	{
		public static TouchManager Instance;
		public bool enableControlsOnTouch;
	}
}
