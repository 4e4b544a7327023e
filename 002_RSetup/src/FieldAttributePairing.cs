using System.Reflection;

namespace RSetup
{
    /// <summary>
    /// Specialized class to help us sort and manage the Argument
    /// annotations.
    /// </summary>
    public class FieldAttributePairing
    {
        /// <summary>
        /// The name of the field.
        /// </summary>
        public string Name
        {
            // Name of the field, kept apart from Field, presumably so pairings can be ordered or
            // looked up by name.
            get;
            set;
        }

        /// <summary>
        /// The associated field reference.
        /// </summary>
        public FieldInfo Field
        {
            // The reflected field whose value goes with ArgumentAttribute.
            get;
            set;
        }

        /// <summary>
        /// Our Argument attribute found on the field.
        /// </summary>
        public ArgumentAttribute ArgumentAttribute
        {
            // The ArgumentAttribute found on Field; a pairing holds one field and its attribute.
            get;
            set;
        }
    }
}
