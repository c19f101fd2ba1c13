using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes a type of entry that can be added.
    /// </summary>
    public interface IConnectionTypeDescriptor
    {
        string Name { get; }

        string SubType { get; }

        object TypeValue { get; }

        string TypeID { get; }

        /// <summary>
        /// Space-separated words, as in "PuTTY SSH".
        /// </summary>
        string Keywords { get; }

        /// <summary>
        /// Deprecated types remain describable, so the flag lets callers tell them apart.
        /// </summary>
        bool IsDeprecated { get; }

        bool IsExcludedFromFree { get; }

        bool IsGeneral { get; }

        bool IsMisc { get; }

        IImage DefaultLargeImage { get; }
    }
}
