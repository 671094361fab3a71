// Stand-in for Unity's Canvas component (UnityEngine namespace, as in Unity): it holds its settings and draws nothing.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
	}
}
