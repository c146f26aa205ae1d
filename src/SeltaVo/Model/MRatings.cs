/*
 * String constants shared by the ratings code. DETAIL_TOPIC and DETAIL_GROUP match product type
 * values in RatingsProduct, and DETAIL_GROUP_COLUMN names the product_metrics__v column that
 * ProductMetricConfig fills on insert.
 */
namespace SeltaVo.Model
{
    public class MRatings
    {
        public static string DETAIL_TOPIC_BOOL = "detail_topic__v";
        public static string DETAIL_GROUP_COLUMN = "detail_group__v";
        public static string DETAIL_TOPIC = "Detail Topic";
        public static string DETAIL_GROUP = "Detail Group";
    }
}
