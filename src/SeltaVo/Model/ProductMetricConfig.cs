/*
 * Binds one metric of one product for one account to the local SQLite table product_metrics__v.
 * Metrics is a cached row of values: index 0 holds the record id, empty when no row exists yet,
 * and Metric.Index is this metric's position. setValue updates the existing row or inserts a new
 * one, then writes the value into Metrics at Metric.Index. New rows are registered with
 * RepoSync.addObject. Updates to ids shorter than 20 characters first record the prior value
 * through RepoSync.saveOriginalValue.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Model
{
    public class ProductMetricConfig
    {
        private readonly IMetadataProvider _metadataProvider =
            ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public MetricConfiguration Metric { get; set; }
        public string AccountId { get; set; }
        public RatingsProduct Product { get; set; }
        public List<string> Metrics { get; set; }
        public Microsoft.UI.Xaml.Controls.TextBlock CurrencyIsoCodeDisplayText { get; set; }

        /// <summary>
        /// Set Product Metric new value
        /// </summary>
        public void setValue(string value)
        {
            var database = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
            var conn = (SQLite.SQLiteConnection)database.SqliteConn;
            // Checked once and used only by the insert path, where it decides whether the detail
            // group column and its value are added.
            var hasDetailGroupColumn = _metadataProvider.DoesFieldExist( "product_metrics__v", MRatings.DETAIL_GROUP_COLUMN );
            var insert = conn.CreateCommand();
            // A non-empty id means the row exists, so it is updated; otherwise a new row is
            // inserted.
            if (Metrics[0].Length > 0)
            {
                if (Metrics[0].Length < 20)
                {
                    // Passes the cached value at Metric.Index as the original value; this runs
                    // before the cache is overwritten at the end. An id of exactly 20 characters
                    // skips this call and, below, matches on id only.
                    SeltaVo.Repository.RepoSync.saveOriginalValue(Metrics[0], Metric.Name, "product_metrics__v", Metrics[Metric.Index], value);
                }
                // The metric name goes into the SQL text as a column name, while the value is
                // bound as a parameter. A null value is stored as an empty string.
                insert.CommandText = "Update product_metrics__v set " + Metric.Name + "=?";
                insert.Bind(value ?? string.Empty);
                if (!string.IsNullOrEmpty(Product.CurrencyIsoCode))
                {
                    insert.CommandText = insert.CommandText + ", CurrencyIsoCode = ?";
                    insert.Bind(Product.CurrencyIsoCode);
                }
                // Ids longer than 20 characters match either id or mobile_id__v when that column
                // exists. New rows store the same value in both, so either column finds them.
                if (!string.IsNullOrEmpty(Metrics[0]) && Metrics[0].Length > 20 && _metadataProvider.DoesFieldExist("product_metrics__v", "mobile_id__v"))
                {
                    insert.CommandText += " where id = ? or mobile_id__v = ?";
                    insert.Bind(Metrics[0]);
                    insert.Bind(Metrics[0]);
                }
                else
                {
                    insert.CommandText = insert.CommandText + " where id = ?";
                    insert.Bind(Metrics[0]);
                }

                try
                {
                    insert.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    // The row was not written, so the cached value keeps what is stored.
                    return;
                }
            }
            else
            {
                // The new mobile id serves as both id and mobile_id__v.
                var newId = SObject.GetNewMobileID();
                var newName = "newM-";
                var val = Database.DatabaseNewNameHelpers.getNextCounterValue();
                // Zero-pads the counter to nine digits. Example: a counter value "42" adds seven
                // zeros, giving "newM-000000042". A value with nine or more digits gets no
                // padding.
                for (var i = val.Length; i < 9; i++)
                {
                    newName += "0";
                }

                newName += val;
                // Stored before the insert so the next call takes the update path; the catch below
                // clears it again if the insert fails.
                Metrics[0] = newId;
                insert.CommandText = "Insert into product_metrics__v (id,IsNew_vod,Name,mobile_id__v,account__v,products__v," + Metric.Name;
                if (!string.IsNullOrEmpty(Product.CurrencyIsoCode))
                {
                    insert.CommandText += ",CurrencyIsoCode";
                }
                if( hasDetailGroupColumn )
                    insert.CommandText = insert.CommandText + "," + MRatings.DETAIL_GROUP_COLUMN;
                insert.CommandText += ") values (";
                // IsNew_vod gets the literal 'new'. The six placeholders are bound in the same
                // order as their columns: id, name, mobile id, account, product, value.
                insert.CommandText += "?,'new',?,?,?,?,?";
                insert.Bind(newId);
                insert.Bind(newName);
                insert.Bind(newId);
                insert.Bind(AccountId ?? string.Empty);
                insert.Bind(Product.Id ?? string.Empty);
                insert.Bind(value ?? string.Empty);
                // The optional placeholders are appended in the same order as their column names,
                // currency first and then detail group, so each bound value lines up with its
                // column.
                if (!string.IsNullOrEmpty(Product.CurrencyIsoCode))
                {
                    insert.CommandText = insert.CommandText + ",?";
                    insert.Bind(Product.CurrencyIsoCode);
                }
                if( hasDetailGroupColumn )
                {
                    insert.CommandText = insert.CommandText + ",?";
                    insert.Bind(Metric.DetailGroup ?? string.Empty);
                }
                insert.CommandText += ")";

                try
                {
                    insert.ExecuteNonQuery();
                    // Registered only after the insert succeeds, since an exception skips this
                    // call.
                    SeltaVo.Repository.RepoSync.addObject(newId, "product_metrics__v");
                }
                catch (Exception)
                {
                    // The row was not written, so the next edit inserts it again.
                    Metrics[0] = string.Empty;
                }
            }
            // Reached after a successful update, and after an insert whether or not it succeeded,
            // so the cached row then shows the new value.
            Metrics[Metric.Index] = value;
        }
    }
}
