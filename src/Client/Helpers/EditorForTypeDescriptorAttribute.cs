using System;

namespace Client.Helpers
{
    /// <summary>
    /// Marks a settings view as the editor of a type descriptor's entries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class EditorForTypeDescriptorAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple lets one view carry this attribute for several descriptor types.
        /// </summary>
        public EditorForTypeDescriptorAttribute(Type descriptorType)
        {
            DescriptorType = descriptorType;
        }

        public Type DescriptorType { get; }
    }
}
