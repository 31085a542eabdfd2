// Stands in for the catalog host: builds {Version}.sqlite from catalog.sql, and newer versions on
// request, and looks cards up in the latest one for the API and the pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;

namespace Server
{
    public sealed partial class Host
    {
        class Product
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int CategoryId { get; set; }
            public int SetId { get; set; }
            public string SetName { get; set; }
            public string GameName { get; set; }
        }

        class Sku
        {
            public int Id { get; set; }
            public int ProductId { get; set; }
            public int Language { get; set; }
            public int Condition { get; set; }
            public int Variant { get; set; }
            public string Label { get; set; }
        }

        class Meta
        {
            public int Version { get; set; }
            public int MinimumAppVersion { get; set; }
        }

        const string ProductSelect = "select CardPrinting.Id as Id, CardPrinting.MelrorenName as Name, CardSet.CategoryId as CategoryId, " +
            "CardSet.Id as SetId, CardSet.Name as SetName, CardGame.GameName as GameName from CardPrinting " +
            "inner join CardSet on CardPrinting.SetId = CardSet.Id inner join CardGame on CardSet.CategoryId = CardGame.Id ";

        const string SkuSelect = "select PC.Id as Id, PC.ProductId as ProductId, PC.Language as Language, PC.Condition as Condition, " +
            "PC.Variant as Variant, CV.Name || ', ' || CC.Name || ', ' || CL.Name as Label from ProductCondition PC " +
            "inner join CatalogVariant CV on CV.Id = PC.Variant inner join CatalogCondition CC on CC.Id = PC.Condition " +
            "inner join CatalogLanguage CL on CL.Id = PC.Language ";

        readonly string catalogSql;
        SQLiteConnection db;
        int version, minimumAppVersion;

        /// <summary>The version latest.json announces.</summary>
        public int Version { get { lock (gate) return version; } }

        /// <summary>
        /// Builds the next version (latest + 1) from catalog.sql, then runs extraSql on it, and
        /// announces it in latest.json. Returns the new version.
        /// </summary>
        public int Publish(string extraSql = null)
        {
            lock (gate)
            {
                BuildCatalog(version + 1, extraSql);
                SaveState();
                return version;
            }
        }

        int BuildCatalog(int? newVersion, string extraSql)
        {
            string tmp = Path.Combine(dataDir, "build.tmp");
            File.Delete(tmp);
            var c = new SQLiteConnection(tmp);
            Exec(c, catalogSql);
            if (newVersion != null) c.Execute("update DBVersion set Version = ?", newVersion.Value);
            if (extraSql != null) Exec(c, extraSql);
            var meta = c.Query<Meta>("select Version as Version, MinimumAppVersion as MinimumAppVersion from DBVersion").First();
            c.Close();
            string file = Path.Combine(dataDir, meta.Version + ".sqlite");
            db?.Close();
            File.Move(tmp, file, true);
            return OpenCatalog(file);
        }

        int OpenCatalog(string file)
        {
            db = new SQLiteConnection(file, SQLiteOpenFlags.ReadOnly);
            var meta = db.Query<Meta>("select Version as Version, MinimumAppVersion as MinimumAppVersion from DBVersion").First();
            version = meta.Version;
            minimumAppVersion = meta.MinimumAppVersion;
            return version;
        }

        static void Exec(SQLiteConnection c, string sql)
        {
            if (SQLitePCL.raw.sqlite3_exec(c.Handle, sql) != SQLitePCL.raw.SQLITE_OK)
                throw new InvalidOperationException("catalog SQL: " + SQLitePCL.raw.sqlite3_errmsg(c.Handle).utf8_to_string());
        }

        Product FindProduct(int id) => db.Query<Product>(ProductSelect + "where CardPrinting.Id = ?", id).FirstOrDefault();

        List<Product> Products(string nameLike = "%") =>
            db.Query<Product>(ProductSelect + "where CardPrinting.MelrorenName like ? order by CardSet.CategoryId, CardPrinting.Id", nameLike);

        List<Sku> SkusOf(int productId) => db.Query<Sku>(SkuSelect + "where PC.ProductId = ? order by PC.Id", productId);

        Sku FindSku(long id) => db.Query<Sku>(SkuSelect + "where PC.Id = ?", id).FirstOrDefault();
    }
}
