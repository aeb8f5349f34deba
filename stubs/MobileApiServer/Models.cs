// Stand-in for the metering server's mobile API, which can't be had here: the data it holds, in
// the shapes the app reads (property names as the app's ServiceModels name them).
using System.Collections.Generic;

namespace MobileApiServer
{
    /// <summary>
    /// Every answer: Code 0 is success; otherwise Msg is an error text.
    /// </summary>
    public class ApiReply
    {
        public int Code { get; set; }
        public object Msg { get; set; }
    }

    public class SeedData
    {
        public List<User> Users { get; set; } = new List<User>();
        public List<QuickLink> QuickLinks { get; set; } = new List<QuickLink>();
        public List<Datapoint> Datapoints { get; set; } = new List<Datapoint>();
    }

    public class User
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class QuickLink
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public string Color { get; set; }
        public long[] Path { get; set; }
        /// <summary>
        /// The datapoints shown in this link's matrix (server side only, not sent).
        /// </summary>
        public List<long> DatapointIds { get; set; } = new List<long>();
    }

    public class Datapoint
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public long CycleId { get; set; }
        public string Cycle { get; set; }
        public string CycleName { get; set; }
        public string Country { get; set; }
        public string KKS { get; set; }
        public string Function { get; set; }
        public long FunctionId { get; set; }
        public string Type { get; set; }
        public string Color { get; set; }
        public string IdentToken { get; set; }
        public long Query { get; set; }
        public bool HasCounterData { get; set; }
        public Counter Counter { get; set; }
        public Plausibility Plausibility { get; set; }
        public List<Reading> Values { get; set; } = new List<Reading>();
        public List<Reading> EntryValues { get; set; } = new List<Reading>();
        public List<Reading> CountValues { get; set; } = new List<Reading>();
        public List<Reading> EntryCountValues { get; set; } = new List<Reading>();

        /// <summary>
        /// A copy whose reading lists can be sent while later posts change the originals.
        /// </summary>
        public Datapoint Copy()
        {
            var copy = (Datapoint)this.MemberwiseClone();
            copy.Values = new List<Reading>(this.Values);
            copy.EntryValues = new List<Reading>(this.EntryValues);
            copy.CountValues = new List<Reading>(this.CountValues);
            copy.EntryCountValues = new List<Reading>(this.EntryCountValues);
            return copy;
        }
    }

    public class Counter
    {
        public string Name { get; set; }
        public string Number { get; set; }
        public string Description { get; set; }
        public double? Constant { get; set; }
        public double? RangeStart { get; set; }
        public double? RangeEnd { get; set; }
        public double? RangeWarning { get; set; }
        public long InstallDate { get; set; }
        public double? InstallValue { get; set; }
        public long ReplaceDate { get; set; }
        public double? ReplaceValue { get; set; }
    }

    public class Plausibility
    {
        public double? Lowerlimit { get; set; }
        public double? LowerlimitWarning { get; set; }
        public double? UpperLimit { get; set; }
        public double? UpperLimitWarning { get; set; }
    }

    /// <summary>
    /// One reading: Timestamp in ms since 1970 UTC.
    /// </summary>
    public class Reading
    {
        public long Timestamp { get; set; }
        public double Value { get; set; }
    }
}
