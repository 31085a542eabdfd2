/*
 * Plain holder of one category's default variant, condition and language ids.
 */
using SQLite;

namespace FalconDB.ViewModel
{
    public class CategoryEntryOptions
    {
        public int CategoryId { get; set; }

        public int DefaultVariantId { get; set; }
        public int DefaultConditionId { get; set; }
        public int DefaultLanguageId { get; set; }


    }
}
