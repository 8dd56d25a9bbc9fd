using System;
using System.Collections.Generic;
using Seagull.Scales;
using Seagull.Scales.Properties;

namespace Seagull.Scales
{
    /// <summary>
    /// Keeps the most recent timestamped readings, up to MaxReadings, and reports how much they
    /// vary within a time window. Every access to the list locks on the list itself.
    /// </summary>
    public class WeightTracker
    {
        #region Construtor/Destructor

        public WeightTracker()
        {
            MaxReadings = DefaultMaximumReadings;
        }

        public WeightTracker(int maxReadingsToTrack)
        {
            MaxReadings = maxReadingsToTrack;
        }
        #endregion

        #region Properties

        public int MaxReadings
        {
            get
            {
                return _maxReadings;
            }
            set
            {
                // Not range-checked. With zero or a negative value, every Add empties the list
                // again. Lowering the limit does not trim the list, because each Add removes only
                // one entry: a list of 100 stays at 100 after the limit drops to 10.
                _maxReadings = value;
            }
        }

        internal int NumberOfWeightReadings
        {
            get
            {
                // Read without taking the lock.
                return _weightReadings.Count;
            }
        }

        #endregion

        #region Public Methods

        public void Add(Weight reading)
        {
            lock (_weightReadings)
            {
                // The timestamp is the local time at which the reading is added, so the window
                // passed to VarianceAmount must also be in local time.
                _weightReadings.Add(new WeightPoint(reading));

                // drop old entries
                if (_weightReadings.Count > MaxReadings)
                {
                    _weightReadings.RemoveAt(0);
                }
            }
        }

        public void Flush()
        {
            lock (_weightReadings)
            {
                _weightReadings.Clear();
            }
        }

        /// <summary>
        /// Returns the variance amount as a percent
        /// divided for the specified time window.
        /// Returned value = (100 * (MaxWeight - MinWeight)/MaxWeight)
        /// </summary>
        public double VarianceAmount(DateTime windowStartTime, DateTime windowEndTime,
            out int windowSampleSize)
        {
            double varPercent = 0.0;
            double minWeight = double.MaxValue;
            double maxWeight = double.MinValue;
            windowSampleSize = 0;

            // Despite the message, the start must be earlier than the end. Equal times also throw.
            if (windowStartTime.Ticks >= windowEndTime.Ticks)
            {
                throw new ArgumentException("The window start time must be more recent thant he window end time");
            }

            // Guard against the case where we don't have enough data
            // to perform the calculation.
            lock (_weightReadings)
            {
                // Fewer than two readings in total can never give a variance.
                if (_weightReadings.Count <= 1)
                {
                    throw new NotEnoughDataException();
                }

                SearchHelper sh =
                    new SearchHelper(windowStartTime, windowEndTime);

                // Find the starting index corresponding to the beginning
                // of the specified window.
                int startIndex = _weightReadings.FindIndex(sh.BeginTimePredicate);

                // startIndex is the first reading at or after the window start, and it is -1 when
                // every reading is older. The search assumes readings are in time order, which
                // holds because Add appends them with the current time.
                if (startIndex < 0)
                {
                    throw new NoDataInTimeWindowException();
                }

                // Find the last entry index (within the speicifed window)
                int endIndex = _weightReadings.FindLastIndex(sh.EndTimePredicate);

                // endIndex is the last reading at or before the window end, and it is -1 when
                // every reading is newer.
                if (endIndex < 0)
                {
                    throw new NoDataInTimeWindowException();
                }

                // Readings 3 to 7 give a sample of 5. A window that falls between two readings
                // gives startIndex 4 and endIndex 3, so the size is 0 and the check below throws.
                windowSampleSize = endIndex - startIndex + 1;

                if (windowSampleSize <= 1)
                {
                    throw new NotEnoughDataException();
                }

                // Now that we have our window we will iterate through the
                // weight history collection and record the min and max weight.
                for (int i = startIndex; i <= endIndex; i++)
                {
                    if (_weightReadings[i].WeightReading.Value < minWeight)
                    {
                        minWeight = _weightReadings[i].WeightReading.Value;
                    }

                    if (_weightReadings[i].WeightReading.Value > maxWeight)
                    {
                        maxWeight = _weightReadings[i].WeightReading.Value;
                    }
                }
            }

            // Convert the difference to a percent, avoid divide by zero errors
            double diff = maxWeight - minWeight;

            // A diff of zero means all readings were equal, and the result stays 0. For example, a
            // max of 10.0 and a min of 9.5 give 100 * 0.5 / 10.0 = 5 percent.
            if (diff > 0)
            {
                if (maxWeight != 0.0)
                {
                    varPercent = 100.0 * Math.Abs(diff/maxWeight);
                }
                else if (minWeight != 0.0)
                {
                    varPercent = 100.0 * Math.Abs(diff/minWeight);
                }
            }

            return varPercent;
        }
        #endregion


        #region Private Methods / Subclasees

        #region Private Constants

        private const int DefaultMaximumReadings = 100;

        #endregion

        #region Subclasses

        /// <summary>
        /// This class represents a reading of the weight value from the
        /// scale connected to the system along with the time the reading
        /// was taken.
        /// </summary>
        private class WeightPoint
        {
            public WeightPoint(Weight reading)
            {
                _weightReading = reading;
                _timestamp = DateTime.Now;
            }

            public WeightPoint(Weight reading, DateTime timestamp)
            {
                _weightReading = reading;
                _timestamp = timestamp;
            }

            public Weight WeightReading
            {
                get
                {
                    return _weightReading;
                }
            }

            public DateTime Timestamp
            {
                get
                {
                    return _timestamp;
                }
            }

            private Weight _weightReading;
            private DateTime _timestamp;
        }

        /// <summary>
        /// Supplies the predicates used to locate the readings
        /// that lie within a time window.
        /// </summary>
        private class SearchHelper
        {
            public SearchHelper(DateTime windowStartTime, DateTime windowEndTime)
            {
                m_windowStartTime = windowStartTime;
                m_windowEndTime = windowEndTime;
            }

            /// <summary>
            /// Both predicates are inclusive, so readings taken exactly at a window edge count.
            /// </summary>
            public bool BeginTimePredicate(WeightPoint weightPoint)
            {
                return weightPoint.Timestamp.Ticks >= m_windowStartTime.Ticks;
            }

            public bool EndTimePredicate(WeightPoint weightPoint)
            {
                return weightPoint.Timestamp.Ticks <= m_windowEndTime.Ticks;
            }

            private DateTime m_windowStartTime;
            private DateTime m_windowEndTime;
        }

        #endregion

        #region Private Members

        private int _maxReadings;

        private List<WeightPoint> _weightReadings =
                     new List<WeightPoint>();

        #endregion
        #endregion
    }


    /// <summary>
    /// This exception is throws when there is not enough data to
    /// properly perform the desired calculation.
    /// </summary>
    public class NotEnoughDataException : ApplicationException
    {
        /// <summary>
        /// The message text comes from the resource strings.
        /// </summary>
        public NotEnoughDataException()
            : base(Resources.IdsNotEnoughDataException)
        {
        }
    }

    public class NoDataInTimeWindowException : ApplicationException
    {
        public NoDataInTimeWindowException()
            : base(Resources.IdsNoDataInTimeWindowException)
        {
        }
    }
}
