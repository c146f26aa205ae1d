// [NotNullColumn] marks a column that must hold a value: it is sqlite-net's own [NotNull] under
// the name the models use, so CreateTable gives the column NOT NULL and an insert or update that
// leaves it null fails. (sqlite-net recognises only its exact NotNullAttribute type, so a derived
// attribute would be ignored.)
global using NotNullColumnAttribute = SQLite.NotNullAttribute;
