/*
 * Holds one profiling attribute as string and integer fields, each kept in a backing field and
 * assigned through the inherited SetProperty, plus two computed read-only properties. Object
 * rewrites the stored object name and IsReadOnly tests the type field; neither caches a result, so
 * both follow the current field values on every read.
 */
using System;
using SeltaVo.ViewModel;

namespace SeltaVo.Model.AccountProfiling
{
    /// <summary>
    /// Profiling attribute record; the field values come from the profiling_attribute__v object.
    /// </summary>
    public class MProfilingAttribute : SObject
    {
        #region Private Variables
        private string _color__v;
        private string _type__v;
        private string _detail_group__v;
        private string _field__v;
        private string _link__sys;
        private string _object__v;
        private string _product__v;
        /// <summary>
        /// The sequence stays 0 until a value is set, so an unset sequence cannot be told apart
        /// from an explicit zero.
        /// </summary>
        private int _sequence__v;
        #endregion Private Variables

        #region Constructor
        /// <summary>
        /// The object name is fixed when the instance is built, so every instance carries the same
        /// name, even one created with no data.
        /// </summary>
        public MProfilingAttribute()
        {
            this.SObjName = "profiling_attribute__v";
        }
        #endregion Constructor

        #region Public Properties
        public String color__v
        {
            get => _color__v;
            set => this.SetProperty(ref _color__v, value, nameof(color__v));
        }
        public String type__v
        {
            get => _type__v;
            set => this.SetProperty(ref _type__v, value, nameof(type__v));
        }
        public String detail_group__v
        {
            get => _detail_group__v;
            set => this.SetProperty(ref _detail_group__v, value, nameof(detail_group__v));
        }
        public String field__v
        {
            get => _field__v;
            set => this.SetProperty(ref _field__v, value, nameof(field__v));
        }
        public String link__sys
        {
            get => _link__sys;
            set => this.SetProperty(ref _link__sys, value, nameof(link__sys));
        }
        public String object__v
        {
            get => _object__v;
            set => this.SetProperty(ref _object__v, value, nameof(object__v));
        }
        public String product__v
        {
            get => _product__v;
            set => this.SetProperty(ref _product__v, value, nameof(product__v));
        }
        public int sequence__v
        {
            get => _sequence__v;
            set => this.SetProperty(ref _sequence__v, value, nameof(sequence__v));
        }

        /// <summary>
        /// For example, an object__v of "primary_address__v" reads as "address__v"; Replace acts on
        /// every occurrence, so a longer name that contains that text is rewritten as well.
        /// </summary>
        public string Object
        {
            // The primary address object is addressed by its plain address name here; throws
            // NullReferenceException when object__v is null.
            get => object__v.Replace("primary_address__v", "address__v");
        }

        public bool IsReadOnly
        {
            // Any type other than exactly read_only__v, including null, is editable.
            get => type__v == "read_only__v";
        }
        #endregion Public Properties
    }
}
