//============================
// Text style flags that Computer.sendMessage takes.
public class FMGUI
{
	public class Window
	{
		[System.Flags]
		public enum FontStyles
		{
			Underline = 1,
			Highlight = 2,
			Blink = 4
		}
	}
}
