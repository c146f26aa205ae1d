/*
 * Builds typed LINQ filter and sort expressions over one shared parameter of type T. BodyFilter is
 * composed against _paramExp, GetExpression wraps it into a predicate, and GetSortExpression
 * yields a property selector.
 */
using System;
using System.Linq.Expressions;
using SeltaVo.Service;

namespace SeltaVo.ViewModel
{
    public abstract class GenericFilters<T>
    {
        protected ParameterExpression _paramExp;
        protected Expression _bodyFilter;

        public GenericFilters()
        {
            _paramExp = Expression.Parameter(typeof(T));
            _bodyFilter = null;
        }

        public bool HasFilter
        {
            get
            {
                return _bodyFilter != null;
            }
        }

        public Expression BodyFilter
        {
            get
            {
                return _bodyFilter;
            }
            set
            {
                _bodyFilter = value;
            }
        }

        /// <summary>
        /// Returns null when no filter is set. The body must be built on this instance's _paramExp,
        /// since that is the parameter the lambda binds.
        /// </summary>
        public Expression<Func<T, bool>> GetExpression()
        {
            if (_bodyFilter == null)
            {
                return null;
            }
            return Expression.Lambda<Func<T, bool>>(_bodyFilter, _paramExp);
        }

        /// <summary>
        /// If T has no property with the given name, Expression.Property throws; the error is
        /// logged and null is returned, as for an empty name. Boxing to object lets value-type
        /// properties fit Func&lt;T, object&gt;.
        /// </summary>
        public Expression<Func<T, object>> GetSortExpression(string fieldName)
        {
            Expression<Func<T, object>> sortExpression = null;
            try
            {
                if (!string.IsNullOrEmpty(fieldName))
                {
                    Expression property = Expression.Property(_paramExp, fieldName);
                    sortExpression = Expression.Lambda<Func<T, object>>(Expression.Convert(property, typeof(object)), _paramExp);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetSortExpression", ex);
            }
            return sortExpression;
        }
    }
}
