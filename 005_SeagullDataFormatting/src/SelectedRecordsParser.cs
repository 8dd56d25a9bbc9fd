using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Seagull.Data.Formatting
{
    // The class that parses selected records string( as it comes from the device )
    // and gets selections( row indexes ) out of it
    public class SelectedRecordsParser
    {
        // Builds the string from selected records( available on the client side )
        public static string GetSelectedRecordsString( int[][] selectedRowIndexes, int maxNumberOfRows, int defaultCopiesCount )
        {
            // Each entry is {0-based row index, copies}, or null. Entries must be in ascending row
            // order. A lone entry is written as one row. An empty array skips the loop and returns
            // an empty string.
            if( selectedRowIndexes.Length == 1 )
            {
                if( selectedRowIndexes[ 0 ] == null )
                {
                    return String.Empty;
                }
                else
                {
                    return RangeToString( 
                        selectedRowIndexes[ 0 ][ 0 ] + 1, 
                        selectedRowIndexes[ 0 ][ 0 ] + 1, 
                        selectedRowIndexes[ 0 ][ 1 ],
                        maxNumberOfRows, 
                        defaultCopiesCount );
                }
            }

            string strSelectedRecords = String.Empty;

            int firstIndex = -1;
            int lastIndex = -1;
            int prevIndex = -1;
            int prevQuantity = -1;

            int index = -1;
            int quantity = defaultCopiesCount;

            for( int i = 0; i < selectedRowIndexes.Length; ++i )
            {
                if( selectedRowIndexes[i] != null )
                {
                    index = selectedRowIndexes[ i ][ 0 ];
                    quantity = selectedRowIndexes[ i ][ 1 ];

                    // The first non-null entry opens the first range.
                    if( firstIndex < 0 || i == 0 )
                    {
                        firstIndex = lastIndex = index;
                    }
                    else // ignore null and add range
                    {
                        // A row lower than the previous one makes the whole result empty.
                        if( index - prevIndex < 0 )
                            return String.Empty; // received x << y from the printer -- indexes should be sorted by value as well as range hashes

                        // Use range synatx "x-y" for x > y
                        if( index != prevIndex )
                        {
                            // A run grows only over consecutive rows with the same copy count. A
                            // repeated row index is skipped. Example: {0,1},{1,1},{2,1},{5,2} with
                            // default 1 gives 1-3,6(2).
                            if( ( index - prevIndex == 1 ) && ( quantity == prevQuantity ) )
                            {
                                lastIndex = index;
                            }
                            else
                            {
                                if( !String.IsNullOrEmpty( strSelectedRecords ) )
                                {
                                    strSelectedRecords += ",";
                                }

                                strSelectedRecords += RangeToString(
                                    firstIndex + 1,
                                    lastIndex + 1,
                                    prevQuantity,
                                    maxNumberOfRows,
                                    defaultCopiesCount );

                                firstIndex = index;
                                lastIndex = firstIndex;
                            }
                        }
                    }
                }

                // After a null entry, index and quantity still hold the last row's values, so
                // nulls between rows do not break a run.
                prevIndex = index;
                prevQuantity = quantity;
            }

            // check for an incomplete range
            if( firstIndex > -1 )
            {
                if( lastIndex == -1 )
                {
                    lastIndex = firstIndex;
                }
                if( !String.IsNullOrEmpty( strSelectedRecords ) )
                {
                    strSelectedRecords += ",";
                }

                // The last range takes the copy count of the last non-null row.
                strSelectedRecords += RangeToString(
                    firstIndex + 1,
                    lastIndex + 1,
                    quantity,
                    maxNumberOfRows,
                    defaultCopiesCount );
            }

            return strSelectedRecords;
        }

        /// <summary>
        /// Converts a range to a string.
        /// </summary>
        private static string RangeToString( int start, int end, int copies, int maxNumberOfRows, int defaultCopiesCount )
        {
            // Reversed bounds or a copy count of zero or less produce no text.
            if( end < start )
                return String.Empty;

            if( copies <= 0 )
                return String.Empty;

            if( copies == defaultCopiesCount )
            {
                if( start == end )
                {
                    return start.ToString();
                }
                else
                {
                    // A range that reaches maxNumberOfRows is written open-ended; with max 100,
                    // rows 5 to 100 become 5... . A single row is never written this way.
                    if( end >= maxNumberOfRows )
                        return String.Format( "{0}...", start );

                    return String.Format( "{0}-{1}", start, end );
                }
            }
            else
            {
                if( start == end )
                {
                    return String.Format( "{0}({1})", start, copies );
                }
                else
                {
                    if( end >= maxNumberOfRows )
                        return String.Format( "{0}...({1})", start, copies );

                    return String.Format( "{0}-{1}({2})", start, end, copies );
                }
            }
        }

        /// <summary>
        /// Represents data about a range of row indexes
        /// </summary>
        public class RecordRangeData
        {
            /// <summary>
            /// These constructors default Copies to 1, not to any defaultCopiesCount.
            /// </summary>
            public RecordRangeData( int start ) { Init( start, start, 1 ); }

            public RecordRangeData( int start, int end ) { Init( start, end, 1 ); }

            public RecordRangeData( int start, int end, int copies ) { Init( start, end, copies ); }

            public int StartIndex { get; set; }

            public int EndIndex { get; set; }

            public int Copies { get; set; }

            private void Init( int start, int end, int copies )
            {
                this.StartIndex = start;
                this.EndIndex = end;
                this.Copies = copies;
            }
        }


        // Returns an array with the information for a selection, null if the selection is incomplete
        // example:
        //  "5"      -> { { start = 4, end = 4 } }                   <- start 4, end 4, copies defaultCopiesCount
        //  "5-10"    -> { { start = 4, end = 9 } }                  <- start 4, end 9, copies defaultCopiesCount   
        //  "5(5)"   -> { { start = 4, end = 4, copies = 5 } }       <- start 4, end 4, copies 5   
        //  "5-10(5)" -> { { start = 4, end = 9, copies = 5 } }       <- start 4, end 9, copies 5      
        // 
        //  "5,7"    -> { { start = 4, end = 4 }, { start = 6, end = 6 } }
        //  "5-8,7-9" -> null, not valid selection, the selection set should be valid before calling this method
        public static List<RecordRangeData> GetSelectedRecordsArray(
                    string selectionString,
                    int maxNumberOfRows,
                    bool allowQuantity, 
                    int defaultCopiesCount )
        {
            // Empty or null input means no selection, not an invalid one.
            if( String.IsNullOrEmpty( selectionString ) )
            {
                return new List<RecordRangeData>();
            }

            List<RecordRangeData> selectedIndexes = new List<RecordRangeData>();

            // 5... might come from the device -- HACK
            if( selectionString == "..." || selectionString == "1..." )
            {
                // Only these two exact strings mean "all rows". Any other x... goes through
                // ProcessToken.
                selectedIndexes.Add( new RecordRangeData( 0, maxNumberOfRows - 1, defaultCopiesCount ) );

                return selectedIndexes;
            }

            // One bad token makes the whole selection null.
            foreach( string token in selectionString.Split( new char[ 1 ] { ',' } ) )
            {
                RecordRangeData tokenData = ProcessToken( token, maxNumberOfRows, allowQuantity, defaultCopiesCount );

                // incomplete range passed from the printer - treat is as an invalid selection
                if( tokenData == null )
                {
                    return null;
                }
                else
                {
                    selectedIndexes.Add( tokenData );
                }
            }

            // Check for range overlap
            for( int i = 0; i < selectedIndexes.Count - 1; ++i ) // <== works for an empty collection as well..
            {
                // Ranges must be in ascending order and must not share a row. 1-3,4 passes, but
                // 1-3,3 and 5,2 both give null.
                if( selectedIndexes[ i ].EndIndex >= selectedIndexes[ i + 1 ].StartIndex )
                {
                    return null; // overlap between 2 adjancent elements
                }
            }

            return selectedIndexes;
        }

        // Returns the { start, end, copies } data for a token in the following format
        // x-y(z)
        // in case of invalid values returns null. Values can be invalid if they are <= 0 or if start > end
        // NOTE: start and end indexes returned here are the actual indices in the collection
        // 
        // Supported tokens
        // 
        // x
        // x-y
        // x(z)
        // x-y(z)
        // x...
        // x...(z)
        //
        // Where:
        // 
        // x - is the start index
        // y - is the end index
        // z - quantity
        private static RecordRangeData ProcessToken( string token, int maxNumberOfRows, bool allowQuantity, int defaultCopiesCount )
        {
            try
            {
                int start = 0;
                int end = 0;
                int copies = defaultCopiesCount;

                // \z anchors at the true end, so a trailing newline does not match the way $ would
                // allow.
                if( Regex.IsMatch( token, @"^\d+\z" ) ) // "i
                {
                    start = Int32.Parse( token );

                    end = start;
                }
                else if( allowQuantity && Regex.IsMatch( token, @"^\d+\(\d+\)\z" ) ) //"i(Quantity)"
                {
                    Match match = Regex.Match( token, @"\d+" );

                    start = Int32.Parse( match.Value );

                    match = match.NextMatch();

                    copies = Int32.Parse( match.Value );

                    end = start;
                }
                else if( Regex.IsMatch( token, @"^\d+-\d+\z" ) ) //"i-x"
                {
                    Match match = Regex.Match( token, @"\d+" );

                    start = Int32.Parse( match.Value );

                    match = match.NextMatch();

                    end = Int32.Parse( match.Value );
                }
                else if( allowQuantity && Regex.IsMatch( token, @"^\d+-\d+\(\d+\)\z" ) ) // "i-x(Quantity)"
                {
                    Match match = Regex.Match( token, @"\d+" );

                    start = Int32.Parse( match.Value );

                    match = match.NextMatch();

                    end = Int32.Parse( match.Value );

                    match = match.NextMatch();

                    copies = Int32.Parse( match.Value );
                }
                else if( Regex.IsMatch( token, @"^\d+\.\.\.\z" ) ) // "i..."
                {
                    Match match = Regex.Match( token, @"\d+" );

                    start = Int32.Parse( match.Value );

                    // An open-ended range runs to the last row; it becomes maxNumberOfRows - 1
                    // after the shift below.
                    end = maxNumberOfRows;
                } 
                else if( allowQuantity && Regex.IsMatch( token, @"^\d+\.\.\.\(\d+\)\z" ) ) // "i...(Quantity)"
                {
                    Match match = Regex.Match( token, @"\d+" );

                    start = Int32.Parse( match.Value );

                    match = match.NextMatch();

                    copies = Int32.Parse( match.Value );

                    end = maxNumberOfRows;
                }
                else
                {
                    return null;
                }

                // Checks are made on the 1-based numbers, so 0 and any number above
                // maxNumberOfRows are rejected.
                if( start <= 0 || copies <= 0 || start > end || start > maxNumberOfRows || end > maxNumberOfRows )
                {
                    return null;
                }

                // Converts to 0-based; 5-10(3) becomes {4, 9, 3}.
                return new RecordRangeData( start - 1, end - 1, copies );
            }
            catch( Exception )
            {
            }

            // This is also reached after a caught exception, for example when Int32.Parse
            // overflows on a very long number.
            return null;
        }

        // Parses and validates selected records string - always returns the sorted non-overlapping string
        public static string ValidateSelectedRecordsString( string selectionString, int maxNumberOfRows, int defaultCopiesCount )
        {
            // Unlike GetSelectedRecordsArray, invalid tokens are dropped one at a time, not
            // rejected as a whole. The kept tokens stay in input order.
            if( String.IsNullOrEmpty( selectionString ) )
            {
                return null;
            }

            // 5... might come from the device -- HACK
            if( selectionString == "..." || selectionString == "1...")
            {
                // These strings are passed through unchanged.
                return selectionString;
            }

            List<RecordRangeData> selectedIndexes = new List<RecordRangeData>();

            foreach( string token in selectionString.Split( ',' ) )
            {
                RecordRangeData tokenData = ProcessToken( token, maxNumberOfRows, true, defaultCopiesCount );

                // incomplete range passed from the printer - treat is as an invalid selection
                if( tokenData != null )
                {
                    selectedIndexes.Add( tokenData );
                }
            }

            // return empty selection string
            if( selectedIndexes.Count == 0 )
            {
                return null;
            }

            StringBuilder validatedSelectionString = new StringBuilder();

            for( int i = 0; i < selectedIndexes.Count; ++i )
            {
                // build the string from the collection
                if( i > 0 )
                {
                    validatedSelectionString.Append( ',' );
                }

                RecordRangeData data = selectedIndexes[ i ];

                validatedSelectionString.Append( data.StartIndex + 1 );

                if( data.StartIndex != data.EndIndex )
                {
                    // A range ending on the last row is written as x... . With max 100, 5-100
                    // becomes 5... .
                    if( data.EndIndex + 1 != maxNumberOfRows )
                    {
                        validatedSelectionString.Append( '-' );
                        validatedSelectionString.Append( data.EndIndex + 1 );
                    }
                    else
                    {
                        validatedSelectionString.Append( "..." );
                    }
                }

                // A copy count equal to the default is omitted, so 5(1) with default 1 becomes 5.
                if( data.Copies != defaultCopiesCount )
                {
                    validatedSelectionString.Append( '(' );
                    validatedSelectionString.Append( data.Copies );
                    validatedSelectionString.Append( ')' );
                }
            }

            return validatedSelectionString.ToString();
        }

        public static string ConvertToSingleSelection( string selectionString, int maxRowsCount )
        {
            if( String.IsNullOrEmpty( selectionString ) )
            {
                return "1";
            }

            // Quantities are not allowed here, so a string such as 5(2) counts as invalid and
            // gives "1".
            List<RecordRangeData> selectedIndexes = GetSelectedRecordsArray( 
                                                        selectionString, 
                                                        maxRowsCount,
                                                        false,
                                                        1 );

            if( selectedIndexes == null || selectedIndexes.Count == 0 )
            {
                return "1";
            }

            // Only the first row of the first range is kept, as a 1-based number; 5-10,12 gives 5.
            return ( selectedIndexes[ 0 ].StartIndex + 1 ).ToString();
        }
    }
}
