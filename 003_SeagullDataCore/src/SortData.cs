/*
 * Pairs a field with a sort direction. The constructor stores both without checks, and both can be
 * replaced later through their setters.
 */
namespace Seagull.Data.Core
{
   public class SortData
   {
      #region Constructors and Destructor

      public SortData(FieldName fieldName, SortDirection sortDirection)
      {
         FieldName = fieldName;
         SortDirection = sortDirection;
      }

      #endregion

      #region Public properties

      public FieldName FieldName { get; set; }

      public SortDirection SortDirection { get; set; }

      #endregion
   }
}
