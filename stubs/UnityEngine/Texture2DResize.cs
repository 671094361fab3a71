// Stands in for UnityEngine.Texture2D.Resize: the texture takes the new size, and its pixels start over (clear).
namespace UnityEngine
{
	public partial class Texture2D
	{
		public bool Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = null;
			encoded = null;
			return true;
		}
	}
}
