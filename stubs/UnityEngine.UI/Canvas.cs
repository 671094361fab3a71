// Stand-in for Unity's Canvas component (UnityEngine namespace, as in Unity): it holds its settings and draws nothing.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		// The camera that shows a screen-space-camera or world-space canvas.
		[SerializeField] Camera m_Camera;
		public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
	}
}
