/*
 * Hand-written scanner for SQL text fragments. It reads possibly delimited, dot-separated names of
 * up to three parts into FieldName objects, recognizes comparison operators, and combines the two
 * in ParseJoinCondition. Each routine works on a ref index into the source string and advances it
 * past what it consumed, so the next routine continues from there. ParseFieldNameOrLiteral does
 * the real work; the ParseFieldName and ParseBracketedFieldName overloads only choose the
 * delimiters, the start index and whether whitespace ends a name.
 */
using System;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core
{
   public class DatabaseParser
   {
      #region Public methods

      /// <summary>
      /// Reads "left operator right" in that order, starting at index 0. The left name stops at
      /// whitespace so the operator can follow. For example, with '[' and ']', the text [T1].[Id] =
      /// [T2].[Id] gives left T1.Id, Equal, and right T2.Id. The right name does not stop at
      /// whitespace, so trailing words become part of it. Like operators are not accepted here. On
      /// false, rightField may be null and joinOperator may already have been reset to Equal.
      /// </summary>
      static public bool ParseJoinCondition(string conditionString, char leftDelimiter, char rightDelimiter, out FieldName leftField, out FieldName rightField, ref DbOperator joinOperator)
      {
         rightField = null;
         int index = 0;

         const bool STOP_ON_SPACE = true;
         leftField = ParseFieldName(conditionString, ref index, leftDelimiter, rightDelimiter, STOP_ON_SPACE);

         if (leftField == null)
            return false;

         if (!ParseBasicOperator(conditionString, ref index, ref joinOperator))
            return false;

         const bool STOP_ON_SPACE_2 = false;
         rightField = ParseFieldName(conditionString, ref index, leftDelimiter, rightDelimiter, STOP_ON_SPACE_2);

         if (rightField == null)
            return false;

         return true;
      }

      /// <summary>
      /// Returns null when parsing fails; index is left wherever scanning stopped, and any literal
      /// text is discarded.
      /// </summary>
      static public FieldName ParseFieldName(string sourceString, ref int index, char leftDelimiter, char rightDelimiter, bool stopOnSpace)
      {
         FieldName fieldName;
         string literalString;
         ParseFieldNameOrLiteral(sourceString, ref index, leftDelimiter, rightDelimiter, out fieldName, out literalString, stopOnSpace);
         return fieldName;
      }

      static public FieldName ParseFieldName(string sourceString, string leftDelimiter, string rightDelimiter)
      {
         int index = 0;
         FieldName fieldName;
         string literalString;

         // Only the first character of each delimiter string is used. A null or empty string
         // becomes '\0', which turns off both delimited parsing and literal detection.
         char leftChar = string.IsNullOrEmpty(leftDelimiter) ? '\0' : leftDelimiter[0];
         char rightChar = string.IsNullOrEmpty(rightDelimiter) ? '\0' : rightDelimiter[0];
         const bool STOP_ON_SPACE = false;
         ParseFieldNameOrLiteral(sourceString, ref index, leftChar, rightChar, out fieldName, out literalString, STOP_ON_SPACE);
         return fieldName;
      }

      /// <summary>
      /// Same as the overload above, but it reports success separately, so a caller can tell a
      /// failure apart from a parsed name.
      /// </summary>
      static public bool ParseFieldName(string sourceString, string leftDelimiter, string rightDelimiter, out FieldName fieldName)
      {
         int index = 0;
         string literalString;

         char leftChar = string.IsNullOrEmpty(leftDelimiter) ? '\0' : leftDelimiter[0];
         char rightChar = string.IsNullOrEmpty(rightDelimiter) ? '\0' : rightDelimiter[0];
         const bool STOP_ON_SPACE = false;
         return ParseFieldNameOrLiteral(sourceString, ref index, leftChar, rightChar, out fieldName, out literalString, STOP_ON_SPACE);
      }

      /// <summary>
      /// Skips leading whitespace, then reads up to three pieces separated by '.'. A piece that
      /// starts with leftDelimiter runs to rightDelimiter, and a doubled rightDelimiter stands for
      /// one character. An undelimited piece ends at '.', ',' or, when stopOnSpace is set, at
      /// whitespace. On return, index points just past the consumed text, including any closing
      /// delimiter.
      /// </summary>
      static public bool ParseFieldNameOrLiteral(string sourceString, ref int index, char leftDelimiter, char rightDelimiter, out FieldName fieldName, out string literalString, bool stopOnSpace)
      {
         fieldName = null;
         literalString = null;

         while (!IsAtEnd(sourceString, index) && Char.IsWhiteSpace(sourceString[index])) {
            index++;
         }

         if (IsAtEnd(sourceString, index)) {
            Log log = new Log();
            log.Assert("index beyond source string length");
            return false;
         }

         // Each piece is copied into its own buffer of MAX_NAME_PIECE characters, so no piece may
         // be longer than that.
         char[] pieces1 = new char[MAX_NAME_PIECE];
         char[] pieces2 = new char[MAX_NAME_PIECE];
         char[] pieces3 = new char[MAX_NAME_PIECE];

         var output = pieces1;
         int[] lengths = new int[3];
         int numPieces = 0;
         int out_index = 0;
         // isLiteral means a delimiter is configured but the text does not open with it, so the
         // undelimited text is also returned as literalString. For example, with '[' the input 42
         // gives a one-piece name and literalString "42".
         bool isLiteral = leftDelimiter != '\0';
         bool isDelimited = false;
         if (sourceString[index] == leftDelimiter) {
            index++;
            isDelimited = true;
            isLiteral = false;
         }
         // start_index marks the current piece's start for length arithmetic;
         // start_index_for_output stays at the first character for the literal substring.
         int start_index = index;
         int start_index_for_output = start_index;

         while (!IsAtEnd(sourceString, index)) {
            // Copy branch: inside delimiters it takes anything but rightDelimiter; outside, it
            // stops at '.', ',' and, when stopOnSpace is set, whitespace. Reaching the end drops
            // through so the final piece is closed below.
            if ((isDelimited && sourceString[index] != rightDelimiter) || (!isDelimited && (!stopOnSpace || !Char.IsWhiteSpace(sourceString[index])) && sourceString[index] != '.' && sourceString[index] != ',')) {
               output[out_index++] = sourceString[index++];
               if (!IsAtEnd(sourceString, index))
                  continue;
            }
            // Doubled closing delimiter: for example, [a]]b] yields a]b. Two source characters
            // produce one output character, so start_index moves up by one to keep index -
            // start_index equal to the piece length (here 3).
            if (isDelimited && index + 1 < sourceString.Length && sourceString[index] == rightDelimiter && sourceString[index + 1] == rightDelimiter) {
               output[out_index++] = rightDelimiter;
               index += 2;
               start_index++;
               if (!IsAtEnd(sourceString, index))
                  continue;
            }

            // Delimited piece at or next to the end. When index is Length - 1, the closing
            // delimiter is the last character and gets consumed. When index equals Length, no
            // closer was found and the piece ends as read.
            if (isDelimited && index + 1 >= sourceString.Length) {
               lengths[numPieces++] = index - start_index;
               if (index + 1 != sourceString.Length)
                  break;
               index++;
               break;
            }
            if (isDelimited && sourceString[index] == rightDelimiter && sourceString[index + 1] == rightDelimiter) {
               output[out_index++] = sourceString[index++];
               index++;
               start_index++;
            }
            else {
               // Close the piece; for a delimited piece also step over its closing delimiter, then
               // continue only if a '.' follows.
               lengths[numPieces++] = index - start_index;

               if (isDelimited)
                  index++;

               if (IsAtEnd(sourceString, index) || sourceString[index] != '.')
                  break;
               index++;

               if (IsAtEnd(sourceString, index)) {
                  // nothing follows the '.', so the last piece is empty
                  lengths[numPieces++] = 0;
                  break;
               }

               // Each new piece decides afresh whether it is delimited, so [dbo].Orders mixes both
               // forms into two pieces.
               isDelimited = false;
               if (sourceString[index] == leftDelimiter) {
                  index++;
                  isDelimited = true;
               }

               // With stopOnSpace, text such as "T1. x" ends right after the dot and yields only
               // the one piece T1.
               if (IsAtEnd(sourceString, index) || (stopOnSpace && Char.IsWhiteSpace(sourceString[index])) ) {
                  break;
               }

               if (output == pieces1)
                  output = pieces2;
               else if (output == pieces2)
                  output = pieces3;

               out_index = 0;
               start_index = index;
               // At most three pieces are read; anything after the third is left unconsumed.
               if (numPieces >= 3) // out of parts
                  break;
            }
         }

         // Pieces fill FieldName's first three arguments from the right, with empty strings
         // padding the left. For example, dbo.Orders.Id gives (dbo, Orders, Id) and Orders.Id
         // gives ("", Orders, Id).
         switch (numPieces) {
            case 1:
               fieldName = new FieldName("", "", new string(pieces1, 0, lengths[0]), leftDelimiter, rightDelimiter);
               break;
            case 2:
               // assume we have a table and a column
               fieldName = new FieldName("", new string(pieces1, 0, lengths[0]), new string(pieces2, 0, lengths[1]), leftDelimiter, rightDelimiter);
               break;
            case 3:
               fieldName = new FieldName(new string(pieces1, 0, lengths[0]), new string(pieces2, 0, lengths[1]), new string(pieces3, 0, lengths[2]), leftDelimiter, rightDelimiter);
               break;
            default:
               Log log = new Log();
               log.Assert("incorrect number of field name pieces");
               return false;
         }

         // The literal text spans from the first piece's start to the final index, dots included.
         // For example, 1.5 gives literalString "1.5".
         if (isLiteral)
            literalString = sourceString.Substring(start_index_for_output, index - start_index_for_output);
         return true;
      }

      /// <summary>
      /// Shorthand for names written with square brackets; it reads from index 0 and keeps spaces
      /// inside undelimited names.
      /// </summary>
      static public FieldName ParseBracketedFieldName(string sourceString)
      {
         int index = 0;
         const bool STOP_ON_SPACE = false;
         return ParseFieldName(sourceString, ref index, '[', ']', STOP_ON_SPACE);
      }

      /// <summary>
      /// The public entry accepts the Like and NotLike operators as well as the basic comparisons.
      /// </summary>
      static public bool ParseOperator(string sourceString, ref int index, ref DbOperator dbOperator)
      {
         return ParseOperator(sourceString, ref index, ref dbOperator, true);
      }

      #endregion

      #region Private methods

      static private bool ParseToken(string sourceString, ref int index, string token)
      {
         // Compares case-insensitively under the current culture. Index moves only on a match, and
         // a token that would run past the end of the string counts as a miss.
         bool found = (index + token.Length <= sourceString.Length && sourceString.Substring(index, token.Length).StartsWith(token, StringComparison.CurrentCultureIgnoreCase));
         if (found)
            index += token.Length;
         return found;
      }

      static private bool ParseBasicOperator(string sourceString, ref int index, ref DbOperator dbOperator)
      {
         return ParseOperator(sourceString, ref index, ref dbOperator, false);
      }

      static private bool IsAtEnd(string sourceString, int index)
      {
         return index >= sourceString.Length;
      }

      /// <summary>
      /// Skips whitespace, then tries the operators in a fixed order and advances index past the
      /// first one that matches. Earlier checks take precedence: the OrEqual tokens are tried
      /// before the single LessThan and GreaterThan characters, and Between and In before their Not
      /// forms. dbOperator is reset to Equal first, so on a false return it reads Equal and index
      /// has already moved past the whitespace.
      /// </summary>
      static private bool ParseOperator(string sourceString, ref int index, ref DbOperator dbOperator, bool includeLikes)
      {
         while (!IsAtEnd(sourceString, index) && Char.IsWhiteSpace(sourceString[index])) {
            index++;
         }

         dbOperator = DbOperator.Equal;
         if (sourceString[index] == DatabaseSupport.OperatorEqual) {
            dbOperator = DbOperator.Equal;
            index++;
         }
         else if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorNotEqual)) {
            dbOperator = DbOperator.NotEqual;
         }
         else if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorLessThanOrEqual)) {
            dbOperator = DbOperator.LessThanOrEqual;
         }
         else if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorGreaterThanOrEqual)) {
            dbOperator = DbOperator.GreaterThanOrEqual;
         }
         else if (sourceString[index] == DatabaseSupport.OperatorLessThan) {
            dbOperator = DbOperator.LessThan;
            index++;
         }
         else if (sourceString[index] == DatabaseSupport.OperatorGreaterThan) {
            dbOperator = DbOperator.GreaterThan;
            index++;
         }
         else if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorBetween)) {
            dbOperator = DbOperator.Between;
         }
         else if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorNotBetween)) {
            dbOperator = DbOperator.NotBetween;
         }
         else if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorIn)) {
            dbOperator = DbOperator.In;
         }
         else if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorNotIn)) {
            dbOperator = DbOperator.NotIn;
         }
         else if (includeLikes) {
            if (index + DatabaseSupport.OperatorLike.Length <= sourceString.Length && sourceString.Substring(index, DatabaseSupport.OperatorLike.Length).StartsWith(DatabaseSupport.OperatorLike, StringComparison.CurrentCultureIgnoreCase)) {
               dbOperator = DbOperator.Like;
               index += DatabaseSupport.OperatorLike.Length;
            }
            else if (index + DatabaseSupport.OperatorNotLike.Length <= sourceString.Length && sourceString.Substring(index, DatabaseSupport.OperatorNotLike.Length).StartsWith(DatabaseSupport.OperatorNotLike, StringComparison.CurrentCultureIgnoreCase)) {
               dbOperator = DbOperator.NotLike;
               index += DatabaseSupport.OperatorNotLike.Length;
            }
            else
               return false;
         }
         else
            return false;

         return true;
      }

      #endregion

      #region Private Constants and Fields

      /// <summary>
      /// Size of each of the three piece buffers in ParseFieldNameOrLiteral.
      /// </summary>
      private const int MAX_NAME_PIECE = 129;

      #endregion
   }
}
