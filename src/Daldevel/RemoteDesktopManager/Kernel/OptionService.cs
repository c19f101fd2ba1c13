using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class OptionService
    {
        public static Options Options => OptionManager.Options;

        public static OptionExtension OptionExtension => OptionManager.OptionExtension;
    }
}
