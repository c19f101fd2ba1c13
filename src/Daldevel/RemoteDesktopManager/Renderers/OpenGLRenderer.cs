/*
 * Renderer exposing a read-only memory buffer and a settable zoom factor.
 */
using Daldevel.NativeSessions;
using Gdk;
using Gtk;
using System.Drawing.Imaging;

namespace Daldevel.RemoteDesktopManager.Renderers
{
	public class OpenGLRenderer : IRenderer
	{
		public IMemoryBuffer MemoryBuffer { get; }

		public float Zoom { get; set; }
	}
}
