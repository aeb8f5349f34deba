/*
 * Describes one datapoint stored in a SQLite table keyed by an ID the caller supplies, not an
 * auto-incremented one. Properties marked Ignore are not columns: the value lists, counter data,
 * plausibility limits and sync flag. They are therefore empty after a row is read back and must be
 * loaded or set separately.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace CyreRo.ServiceModels
{
    public class DatapointInfo
    {
        [Ignore]
        public bool IsSynced { get; set; } = true;

        [Ignore]
        public List<DatapointValue> Annotations { get; set; }
        public string Color { get; set; }
        [Ignore]
        public CounterInfo Counter { get; set; }
        public string Country { get; set; }
        public string CycleName { get; set; }
        public long CycleId { get; set; }
        public string Cycle { get; set; }
        public string Description { get; set; }
        public string Function { get; set; }
        public long FunctionId { get; set; }
        [PrimaryKey]
        public long ID { get; set; }
        public string IdentToken { get; set; }
        public string KKS { get; set; }
        public string Name { get; set; }
        [Ignore]
        public DatapointPlausibility Plausibility { get; set; }
        public long Query { get; set; }
        public string Type { get; set; }
        public string Unit { get; set; }
        [Ignore]
        public List<DatapointValue> Values { get; set; }
        /// <summary>
        /// A stored column, unlike Counter and CounterList, so after a reload it still shows
        /// whether counter data exists even when no counter objects are attached.
        /// </summary>
        public bool HasCounterData { get; set; }
        [Ignore]
        public List<CounterInfo> CounterList { get; set; }
        [Ignore]
        public List<DatapointValue> EntryValues { get; set; }
        [Ignore]
        public List<DatapointValue> CountValues { get; set; }
        [Ignore]
        public List<DatapointValue> EntryCountValues { get; set; }
    }
}
