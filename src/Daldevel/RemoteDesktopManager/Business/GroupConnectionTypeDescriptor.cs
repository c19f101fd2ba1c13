/*
 * Base for descriptors of folder types, keyed by GroupConnectionType. Unless a subclass overrides
 * them, the variable mode is Company, the enum's first member, and the prefix is null.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes a folder type.
    /// </summary>
    public abstract class GroupConnectionTypeDescriptor : BaseConnectionTypeDescriptor<GroupConnectionType>
    {
        protected GroupConnectionTypeDescriptor(string name, GroupConnectionType groupType, string svgName)
            : base(name, groupType, svgName)
        {
        }

        public virtual VariableMode VariableMode => default(VariableMode);

        public virtual string VariablePrefix => null;
    }
}
