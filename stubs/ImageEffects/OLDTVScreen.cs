// Stand-in for the OLDTVScreen camera filter: holds the fields the scripts animate, draws nothing.
public class OLDTVScreen : UnityEngine.MonoBehaviour
{
	public float staticVertical;
	public float staticMagnetude;
}
