// Stand-in for the Standard Assets Bloom image effect: holds its threshold, draws nothing.
namespace UnityStandardAssets.ImageEffects
{
	public class Bloom : UnityEngine.MonoBehaviour
	{
		public float bloomThreshold = 0.5f;
	}
}
