/*
 * Keeps a quick link in SQLite with only its caller-set Id, Name, IsDemo and OrderNo saved; its
 * type, color, path, details and matrix live only in memory.
 */
using SQLite;

namespace CyreRo.ServiceModels
{
    public class QuickLink
    {
        [PrimaryKey]
        public long Id { get; set; }
        [Ignore]
        public int Type { get; set; }
        public string Name { get; set; }

        [Ignore]
        public bool IsSynced { get; set; } = true;

        [Ignore]
        public string Color { get; set; }
        [Ignore]
        public long[] Path { get; set; }
        [Ignore]
        public object Details { get; set; }

        [Ignore]
        public MatrixInfo MatrixDetails { get; set; }
        public bool IsDemo { get; set; }
        public int OrderNo { get; set; }
    }
}
