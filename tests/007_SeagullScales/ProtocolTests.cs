/*
 * Feeds raw ASCII responses to individual scale protocol parsers and checks how they treat
 * reported units against configured ones. It also checks the weight tracker's variance over a time
 * window. A helper parses one response with the immediate or stable parser, as the protocol's
 * pattern decides, and captures the DataParsed event. That event's weight carries the error text
 * even when the parser returns null.
 */
using System;
using System.Text;
using Seagull.Scales;
using Xunit;

namespace Seagull.Tests.Scales
{
    public class ProtocolTests
    {
        private static Weight Parse(ProtocolBase protocol, string response, out DataParsedEventArgs parsed)
        {
            DataParsedEventArgs args = null;
            // The handler keeps the last event's args, and parsed is read right after the parse
            // call, so the helper relies on DataParsed being raised during it.
            protocol.DataParsed += (sender, e) => args = e;
            byte[] data = Encoding.ASCII.GetBytes(response);
            Weight weight = protocol.HasImmediateWeightResponsePattern ? protocol.ParseImmediateWeight(data, data.Length, out _, out _, out _) : protocol.ParseStableWeight(data, data.Length, out _, out _, out _);
            parsed = args;
            return weight;
        }

        [Fact]
        public void ChecksTheReportedUnitsAgainstTheConfiguredOnes()
        {
            DataParsedEventArgs parsed;
            // A unit mismatch makes the parse return null, with the message and the scale's own
            // unit text kg in the event.
            Assert.Null(Parse(new OhausVoyager { CurrentUnit = Weight.WeightUnits.Pounds }, "1.25kg \r\n", out parsed));
            Assert.Equal("Units reported by the scale (Kilograms) do not match the Units (Pounds) specified for this scale.  Please contact technical support.", parsed.Weight.WeightError);
            Assert.Equal("kg", parsed.Weight.Units);

            // A response with no unit at all is an error too.
            Assert.Null(Parse(new ToledoPS60(), "\x02" + "4.2\r", out parsed));
            Assert.StartsWith("No Weight Units were reported", parsed.Weight.WeightError);

            // The pattern is the weight-with-units group followed by CRLF.
            var generic = new UserDefinedProtocol { ImmediateWeightResponsePattern = "(?#WeightWithUnitsGroup)\r\n", CurrentUnit = Weight.WeightUnits.Kilograms };
            Assert.Null(Parse(generic, "2 lb 3 oz\r\n", out parsed));
            Assert.Contains("(Pounds/Ounces)", parsed.Weight.WeightError);
            generic.CurrentUnit = Weight.WeightUnits.FromScale;
            // With units taken from the scale, pounds and ounces are combined into ounces and the
            // sign covers both: 2 × 16 + 3 = 35, so -35.
            Weight weight = Parse(generic, "-2 lb 3 oz\r\n", out parsed);
            Assert.Equal(-35, weight.Value);
            Assert.Equal(Weight.WeightUnits.Ounces, weight.Units);
            Assert.Equal(Weight.WeightUnits.Grain, Parse(generic, "5 Grain\r\n", out parsed).Units);
            Assert.Equal("User Defined Protocol", generic.Name);
        }

        [Fact]
        public void WeightTrackerMeasuresTheVarianceInATimeWindow()
        {
            // The tracker keeps three readings, so the fourth pushes out 10. The variance is then
            // the spread of 100, 50 and 60, which is 100 − 50 = 50. With a single reading it
            // throws NotEnoughDataException.
            var tracker = new WeightTracker(3);
            DateTime start = DateTime.Now.AddSeconds(-1);
            int samples;
            tracker.Add(new Weight(10, Weight.WeightUnits.Grams));
            Assert.Throws<NotEnoughDataException>(() => tracker.VarianceAmount(start, DateTime.Now.AddSeconds(1), out samples));
            tracker.Add(new Weight(100, Weight.WeightUnits.Grams));
            tracker.Add(new Weight(50, Weight.WeightUnits.Grams));
            tracker.Add(new Weight(60, Weight.WeightUnits.Grams));
            Assert.Equal(50, tracker.VarianceAmount(start, DateTime.Now.AddSeconds(1), out samples), 6);
            Assert.Equal(3, samples);
            // A window holding no readings and a zero-length window throw different exceptions.
            Assert.Throws<NoDataInTimeWindowException>(() => tracker.VarianceAmount(DateTime.Now.AddSeconds(1), DateTime.Now.AddSeconds(2), out samples));
            Assert.Throws<ArgumentException>(() => tracker.VarianceAmount(start, start, out samples));
        }
    }
}
