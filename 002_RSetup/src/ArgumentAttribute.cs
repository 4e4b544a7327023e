using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RSetup
{
    #region ArgumentAttribute

    /// <summary>
    /// Class for defining an attribute on the setup helper class.
    /// This allows us to map command line arguments to
    /// variables in the setup helper class.
    /// </summary>
    [AttributeUsage( AttributeTargets.Field )]
    public sealed class ArgumentAttribute: Attribute
    {
        /// <summary>
        /// Name is the command-line argument name for the field; lookups on it ignore case.
        /// </summary>
        public ArgumentAttribute( string name ) { Name = name; }
        public string Name { get; private set; }

    }
    #endregion

    /// <summary>
    /// Class for helping with argument parsing.
    /// </summary>
    public static class ArgumentHelper
    {
        #region Fields

        /// <summary>
        /// Dictionary of variable names to field info for setup helper class.
        /// </summary>
        static readonly Dictionary<string, FieldInfo> nameToFieldMap = InitializeNameToFieldMap();
        /// <summary>
        /// Dictionary of variable names to argument attributes for the setup helper class.
        /// </summary>
        static readonly Dictionary<string, ArgumentAttribute> nameToAttributeMap = InitializeNameToAttributeMap();

        #endregion // Fields

        #region Methods

        /// <summary>
        /// Helper method to enumerate variable names with attributes on the
        /// setup helper class.
        /// </summary>
        /// <returns>Enumeration of variable names with attributes on the setup helper class</returns>
        private static IEnumerable<FieldAttributePairing> GetFieldAttributePairings()
        {
            // Only the first ArgumentAttribute on a field is used. Fields without one are skipped.
            foreach ( FieldInfo field in GetSetupHelperFields() )
            {
                var attributes = field.GetCustomAttributes( typeof( ArgumentAttribute ), true );
                if ( attributes.Length == 0 ) { continue; }
                var attribute = attributes[0] as ArgumentAttribute;
                if ( null == attribute ) { continue; }
                yield return new FieldAttributePairing()
                {
                    ArgumentAttribute = attribute,
                    Field = field,
                    Name = attribute.Name
                };
            }
        }

        /// <summary>
        /// Helper method to return dictionary of attribute names to argument attributes
        /// </summary>
        /// <returns>Dictionary of attribute names to argument attributes</returns>
        static Dictionary<string, ArgumentAttribute> InitializeNameToAttributeMap()
        {
            // Keys ignore case, so "Foo" and "foo" on two fields count as duplicates. Add then
            // throws inside the static initializer, and the first use of ArgumentHelper fails with
            // a TypeInitializationException.
            Dictionary<string, ArgumentAttribute> mapping = new Dictionary<string, ArgumentAttribute>( StringComparer.OrdinalIgnoreCase );

            foreach ( FieldAttributePairing pairing in GetFieldAttributePairings() )
            {
                mapping.Add( pairing.Name, pairing.ArgumentAttribute );
            }

            return mapping;
        }

        /// <summary>
        /// Helper method to return dictionary of attribute names to attribute fields.
        /// </summary>
        /// <returns>Dictionary of attribute names to attribute fields</returns>
        static Dictionary<string, FieldInfo> InitializeNameToFieldMap()
        {
            Dictionary<string, FieldInfo> mapping = new Dictionary<string, FieldInfo>( StringComparer.OrdinalIgnoreCase );

            foreach ( FieldAttributePairing pairing in GetFieldAttributePairings() )
            {
                mapping.Add( pairing.Name, pairing.Field );
            }

            return mapping;
        }

        /// <summary>
        /// Helper method to enumerate fields in setup helper class.
        /// This returns the non-public instance fields.
        /// </summary>
        /// <returns>Enumeration of fields in setup helper class</returns>
        private static IEnumerable<FieldInfo> GetSetupHelperFields()
        {
            // Only non-public instance fields of SetupHelper are scanned. Public or static fields
            // marked with ArgumentAttribute are ignored.
            return typeof( SetupHelper ).GetFields( BindingFlags.NonPublic | BindingFlags.Instance );
        }

        /// <summary> 
        /// Indicates if the specified argument is valid for the setup helper class. 
        /// </summary> 
        /// <param name="argumentName">Argument name to test</param> 
        /// <returns>true if the name is valid, false if not</returns> 
        public static bool IsValidArgument( string argumentName )
        {
            return nameToAttributeMap.ContainsKey( argumentName );
        }

        /// <summary> 
        /// Indicates if the specified argument is a switch. 
        /// </summary> 
        /// <param name="argumentName">Argument name to test</param> 
        /// <returns>true if the name is a switch, false if not</returns> 
        public static bool IsSwitchArgument( string argumentName )
        {
            // A switch is an argument backed by a bool field. The validity check runs first so the
            // indexer never throws KeyNotFoundException.
            return IsValidArgument( argumentName ) && nameToFieldMap[argumentName].FieldType == typeof( bool );
        }

        public static string GetArgumentName( string variableName )
        {
            // Reverse lookup from a field name to its argument name, ignoring case. Returns null
            // when no mapped field has that name.
            return nameToFieldMap.Keys.FirstOrDefault( name => string.Compare( nameToFieldMap[name].Name, variableName, StringComparison.OrdinalIgnoreCase ) == 0 );
        }

        /// <summary>
        /// Unknown names are ignored without error. parent must be a SetupHelper instance, and
        /// value must fit the field's type, or SetValue throws.
        /// </summary>
        public static void SetArgumentValue( string argumentName, object parent, object value )
        {
            if ( ArgumentHelper.IsValidArgument( argumentName ) )
            {
                nameToFieldMap[argumentName].SetValue( parent, value );
            }
        }

        #endregion // Methods
    }
}
