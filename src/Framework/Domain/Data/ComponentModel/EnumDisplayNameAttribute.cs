using System;
using System.ComponentModel;

namespace QUAREVIA.Framework.Domain.Data.ComponentModel
{
    /// <summary>
    /// Specifies a string that can be used for visual presentation of Enumeration element.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class EnumDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnumDisplayNameAttribute" /> class with an empty constructor.
        /// </summary>
        public EnumDisplayNameAttribute() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumDisplayNameAttribute"/> class. 
        /// Specifies a string that can be used for visual presentation of Enumeration element.
        /// </summary>
        /// <param name="name">
        /// The display name for a property, event, or public void method that takes no arguments 
        /// stored in this attribute.
        /// </param>
        public EnumDisplayNameAttribute(string name) 
            : base(name)
        { }
    }
}
