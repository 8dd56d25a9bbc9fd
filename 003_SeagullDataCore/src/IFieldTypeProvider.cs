/*
 * Lets a connection report a field's .NET type and whether it holds strings.
 */
using System;

namespace Seagull.Data.Core
{
    public interface IFieldTypeProvider
    {
        Type GetFieldType (string fieldName);
        bool IsStringField (string fieldName);
    }
}
