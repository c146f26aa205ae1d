
/*
 * Models a topic material record that links an email template to a product, material and topic by
 * their stored string values. Each property notifies through SetProperty, and the constructor
 * names the em_topic_material__v object.
 */
namespace SeltaVo.Model.EM
{
    public class MEMTopicMaterial : MEMObject
    {
        public enum ObjectType
        {
            product_material__v,
            topic_material__v,
        }

        public MEMTopicMaterial()
        {
            SObjName = "em_topic_material__v";
        }

        /// <summary>
        /// These backing fields start as null, not as empty strings.
        /// </summary>
        private string _email_template__v;
        public string email_template__v
        {
            get { return _email_template__v; }
            set
            {
                SetProperty(ref _email_template__v, value, "email_template__v");
            }
        }
        private string _product__v;
        public string product__v
        {
            get { return _product__v; }
            set
            {
                SetProperty(ref _product__v, value, "product__v");
            }
        }
        private string _material__v;
        public string material__v
        {
            get { return _material__v; }
            set
            {
                SetProperty(ref _material__v, value, "material__v");
            }
        }
        private string _topic__v;
        public string topic__v
        {
            get { return _topic__v; }
            set
            {
                SetProperty(ref _topic__v, value, "topic__v");
            }
        }
    }
}
