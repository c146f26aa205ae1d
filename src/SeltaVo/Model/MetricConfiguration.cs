using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Model
{
    /// <summary>
    /// Settings for one rating metric: color thresholds, display order and the record types it
    /// applies to.
    /// </summary>
    public class MetricConfiguration
    {
        private string id;
        private string name;
        private double? redToYellow;
        private double? yellowToGreen;
        private int displayOrder;
        private string type;
        private string label;
        private int index;
        private string helpText;
        private readonly IMetadataProvider _metadataProvider =
            ServiceLocator.Current.GetInstance<IMetadataProvider>();
        List<string> appliesTo = new List<string>();

        /// <summary>
        /// By default this constructor sets up a territory/common metric 
        /// with no detail topic or detail group booleans.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="ry"></param>
        /// <param name="yg"></param>
        /// <param name="displayOrder"></param>
        /// <param name="applies"></param>
        /// <param name="type"></param>
        public MetricConfiguration(string id, string name, double? ry, double? yg, int displayOrder, string applies, string type)
        {
            this.id = id;
            this.name = name;
            this.redToYellow = ry;
            this.yellowToGreen = yg;
            this.displayOrder = displayOrder;
            this.type = type;
            // Tokens are kept as given; spaces are not trimmed, so "A; B" stores " B".
            string[] tokens = applies.Split(';');

            foreach (String token in tokens)
            {
                appliesTo.Add(token);
            }

            // Label and help text come from product_metrics__v metadata; if neither name nor
            // name__c is found they stay null.
            var field = _metadataProvider.GetFieldDefn("product_metrics__v", name, true);

            // Fall back to the field name with the __c suffix
            if (field == null)
            {
                field = _metadataProvider.GetFieldDefn("product_metrics__v", name + "__c", true);
                if (field != null)
                {
                    // Name is changed to the suffixed form so later SQL and field lookups use the
                    // column that exists.
                    Name = name + "__c";
                }
            }

            if (field != null)
            {

                this.label = field.Label;
                this.helpText = field.HelpContent;
            }
        }

        /// <summary>
        /// This constructor sets up any metric with detail topic or detail group bits.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="ry"></param>
        /// <param name="yg"></param>
        /// <param name="displayOrder"></param>
        /// <param name="applies"></param>
        /// <param name="type"></param>
        /// <param name="isDetailTopic"></param>
        /// <param name="detailGroup"></param>
        public MetricConfiguration(string id, string name, double? ry, double? yg, int displayOrder, string applies, string type, bool isDetailTopic, string detailGroup)
        {
            this.id = id;
            this.name = name;
            this.redToYellow = ry;
            this.yellowToGreen = yg;
            this.displayOrder = displayOrder;
            this.type = type;
            string[] tokens = applies.Split(';');

            foreach (String token in tokens)
            {
                appliesTo.Add(token);
            }

            var field = _metadataProvider.GetFieldDefn("product_metrics__v", name, true);

            // Fall back to the field name with the __c suffix
            if (field == null)
            {
                field = _metadataProvider.GetFieldDefn("product_metrics__v", name + "__c", true);
                if (field != null)
                {
                    Name = name + "__c";
                }
            }

            if (field != null)
            {

                this.label = field.Label;
                this.helpText = field.HelpContent;
            }

            this.isDetailTopic = isDetailTopic;
            this.detailGroup = detailGroup;
        }

        private bool isDetailTopic;
        private string detailGroup;

        public bool IsDetailTopic
        {
            get { return isDetailTopic; }
        }

        public string DetailGroup
        {
            get { return detailGroup; }
        }

        public string Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string HelpText
        {
            get { return helpText; }
            set { helpText = value; }
        }

        /// <summary>
        /// A missing threshold reads as 0, so callers cannot tell an unset threshold from a real
        /// zero.
        /// </summary>
        public double RedToYellow
        {
            get { return redToYellow == null ? 0 : (double)redToYellow; }
        }

        public double YellowToGreen
        {
            get { return yellowToGreen == null ? 0 : (double)yellowToGreen; }
        }

        public int DisplayOrder
        {
            get { return displayOrder; }
        }

        public string MetricType
        {
            get { return type; }
        }

        public List<string> AppliesTo
        {
            get { return appliesTo; }
        }

        /// <summary>
        ///  To check whether this metric applies to certain record type
        /// </summary>
        /// <param name="recordType"></param>
        /// <returns></returns>
        public bool doesApplyTo(string recordType)
        {
            if (appliesTo.Contains(recordType))
            {
                return true;
            }

            if (appliesTo.Contains("All"))
            {
                return true;
            }

            return false;
        }

        public string Label
        {
            get { return label; }
        }

        /// <summary>
        /// Position of the metric's value; it differs from the Display Order,
        /// which need not begin at 0.
        /// </summary>
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

    }
}
