-- Seed card catalog: the tables and columns the app's SQL reads (src/FalconDB, src/FalconUI).
-- CardPrinting.Id = API product id, ProductCondition.Id = API sku id,
-- CatalogVariant.Name = API subTypeName, PI63 = recognizer hash of the sample card picture.
create table DBVersion(Version integer not null, MinimumAppVersion integer not null);
insert into DBVersion values (20261201, 0);

create table CardGame(Id integer primary key, GameName text, ShortName text, GameAbbreviation text, GroupIconTemplate text);
insert into CardGame values
 (1, 'Arcane Clash', 'Arcane', 'AC', '%CardSet.Symbol%_%CatalogRarity.Symbol%.png'),
 (2, 'Shadow Duel', 'Shadow', 'SD', 'shadow.png'),
 (3, 'Pocket Critters', 'Critters', 'PC', '%CardSet.Symbol%.png');

create table CatalogCondition(Id integer primary key, Name text, ShortName text, ColorHex text);
insert into CatalogCondition values
 (1, 'Near Mint', 'NM', '#2E7D32'), (2, 'Lightly Played', 'LP', '#9E9D24'),
 (3, 'Moderately Played', 'MP', '#F9A825'), (4, 'Heavily Played', 'HP', '#EF6C00'),
 (5, 'Damaged', 'DMG', '#C62828');
create table CatalogCategoryCondition(ConditionId integer, CategoryId integer, DisplayOrder integer);
insert into CatalogCategoryCondition values
 (1,1,1),(2,1,2),(3,1,3),(4,1,4),(5,1,5),
 (1,2,1),(2,2,2),(3,2,3),(4,2,4),(5,2,5),
 (1,3,1),(2,3,2),(3,3,3),(4,3,4),(5,3,5);

create table CatalogLanguage(Id integer primary key, Name text, ShortName text);
insert into CatalogLanguage values (1, 'English', 'EN'), (2, 'Japanese', 'JP'), (3, 'German', 'DE');
create table CatalogCategoryLanguage(LanguageId integer, CategoryId integer, DisplayOrder integer);
insert into CatalogCategoryLanguage values
 (1,1,1),(2,1,2),(3,1,3), (1,2,1),(2,2,2), (1,3,1),(2,3,2);

create table CatalogVariant(Id integer primary key, Name text, ShortName text, IsFoil integer);
insert into CatalogVariant values
 (1, 'Normal', 'N', 0), (2, 'Foil', 'F', 1), (3, '1st Edition', '1st', 0), (4, 'Holofoil', 'H', 1);
create table CatalogCategoryVariant(VariantId integer, CategoryId integer, DisplayOrder integer);
insert into CatalogCategoryVariant values (1,1,1),(2,1,2), (1,2,1),(3,2,2), (1,3,1),(4,3,2);

create table CatalogRarity(Id integer primary key, Name text, ShortName text, Symbol text, IsFoil integer);
insert into CatalogRarity values
 (1, 'Common', 'C', 'c', 0), (2, 'Uncommon', 'U', 'u', 0), (3, 'Rare', 'R', 'r', 0),
 (4, 'Mythic Rare', 'M', 'm', 0), (5, 'Super Rare', 'SR', 'sr', 0), (6, 'Holo Rare', 'HR', 'hr', 1);

create table ExtendedDataUIField(CategoryId integer, DisplayOrder integer, DisplayType integer, Title text, Value text);
insert into ExtendedDataUIField values
 (1, 1, 0, 'Rarity', '%Rarity%'), (1, 2, 1, 'Card Text', '%Description%'),
 (2, 1, 0, 'Rarity', '%Rarity%'), (2, 2, 0, 'Attribute', '%Attribute%'), (2, 3, 1, 'Card Text', '%Description%'),
 (3, 1, 0, 'Rarity', '%Rarity%'), (3, 2, 3, 'Card Text', '%Description%');

create table CardSet(Id integer primary key, CategoryId integer, Name text, Code text, Symbol text);
insert into CardSet values
 (101, 1, 'Dawn of Embers', 'DOE', 'doe'), (102, 1, 'Tides of Frost', 'TOF', 'tof'),
 (201, 2, 'Legend of the Abyss', 'LOA', 'loa'), (202, 2, 'Rise of Titans', 'ROT', 'rot'),
 (301, 3, 'Base Grove', 'BGV', 'bgv'), (302, 3, 'Storm Valley', 'STV', 'stv');

create table MetaCard(Id integer primary key, Name text);
insert into MetaCard values
 (1, 'Ember Drake'), (2, 'Frost Warden'), (3, 'Abyss Knight'), (4, 'Titan Golem'), (5, 'Sparkmouse'), (6, 'Leaf Sprite');

create table CardPrinting(Id integer primary key, MetaCardId integer, SetId integer, MelrorenName text,
 CollectorNumber text, MultiverseId integer, SimilarPrintingGroupId integer, Rarity integer,
 PI63 integer not null default 0, PO63 integer not null default 0);
insert into CardPrinting values
 (1001, 1, 101, 'Ember Drake', '12', 40112, 1, 3, 8952627260821856752, 0),
 (1002, 2, 102, 'Frost Warden', '7', 40207, 2, 2, 9223371968135299072, 0),
 (1003, 3, 201, 'Abyss Knight', 'LOA-001', 0, 3, 5, 8555070488576, 0),
 (1004, 4, 202, 'Titan Golem', 'ROT-042', 0, 4, 1, 544688225398847736, 0),
 (1005, 5, 301, 'Sparkmouse', '25/102', 0, 5, 6, 1010807969918251064, 0),
 (1006, 6, 302, 'Leaf Sprite', '61/98', 0, 6, 1, 8954319415671808, 0),
 (1007, 1, 102, 'Ember Drake', '88', 40288, 1, 4, 0, 0),
 (1008, 5, 302, 'Sparkmouse', '12/98', 0, 5, 1, 0, 0);

-- Id is not the rowid alias: rowids run 1.. as the random card pick expects.
create table ProductCondition(Id integer not null unique, ProductId integer, Language integer, Condition integer, Variant integer);
insert into ProductCondition values
 (5001, 1001, 1, 1, 1), (5002, 1001, 1, 2, 1), (5003, 1001, 1, 1, 2), (5004, 1001, 2, 1, 1),
 (5005, 1002, 1, 1, 1), (5006, 1002, 1, 2, 1),
 (5007, 1003, 1, 1, 1), (5008, 1003, 1, 1, 3), (5009, 1003, 1, 3, 1),
 (5010, 1004, 1, 1, 1), (5011, 1004, 2, 1, 1),
 (5012, 1005, 1, 1, 1), (5013, 1005, 1, 1, 4), (5014, 1005, 1, 2, 1),
 (5015, 1006, 1, 1, 1),
 (5016, 1007, 1, 1, 1), (5017, 1007, 1, 1, 2),
 (5018, 1008, 1, 1, 1);
