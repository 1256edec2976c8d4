namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.Library.DataAccess
{
    public static class ConfigConstants
    {
        // Sheet name for products
        public const string ProductsSheet = "products";

        // Name of the reserved sheet for BOM
        public const string ReservedBomName = "BOM_RESERVED";

        // Reserved column names
        public const string ColumnId = "id";
        /// <summary>
        /// The importer compares these names trimmed and case-insensitively.
        /// </summary>
        public const string ColumnParentId = "parentid";
        public const string ColumnAasId = "aasid";
        public const string ColumnAasShortId = "aasshortid";
        public const string ColumnName = "name";
        public const string ColumnType = "type";
        public const string ColumnTemplate = "template"; // submodel-level

        // Column for product image URL
        public const string ColumnImageUrl = "imageurl";

        // Reserved products
        // INVALID_ID for rows that exist in the Excel sheet but have no product in products sheet
        // => have to create invalid product id as placeholder.
        public const string ProductInvalidId = "NONE";
    }
}
