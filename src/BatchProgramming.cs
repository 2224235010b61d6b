/*
 * A DataSet with one table, Unit, keyed by MAC with an ip column. The table's overrides make it
 * build UnitRow objects, which lets FindBymac and ip cast to the typed forms.
 */
using System.Data;

namespace AMP1_16_M
{
    /// <summary>
    /// The units of a batch programming run, keyed by MAC address.
    /// </summary>
    public class BatchProgramming : DataSet
    {
        public readonly UnitDataTable Unit = new UnitDataTable();

        public BatchProgramming()
        {
            Tables.Add(Unit);
        }

        public class UnitDataTable : DataTable
        {
            public UnitDataTable() : base("Unit")
            {
                // Columns.Add returns the new column, so mac is created and made the primary key
                // at once; adding a second row with the same MAC throws ConstraintException.
                PrimaryKey = new DataColumn[] { Columns.Add("mac", typeof(string)) };
                Columns.Add("ip", typeof(string));
            }

            public UnitRow FindBymac(string mac)
            {
                // Find returns null when no row has that MAC.
                return (UnitRow)Rows.Find(mac);
            }

            protected override System.Type GetRowType()
            {
                return typeof(UnitRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new UnitRow(builder);
            }
        }

        public class UnitRow : DataRow
        {
            internal UnitRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string ip
            {
                get { return (string)this["ip"]; }
                set { this["ip"] = value; }
            }
        }
    }
}
