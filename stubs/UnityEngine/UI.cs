// Stand-in for the Unity engine (UnityEngine.UI): Graphic, Text, Image (values stored, nothing drawn).
namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		public virtual Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	}

	public class Text : Graphic
	{
		public virtual string text { get; set; } = "";
	}

	public class Image : Graphic { }
}
