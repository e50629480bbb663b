using System.Drawing;
using System.Resources;

namespace MemPro
{
	/// <summary>
	/// The program's own resources (Resource1.resx): the window icon.
	/// </summary>
	internal class Resource1
	{
		private static ResourceManager m_ResourceManager = new ResourceManager("MemPro.Resource1", typeof(Resource1).Assembly);

		internal static Icon Icon
		{
			get
			{
				return (Icon)m_ResourceManager.GetObject("Icon");
			}
		}
	}
}
