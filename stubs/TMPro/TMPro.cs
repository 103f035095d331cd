// Stand-in for TextMeshPro: the scripts only import the namespace.
namespace TMPro
{
	internal class Placeholder { }
}
