/*
 * Turns pasted card-list text into an ImportedList of items, each holding candidate printings with
 * a product-condition id and a quantity, or an error. ImportList parses the same text twice, once
 * as a CSV with a header and once line by line with a regex, and keeps the parse that yields more
 * items without errors. Both parsers find products through SQL lookups, take variant, condition
 * and language from the row or line with per-category defaults as fallback, and load the CardAsset
 * through CardAssetBuilder. The regex and its option lists are static fields that buildRegex fills
 * on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using FalconDB.ViewModel;
using NLog;
using SQLite;

namespace FalconDB.ViewModel.Factory
{
    public static class CardListImporter
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Splits on CRLF, a lone CR or a lone LF, so text from any platform yields one entry per
        /// line.
        /// </summary>
        private static Regex lineSplit = new Regex(@"\r\n|\r|\n", RegexOptions.Compiled);

        /// <summary>
        /// Pipe-joined alternations of the known names, built once by buildRegex and spliced into
        /// cplRex.
        /// </summary>
        private static string languageList;
        private static string variantList;
        private static string conditionList;
        private static string rarityList;

        private static Regex cplRex = null; // Loaded lazily

        private const string sellerCSVColumnNames = "ElreFen Id|Product Line|Set Name|Product Name|Title|Number|Rarity|Condition|Market Price|Direct Low|Low Price|Pending Quantity|Total Quantity|Add to Quantity|Marketplace Price|My Store Reserve Quantity|My Store Price|Photo URL";
        /// <summary>
        /// Pipe-joined names of the columns the CSV parser reads; ImportListCSV tests the first
        /// header field against this string.
        /// </summary>
        private const string falconCSVColumnNames = "Quantity|Name|Simple Name|Set|Card Number|Set Code|External ID|Printing|Condition|Language|Rarity|Product ID|SKU|Price|Price Each";


        public static async Task<ImportedList> ImportList(string cardList, IList<CategoryEntryOptions> entryOptions)
        {
            // This must run before ImportListCPL, because GetLineCPLMelrorenExporter uses cplRex
            // without checking it for null.
            buildRegex();

            ImportedList retVal = new ImportedList();

            // Blank or whitespace-only text returns an empty list with no ImportMethod set.
            if (!string.IsNullOrWhiteSpace(cardList))
            {
                // split the list by line
                string[] lines = lineSplit.Split(cardList);
                
                // Attempt to load as CSV
                ImportedList csvList = await ImportListCSV(cardList, entryOptions);
                // Attempt to load as a CPL List
                ImportedList cplList = await ImportListCPL(lines, entryOptions);

                // Figure out which import method was successful!
                if ((csvList.Items.Count - csvList.TotalErrors) > (cplList.Items.Count - cplList.TotalErrors))
                {
                    // Each parse is scored as items minus errors, and a tie goes to card-per-line:
                    // if CSV gives 4 items and 4 errors (score 0) and the line parse gives 3 items
                    // and 1 error (score 2), the line parse is kept.
                    retVal = csvList;
                    retVal.ImportMethod = "CSV";
                }
                else
                {
                    retVal = cplList;
                    retVal.ImportMethod = "Card-Per-Line";
                }
            }

            return retVal;
        }


        /// <summary>
        /// Each list is filled only while it is null or empty, and cplRex is built only once, so
        /// later calls reuse the first result. Parentheses in names are escaped so a name like 'X
        /// (Y)' matches literally instead of opening a regex group; other regex metacharacters are
        /// left as they are.
        /// </summary>
        private static void buildRegex()
        {
            // Determine the enumerable portion of the card list regex
            if (string.IsNullOrEmpty(languageList))
            {
                languageList = string.Join("|", LanguageUI.GetAll()).Replace("(", "\\(").Replace(")", "\\)");
            }
            if (string.IsNullOrEmpty(variantList))
            {
                variantList = string.Join("|", VariantUI.GetAll()).Replace("(", "\\(").Replace(")", "\\)");
            }
            if (string.IsNullOrEmpty(conditionList))
            {
                conditionList = string.Join("|", ConditionUI.GetAll()).Replace("(", "\\(").Replace(")", "\\)");
            }
            if (string.IsNullOrEmpty(rarityList))
            {
                rarityList = string.Join("|", RarityUI.GetAll()).Replace("(", "\\(").Replace(")", "\\)");
            }

            // match a single line of a card-per-line decklist (ElreFen format)
            if (cplRex == null)
            {
                // A line is an optional quantity with an optional x, then the name (lazy, so
                // spaces before the set code are not part of it), an optional [setCode], an
                // optional parenthesised variant, condition and language separated by ', ', and
                // optional ' - $n.nn' and ' ($n.nn ea)' suffixes. For example '2x Foo [ABC]' gives
                // qty 2, name 'Foo' and setCode 'ABC'. Matching ignores case and must cover the
                // whole line.
                cplRex = new Regex(@"^((?<qty>\d+)[xX]? )?(?<name>.+?)\s*( \[(?<setCode>[^\s]*)\])?(?<details> \((?<variant>" + variantList + @")?(, )?(?<condition>" + conditionList + @")?(, )?(?<language>" + languageList + @")?\))?(?<price> \- \$\d+\.\d\d)?(?<priceEach> \(\$\d+\.\d\d ea\))?$",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }
        }



        private static async Task<ImportedList> ImportListCSV(string cardList, IList<CategoryEntryOptions> entryOptions)
        {
            ImportedList retVal = new ImportedList();

            StringReader stringReader = new StringReader(cardList);

            // DetectDelimiter lets the reader pick the separator from the text instead of assuming
            // a comma; InvariantCulture keeps number parsing independent of the user's locale.
            var csvReaderConfig = new CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
            {
                DetectDelimiter = true,
            };

            CsvReader csv = new CsvReader(stringReader, csvReaderConfig);

            // The first record is the header; empty text leaves IsValid false and yields an empty
            // list.
            bool IsValid = csv.Read();
            if (IsValid)
            {
                IsValid = csv.ReadHeader();
                string firstField = "";
                if (IsValid && csv.TryGetField(0, out firstField))
                {
                    // the CSV reader seems to be too lenient.  It will accept a one-column CPL file, for example.
                    // so, let's look at the first column, and make sure it's one of our known column names
                    IsValid = falconCSVColumnNames.Contains(firstField);
                }
                // The header test is a substring search in the pipe-joined name list, so a first
                // column such as 'Quantity' or 'Set Code' passes, and so does any fragment of a
                // name. When the header fails, one error item is added and no rows are read.
                if (!IsValid)
                {
                    ImportedItem readError = new ImportedItem();
                    readError.Error = "Unable to read CSV header.  Invalid first column: '" + firstField + "'";
                    retVal.Items.Add(readError);
                }
                // The header is the current record until the next Read.
                IsValid = IsValid && csv.Read();
            }
            while (IsValid)
            {
                ImportedItem item = new ImportedItem();

                // TryGetField sets qty to 0 when the Quantity column is missing or not an integer,
                // so the default of 1 is put back then.
                int qty = 1;
                int sku = 0;
                int productId = 0;
                string name = "";
                string setCode = "";
                string setName = "";
                string variant = "";
                string condition = "";
                string language = "";
                string simpleName = "";

                if (!csv.TryGetField<int>("Quantity", out qty))
                {
                    qty = 1;
                }

                // A SKU column is taken as a product-condition id and wins over every other
                // column. After it the lookup order is Product ID, then Name, then Simple Name,
                // and Set and Set Code only narrow the name lookups.
                if (csv.TryGetField<int>("SKU", out sku))
                {
                    // Try to match by SKU
                    CardAsset csvCard = await CardAssetBuilder.LoadFromProductCondition(sku, qty);
                    // A SKU match gives one candidate with the default Confidence; no entry
                    // options apply.
                    if (csvCard != null)
                    {
                        ImportedItemCandidate newCandidate = new ImportedItemCandidate();
                        newCandidate.PrintingId = csvCard.PrintingId;
                        newCandidate.ProductConditionId = csvCard.ProductConditionId;
                        newCandidate.Quantity = qty;
                        item.Candidates.Add(newCandidate);
                    }
                    else
                    {
                        item.Error = string.Format("Unable to find SKU {0}", sku);
                    }
                }
                else
                {
                    // Try to match by product ID
                    List<ProductByName> prodList = new List<ProductByName>();

                    // These are read before the branch so that both name lookups can narrow by
                    // set; when both are present, the set name wins inside the lookup.
                    csv.TryGetField<string>("Set", out setName);
                    csv.TryGetField<string>("Set Code", out setCode);

                    if (csv.TryGetField<int>("Product ID", out productId))
                    {
                        // load the product for these constraints
                        prodList = await GetProductsByProductId(productId);
                        if (prodList.Count == 0)
                        {
                            item.Error = string.Format("Unable to find product with ID {0}", productId);
                        }
                    }
                    else if (csv.TryGetField<string>("Name", out name))
                    {
                        // load the product for these constraints
                        prodList = await GetProductsByMelrorenName(name, setCode, setName);
                        if (prodList.Count == 0)
                        {
                            item.Error = "Unable to find product with name '" + name + "'";
                        }
                    }
                    else if (csv.TryGetField<string>("Simple Name", out simpleName))
                    {
                        // load the product for these constraints
                        prodList = await GetProductsByGenericName(simpleName, setCode, setName);
                        if (prodList.Count == 0)
                        {
                            item.Error = "Unable to find product with simple name '" + simpleName + "'";
                        }
                    }
                    else
                    {
                        item.Error = "Unable to find product: no SKU, Product ID, Name or Simple Name";
                    }

                    // go through each possible product, applying entry options for each one
                    foreach (ProductByName prod in prodList)
                    {
                        // Defaults come from the caller's options for this product's category, or
                        // from the stored defaults when the caller gave none. A column value that
                        // names a known variant, condition or language overrides them, and an
                        // unrecognised one is ignored without an error.
                        CategoryEntryOptions options = GetEntryOptionsForCategory(prod.CategoryId, entryOptions);

                        int variantId = options.DefaultVariantId;
                        int conditionId = options.DefaultConditionId;
                        int languageId = options.DefaultLanguageId;

                        if (csv.TryGetField<string>("Printing", out variant))
                        {
                            ProductVariant v = VariantUI.GetFromString(variant, prod.CategoryId);
                            if (v != null)
                            {
                                variantId = v.Id;
                            }
                        }
                        if (csv.TryGetField<string>("Condition", out condition))
                        {
                            ProductCondition c = ConditionUI.GetFromString(condition);
                            if (c != null)
                            {
                                conditionId = c.Id;
                            }
                        }
                        if (csv.TryGetField<string>("Language", out language))
                        {
                            ProductLanguage l = LanguageUI.GetFromString(language);
                            if (l != null)
                            {
                                languageId = l.Id;
                            }
                        }


                        // load the card asset for this printing ID
                        CardAsset card = await CardAssetBuilder.LoadFromPrinting(prod.PrintingId, variantId, conditionId, languageId);
                        if (card != null)
                        {
                            ImportedItemCandidate newCandidate = new ImportedItemCandidate();
                            newCandidate.PrintingId = prod.PrintingId;
                            newCandidate.ProductConditionId = card.ProductConditionId;
                            newCandidate.Quantity = qty;
                            // Lower category ids score higher: category 1 gives 9, category 3
                            // gives 7.
                            newCandidate.Confidence = 10 - card.CategoryId;  // Current hack - confidence that earlier categories are better.  eg, prefer mtg to magic coins

                            item.Candidates.Add(newCandidate);
                        }
                        else
                        {
                            // This overwrites any earlier message for the row, so an item can hold
                            // candidates from some products and the error from the last product
                            // that failed to load.
                            item.Error = string.Format("Unable to load any products with ID {0}, variant '{1}':{2}, condition '{3}':{4}, language '{5}':{6}", prod.PrintingId, variant, variantId, condition, conditionId, language, languageId);
                        }
                    }
                }

                // Every data row adds exactly one item, matched or not, and ImportList's score
                // counts these items.
                retVal.Items.Add(item);

                IsValid = csv.Read();
            }

            return retVal;
        }


        /// <summary>
        /// Blank and whitespace-only lines are skipped; every other line adds exactly one item.
        /// </summary>
        private static async Task<ImportedList> ImportListCPL(string[] lines, IList<CategoryEntryOptions> entryOptions)
        {
            ImportedList retVal = new ImportedList();

            // go through each line of the card list
            foreach (string line in lines)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    ImportedItem item = await GetLineCPLMelrorenExporter(line, entryOptions);

                    // add the item to the list of imported items
                    retVal.Items.Add(item);
                }
            }

            return retVal;
        }


        // use unified regexes to match single lines of card lists
        private static async Task<ImportedItem> GetLineCPLMelrorenExporter(string line, IList<CategoryEntryOptions> entryOptions)
        {
            ImportedItem item = new ImportedItem();

            // Ignore "TOTAL" lines
            if (!line.StartsWith("TOTAL: ", StringComparison.OrdinalIgnoreCase))
            {
                line = line.Trim();

                var match = cplRex.Match(line);
                if (!match.Success)
                {
                    item.Error = "Unable to match";
                    item.SourceLine = line;
                }
                else
                {
                    Group qtyGroup = match.Groups["qty"];
                    Group nameGroup = match.Groups["name"];
                    Group setCodeGroup = match.Groups["setCode"];
                    Group matchVariant = match.Groups["variant"];
                    Group matchCondition = match.Groups["condition"];
                    Group matchLanguage = match.Groups["language"];

                    string name = nameGroup.Value;
                    string setCode = setCodeGroup.Success ? setCodeGroup.Value : "";
                    int qty = 1;
                    if (qtyGroup.Success)
                    {
                        // A value too large for int makes TryParse fail and sets qty to 0, not 1.
                        int.TryParse(qtyGroup.Value, out qty);
                    }

                    // Lookups run from strictest to loosest: exact MELROREN name, then MELROREN name or card
                    // name with an exact set code, then the same names with the set code matched
                    // against set code or set symbol.
                    List<ProductByName> productsByName = await GetProductsByMelrorenName(name, setCode);
                    if (productsByName.Count == 0)
                    {
                        productsByName = await GetProductsByGenericName(name, setCode);
                    }
                    if (productsByName.Count == 0)
                    {
                        // The last pass compares with LIKE, so under SQLite the set code matches
                        // regardless of ASCII case and may match the set symbol instead of the
                        // code.
                        productsByName = await GetProductsByGenericName(name, setCode, "", true);
                    }

                    if (productsByName.Count == 0)
                    {
                        item.Error = "Unable to locate a product named exactly '" + name + "'"
                            + (string.IsNullOrWhiteSpace(setCode) ? "." : " in set '" + setCode + "'.  Wrong code or card name?");
                        item.SourceLine = line;
                    }

                    foreach (ProductByName productByName in productsByName)
                    {
                        // Default and override rules are the same as in the CSV path.
                        CategoryEntryOptions options = GetEntryOptionsForCategory(productByName.CategoryId, entryOptions);

                        // this might be a generic product of some sort (token, etc.)
                        // build some options customized to the product we matched against
                        int variantId = options.DefaultVariantId;
                        int conditionId = options.DefaultConditionId;
                        int languageId = options.DefaultLanguageId;

                        if (matchVariant.Success)
                        {
                            ProductVariant v = VariantUI.GetFromString(matchVariant.Value, productByName.CategoryId);
                            if (v != null)
                            {
                                variantId = v.Id;
                            }
                        }
                        if (matchCondition.Success)
                        {
                            ProductCondition c = ConditionUI.GetFromString(matchCondition.Value);
                            if (c != null)
                            {
                                conditionId = c.Id;
                            }
                        }
                        if (matchLanguage.Success)
                        {
                            ProductLanguage l = LanguageUI.GetFromString(matchLanguage.Value);
                            if (l != null)
                            {
                                languageId = l.Id;
                            }
                        }

                        CardAsset card = await CardAssetBuilder.LoadFromPrinting(productByName.PrintingId, variantId, conditionId, languageId);
                        // Unlike the CSV path, a product whose CardAsset fails to load adds no
                        // error, so an item can end with neither candidates nor an error.
                        if (card != null)
                        {
                            ImportedItemCandidate newCandidate = new ImportedItemCandidate();
                            newCandidate.PrintingId = productByName.PrintingId;
                            newCandidate.ProductConditionId = card.ProductConditionId;
                            newCandidate.Quantity = qty;
                            newCandidate.Confidence = 10 - card.CategoryId;  // Current hack - confidence that earlier categories are better.  eg, prefer mtg to magic coins

                            item.Candidates.Add(newCandidate);
                        }
                    }
                }
            }

            return item;
        }


        /// <summary>
        /// Takes the first caller option whose CategoryId matches and otherwise falls back to the
        /// stored defaults for that category; a null entryOptions makes FirstOrDefault throw.
        /// </summary>
        private static CategoryEntryOptions GetEntryOptionsForCategory(int categoryId, IList<CategoryEntryOptions> entryOptions)
        {
            CategoryEntryOptions retVal = entryOptions.FirstOrDefault(options => options.CategoryId == categoryId);
            if (retVal == null)
            {
                retVal = CategoryEntryOptionsHelper.LoadFromDefault(categoryId);
            }

            return retVal;
        }


        /// <summary>
        /// Matches the MelrorenName column exactly, narrowed by set name if one is given, else by
        /// set code, else not at all. Values are passed as ? parameters rather than spliced into
        /// the SQL. With no open database or a blank name it returns an empty list without
        /// querying, and it never returns more than 100 rows.
        /// </summary>
        private static async Task<List<ProductByName>> GetProductsByMelrorenName(string productName, string setCode = "", string setName = "")
        {
            List<ProductByName> retVal = new List<ProductByName>();
            if (DB.SQLdb != null && !string.IsNullOrWhiteSpace(productName))
            {
                string query = "select\n"
                    + "                CardPrinting.Id as PrintingId,\n"
                    + "                CardPrinting.MelrorenName as MelrorenName,\n"
                    + "                MetaCard.Name as MetaName,\n"
                    + "                CardSet.CategoryId as CategoryId\n"
                    + "                from CardPrinting\n"
                    + "                inner join MetaCard on CardPrinting.MetaCardId = MetaCard.Id\n"
                    + "                inner join CardSet on CardPrinting.SetId = CardSet.Id\n"
                    + "                where (CardPrinting.MelrorenName = ?)";

                if (!string.IsNullOrWhiteSpace(setName))
                {
                    query += " and CardSet.Name = ?";
                    query += " limit 100";
                    retVal = await DB.SQLdb.QueryAsync<ProductByName>(query, productName, setName);
                }
                else if (!string.IsNullOrWhiteSpace(setCode))
                {
                    query += " and CardSet.Code = ?";
                    query += " limit 100";
                    retVal = await DB.SQLdb.QueryAsync<ProductByName>(query, productName, setCode);
                }
                else
                {
                    query += " limit 100";
                    retVal = await DB.SQLdb.QueryAsync<ProductByName>(query, productName);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Matches either the MELROREN name or the card name. With searchSetSymbol, the code is used as
        /// a LIKE pattern against both set code and set symbol, so any % or _ it contains acts as a
        /// wildcard.
        /// </summary>
        private static async Task<List<ProductByName>> GetProductsByGenericName(string productName, string setCode, string setName = "", bool searchSetSymbol = false)
        {
            // Same shape as GetProductsByMelrorenName, but the name may equal either MelrorenName
            // or the card's MetaCard name, so productName fills both placeholders.
            List<ProductByName> retVal = new List<ProductByName>();
            if (DB.SQLdb != null && !string.IsNullOrWhiteSpace(productName))
            {
                string query = "select\n"
                    + "                CardPrinting.Id as PrintingId,\n"
                    + "                CardPrinting.MelrorenName as MelrorenName,\n"
                    + "                MetaCard.Name as MetaName,\n"
                    + "                CardSet.CategoryId as CategoryId\n"
                    + "                from CardPrinting\n"
                    + "                inner join MetaCard on CardPrinting.MetaCardId = MetaCard.Id\n"
                    + "                inner join CardSet on CardPrinting.SetId = CardSet.Id\n"
                    + "                where (CardPrinting.MelrorenName = ? or MetaCard.Name = ?)";

                if (!string.IsNullOrWhiteSpace(setName))
                {
                    query += " and CardSet.Name = ?";
                    query += " limit 100";
                    retVal = await DB.SQLdb.QueryAsync<ProductByName>(query, productName, productName, setName);
                }
                else if (!string.IsNullOrWhiteSpace(setCode))
                {
                    // searchSetSymbol only takes effect when a set code is given and no set name
                    // is.
                    if (searchSetSymbol)
                    {
                        query += " and (CardSet.Code LIKE ? or CardSet.Symbol LIKE ?)";
                        query += " limit 100";
                        retVal = await DB.SQLdb.QueryAsync<ProductByName>(query, productName, productName, setCode, setCode);
                    }
                    else
                    {
                        query += " and CardSet.Code = ?";
                        query += " limit 100";
                        retVal = await DB.SQLdb.QueryAsync<ProductByName>(query, productName, productName, setCode);
                    }
                }
                else
                {
                    query += " limit 100";
                    retVal = await DB.SQLdb.QueryAsync<ProductByName>(query, productName, productName);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Load a matching product by ElreFen product ID, (useful for imported decklists)
        /// </summary>
        /// <param name="productId">ElreFen product identifier</param>
        /// <returns>Productmatching product by name</returns>
        private static async Task<List<ProductByName>> GetProductsByProductId(int productId)
        {
            // The id is compared with CardPrinting.Id, so a CSV Product ID is treated as a
            // printing id. There is no name check, and an empty list comes back when no database
            // is open.
            List<ProductByName> retVal = new List<ProductByName>();
            if (DB.SQLdb != null)
            {
                string query = "select\n"
                    + "                CardPrinting.Id as PrintingId,\n"
                    + "                CardPrinting.MelrorenName as MelrorenName,\n"
                    + "                MetaCard.Name as MetaName,\n"
                    + "                CardSet.CategoryId as CategoryId\n"
                    + "                from CardPrinting\n"
                    + "                inner join MetaCard on CardPrinting.MetaCardId = MetaCard.Id\n"
                    + "                inner join CardSet on CardPrinting.SetId = CardSet.Id\n"
                    + "                where (CardPrinting.Id = ?)\n"
                    + "                limit 100";

                retVal = await DB.SQLdb.QueryAsync<ProductByName>(query, productId);
            }

            return retVal;
        }

    }

    /// <summary>
    /// Row shape for the lookup queries; sqlite-net fills each property from the column alias of
    /// the same name.
    /// </summary>
    public class ProductByName
    {
        public int PrintingId { get; set; }
        public string MelrorenName { get; set; }
        public string MetaName { get; set; }
        public int CategoryId { get; set; }
    }
}
