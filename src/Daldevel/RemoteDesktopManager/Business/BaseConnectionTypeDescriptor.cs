/*
 * Holds the values every type descriptor shares: the display name, the typed kind value and the
 * SVG icon name, plus flags that subclasses set. TypeValue exposes the kind value untyped for
 * IConnectionTypeDescriptor callers. DefaultLargeImage looks the icon up by SvgName each time it
 * is read.
 */
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Base of the type descriptors, for a kind whose types are values of <typeparamref name="T"/>.
    /// </summary>
    public abstract class BaseConnectionTypeDescriptor<T> : IConnectionTypeDescriptor
    {
        protected BaseConnectionTypeDescriptor(string name, T connectionType, string svgName)
        {
            Name = name;
            ConnectionType = connectionType;
            SvgName = svgName;
        }

        public T ConnectionType { get; }

        public string Name { get; }

        public string SvgName { get; }

        public virtual string SubType => null;

        /// <summary>
        /// Boxes T when it is a value type; callers cast it back, as
        /// ToCredentialResolverConnectionType does.
        /// </summary>
        public object TypeValue => ConnectionType;

        /// <summary>
        /// Defaults to the runtime class name, so each subclass gets its own id unless it overrides
        /// this.
        /// </summary>
        public virtual string TypeID => GetType().Name;

        public string Keywords { get; protected set; }

        public bool IsDeprecated { get; protected set; }

        public bool IsExcludedFromFree { get; protected set; }

        public bool IsGeneral { get; protected set; }

        public bool IsMisc { get; protected set; }

        public IImage DefaultLargeImage => ImageResources.GetSvgLargeImage(SvgName);
    }
}
