/*
 * SQLite table row recording a quantity of one product in one condition at a sort position within
 * a list.
 */
using SQLite;

namespace FalconDB.DataModel
{
    public class UserListCard
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        [Indexed]
        public int ListId { get; set; }

        public int SortOrder { get; set; }

        public int Quantity { get; set; }

        public int ProductConditionId { get; set; }

        public int ProductId { get; set; }
    }
}
