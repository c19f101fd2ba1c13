using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class ImageService
    {
        public static IImage GetLargeImage(Connection connection) => ImageManager.GetLargeImage(connection);

        public static byte[] GetImageBytes(IImage image) => ImageManager.GetImageBytes(image);
    }

    public static class BitmapWrapperFactory
    {
        public static IImage Create(byte[] bytes, int size) => ImageManager.CreateImage(bytes, size);
    }
}
