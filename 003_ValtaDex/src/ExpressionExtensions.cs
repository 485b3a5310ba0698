using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace ValtaDex
{
    /// <summary>
    /// An helper module which contains utility extension methods to alter linq's expressions or types.
    /// </summary>
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Accepts only a lambda reading an instance property and returns its name; () =&gt;
        /// this.Title gives "Title".
        /// </summary>
        public static string ExtractPropertyName<T>(this Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            var memberExpression = propertyExpression.Body as MemberExpression;

            if (memberExpression == null)
            {
                throw new ArgumentException("The expression is not a member access expression.", "propertyExpression");
            }

            var property = memberExpression.Member as PropertyInfo;

            if (property == null)
            {
                throw new ArgumentException("The member access expression does not access a property.", "propertyExpression");
            }

            // Passing true includes non-public getters, so properties with private getters are
            // accepted.
            var getMethod = property.GetGetMethod(true);

            // Static properties are rejected because change notifications belong to an instance.
            if (getMethod.IsStatic)
            {
                throw new ArgumentException("The referenced property is a static property.", "propertyExpression");
            }

            return memberExpression.Member.Name;
        }
        /// <summary>
        /// Extension method to execute an action upon each element in an enumerable type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumerable"></param>
        /// <param name="action"></param>
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            //Simple extension to enumerable to run a foreach without converting to list
            foreach (T item in enumerable)
            {
                // Runs eagerly in a single pass. On a List<T>, List's own ForEach method is chosen
                // instead of this one.
                action(item);
            }
        }
    }
}
