/*
 * Describes one provider data type: its name, matching .NET type name, provider type code, literal
 * prefix and suffix, and whether it is fixed length.
 */
#region

using Seagull.Framework.Extensions;

#endregion

namespace Seagull.Data.Core
{
    internal class ProviderTypeInfo
    {
        #region Properties

        public string TypeName { get; set; }
        public string DotNetType { get; set; }
        public bool IsFixedLength { get; set; }
        public int ProviderDbType { get; set; }
        public string LiteralPrefix { get; set; }
        public string LiteralSuffix { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Prefix and suffix default to empty strings, not null, and fixedLength defaults to true,
        /// so a type needing quotes must pass them explicitly.
        /// </summary>
        public ProviderTypeInfo (string typeName, string dotNetTypeName, int providerDbType,
                                 string                        prefix          = "", string suffix = "",
                                 bool                          fixedLength     = true)
        {
            TypeName = typeName;
            DotNetType = dotNetTypeName;
            ProviderDbType = providerDbType;
            LiteralPrefix = prefix;
            LiteralSuffix = suffix;
            IsFixedLength = fixedLength;
        }

        #endregion Constructors
    }
}
